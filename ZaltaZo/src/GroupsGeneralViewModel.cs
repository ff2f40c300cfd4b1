/*
 * Coordinates the tabbed list screen of persons, groups and channels plus an enterprise view. Only
 * one of these is shown at a time. The selected tab number goes through ChangeView, which switches
 * the visibility flag of each child list and IsEnterprise. The screen's own visibility and
 * StopUpdate are pushed down to all three child lists. The current position is kept while the
 * screen is hidden, so showing the screen again restores the last tab.
 */
using ZaltaZo.Resx;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class GroupsGeneralViewModel : BaseViewModel
    {
        public InboxViewModel Persons { get; private set; } = new InboxViewModel("5", string.Empty, string.Empty, 0, true, 0, string.Empty);
        public InboxViewModel Groups { get; private set; } = new InboxViewModel("1", string.Empty, string.Empty, 0, true, 1, string.Empty);
        public InboxViewModel Channels { get; private set; } = new InboxViewModel("1", string.Empty, string.Empty, 0, true, 2, string.Empty);
        /// <summary>
        /// Starts at -1 but the constructor sets it to 0, so the first tab is the persons list.
        /// </summary>
        private int _positionNow = -1;

        private Command _tabSelectedCommand;
        private bool _isEnterprise;
        private bool _isVisibleViewModel;
        private bool _stopUpdate;

        public ICommand TabSelectedCommand
        {
            get { return _tabSelectedCommand; }
        }
        public bool IsEnterprise
        {
            get => _isEnterprise;
            set => SetProperty(ref _isEnterprise, value);
        }
        public int PositionNow
        {
            get => _positionNow;
        }
        public bool IsVisibleGroupsViewModel
        {
            get => _isVisibleViewModel;
            set
            {
                // Showing the screen resumes updates and reapplies the remembered tab. Hiding it
                // turns off every child list and the enterprise view but keeps _positionNow.
                SetPropertyInterface(ref _isVisibleViewModel, value);

                if (_isVisibleViewModel)
                {
                    StopUpdate = false;
                    ChangeView(_positionNow);
                }
                else
                {
                    Persons.IsVisibleGroupsViewModel = false;
                    Groups.IsVisibleGroupsViewModel = false;
                    Channels.IsVisibleGroupsViewModel = false;
                    IsEnterprise = false;
                }
            }
        }
        /// <summary>
        /// Writing this value copies it to all three child lists. They always share one value after
        /// each assignment.
        /// </summary>
        public bool StopUpdate
        {
            get => _stopUpdate;
            set
            {
                _stopUpdate = value;
                Persons.StopUpdate = value;
                Groups.StopUpdate = value;
                Channels.StopUpdate = value;
            }
        }

        public GroupsGeneralViewModel()
        {
            // The command parameter is a numeric string. Convert.ToInt16 throws on text that is
            // not a number and turns null into 0.
            _tabSelectedCommand = new Command<string>((string p) => ChangeView(Convert.ToInt16(p)));

            _positionNow = 0;
        }

        public override void UnsubcribedEvents()
        {
            Persons.UnsubcribedEvents();
            Groups.UnsubcribedEvents();
            Channels.UnsubcribedEvents();
        }
        /// <summary>
        /// Positions 0, 1 and 2 show the persons, groups and channels lists. Position 3 hides all
        /// three and shows the enterprise view. Any other number is still stored but changes
        /// nothing on screen.
        /// </summary>
        private void ChangeView(int position)
        {
            _positionNow = position;

            switch (position)
            {
                case 0:
                    Persons.IsVisibleGroupsViewModel = true;
                    Groups.IsVisibleGroupsViewModel = false;
                    Channels.IsVisibleGroupsViewModel = false;
                    IsEnterprise = false;
                    break;
                case 1:
                    Groups.IsVisibleGroupsViewModel = true;
                    Persons.IsVisibleGroupsViewModel = false;
                    Channels.IsVisibleGroupsViewModel = false;
                    IsEnterprise = false;
                    break;
                case 2:
                    Groups.IsVisibleGroupsViewModel = false;
                    Persons.IsVisibleGroupsViewModel = false;
                    Channels.IsVisibleGroupsViewModel = true;
                    IsEnterprise = false;
                    break;
                case 3:
                    Groups.IsVisibleGroupsViewModel = false;
                    Persons.IsVisibleGroupsViewModel = false;
                    Channels.IsVisibleGroupsViewModel = false;
                    IsEnterprise = true;
                    break;
                default:
                    break;
            }
        }
    }
}
