/*
 * Drives an archive screen whose content depends on the menu option passed to the constructor.
 * Option 0 builds two inbox child view models, option 1 builds a historical-tasks view, and any
 * other value builds a historical-events view. The tab command and the constructor both go through
 * ChangeView, which records the current position and sets which child is visible. Turning the
 * visibility property off hides every child, and turning it on replays the remembered position.
 */
using System;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class ArchiveViewModel : BaseViewModel
    {
        #region Attributes
        Command _tabSelectedCommand;
        /// <summary>
        /// Set once in the constructor; it decides both which children exist and which parameter
        /// the search command sends.
        /// </summary>
        int _optionMenu;
        public ICommand TabSelectedCommand => _tabSelectedCommand;

        Command _searchCommand;
        public ICommand SearchCommand => _searchCommand;

        #endregion

        #region Properties
        public InboxViewModel Persons { get; private set; }
        public InboxViewModel Groups { get; private set; }
        public MeetingsTasksViewModel MeetingsTasks { get; private set; }

        bool _isVisibleViewModel;
        public bool IsVisibleGroupsViewModel
        {
            get => _isVisibleViewModel;
            set
            {
                // Skipping unchanged values stops repeated sets from toggling the children again.
                if (value != _isVisibleViewModel)
                {
                    SetPropertyInterface(ref _isVisibleViewModel, value);

                    if (!_isVisibleViewModel)
                    {
                        if (Persons != null)
                            Persons.IsVisibleGroupsViewModel = false;

                        if (Groups != null)
                            Groups.IsVisibleGroupsViewModel = false;

                        if (MeetingsTasks != null)
                            MeetingsTasks.IsVisibleViewModel = false;
                    }
                    else
                    {
                        // The constructor always calls ChangeView, so this restores the last tab
                        // chosen rather than the initial -1.
                        ChangeView(_positionNow);
                    }
                }
            }
        }

        /// <summary>
        /// Stays -1 only until the constructor's ChangeView call.
        /// </summary>
        int _positionNow = -1;
        #endregion

        #region Constructor
        public ArchiveViewModel(int optionMenu)
        {
            // A tab parameter that is not numeric makes Convert.ToInt16 throw before ChangeView
            // runs.
            _tabSelectedCommand = new Command<string>((p) =>
            { ChangeView(Convert.ToInt16(p)); });

            _optionMenu = optionMenu;

            if (_optionMenu == 0)
            {
                Title = AppResources.Archive1;
                Persons = new InboxViewModel("5", string.Empty, string.Empty, 1, false, 0, string.Empty);
                Groups = new InboxViewModel("1", string.Empty, string.Empty, 1, false, 0, string.Empty);
            }
            else if (_optionMenu == 1)
            {
                Title = AppResources.Archive2;
                MeetingsTasks = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.HistoricalTasks, string.Empty);
            }
            else
            {
                Title = AppResources.Archive4;
                MeetingsTasks = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.HistoricalEvents, string.Empty);
            }

            _searchCommand = new Command(async () =>
            {
                // The parameter text only tells the shared selection page which archive it was
                // opened from.
                if (_optionMenu == 0)
                    AppShellViewModel.SetParameterTxt("5");
                else if (_optionMenu == 1)
                    AppShellViewModel.SetParameterTxt("6");
                else
                    AppShellViewModel.SetParameterTxt("7");

                await Shell.Current.GoToAsync("IGroupSelectPage");
            });

            // The option doubles as the starting tab. Option 0 shows Persons, and options 1 and 2
            // show MeetingsTasks. Option 3, for example, builds events but falls to the default
            // case, so nothing is shown until a tab is chosen.
            ChangeView(_optionMenu);
        }
        #endregion

        #region Metodos de Interface
        public override void UnsubcribedEvents()
        {
            if (Persons != null)
                Persons.UnsubcribedEvents();

            if (Groups != null)
                Groups.UnsubcribedEvents();

            if (MeetingsTasks != null)
                MeetingsTasks.UnsubcribedEvents();
        }
        #endregion

        private void ChangeView(int position)
        {
            _positionNow = position;

            switch (position)
            {
                case 0:
                    // Both inbox models exist only under option 0, so other options skip this.
                    if (Groups != null && Persons != null)
                    {
                        Persons.IsVisibleGroupsViewModel = true;
                        Groups.IsVisibleGroupsViewModel = false;
                    }
                    break;
                case 1:
                    if (Groups != null && Persons != null)
                    {
                        Groups.IsVisibleGroupsViewModel = true;
                        Persons.IsVisibleGroupsViewModel = false;
                    }

                    // Case 1 serves both layouts: under option 0 this is null, and under option 1
                    // the inbox pair is null.
                    if (MeetingsTasks != null)
                        MeetingsTasks.IsVisibleViewModel = true;

                    break;
                case 2:
                    if (MeetingsTasks != null)
                        MeetingsTasks.IsVisibleViewModel = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing under option 0, where no MeetingsTasks model is built.
        /// </summary>
        public void UpdateEventsLists()
        {
            if (MeetingsTasks != null)
                MeetingsTasks.List1ElementsToAddEvents();
        }

        public void UpdateTasksLists()
        {
            if (MeetingsTasks != null)
                MeetingsTasks.List1ElementsToAddTasks();
        }
    }
}
