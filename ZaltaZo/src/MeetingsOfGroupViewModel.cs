/*
 * Drives a two-tab view of upcoming and past events for the group key taken from the shell. Both
 * lists are MeetingsTasksViewModel instances created in the constructor. ChangeView makes one
 * visible and hides the other, and the parent's visibility and StopUpdate flags are pushed down to
 * both lists. A MessagingCenter message can set StopUpdate from elsewhere, and the new-event
 * command exists only when the shell parameter allows editing.
 */
using System;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class MeetingsOfGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Message name for MessagingCenter; its bool payload becomes StopUpdate.
        /// </summary>
        public const string SEND_STOPUPDATEMEETINGS = "SendStopUpdateMeetings";

        private Command _tabSelectedCommand;
        private Command _newEventCommand;

        public ICommand TabSelectedCommand
        {
            get { return _tabSelectedCommand; }
        }

        public ICommand NewEventCommand
        {
            get { return _newEventCommand; }
        }
        public MeetingsTasksViewModel EventsNext { get; private set; }
        public MeetingsTasksViewModel EventsPast { get; private set; }

        /// <summary>
        /// Index of the shown tab, 0 for upcoming and 1 for past; it is -1 until the constructor
        /// sets it.
        /// </summary>
        private int _positionNow = -1;

        public int PositionNow { get { return _positionNow;  } }
        public bool CanEdit { get; set; }

        private bool _isVisibleViewModel;

        private string _keyGroup = string.Empty;

        public MeetingsOfGroupViewModel()
        {
            Title = AppResources.TitleMeetings;
            _keyGroup = AppShellViewModel.GetGroup().keyGroup;

            // The tab parameter is a string. Null converts to 0, a non-numeric value throws, and
            // numbers other than 0 or 1 only change _positionNow.
            _tabSelectedCommand = new Command<string>((p) =>
            {
                ChangeView(Convert.ToInt16(p));
            });
            _positionNow = 0;

            // Both lists must exist before SubcribedEvents and ChangeView run, since StopUpdate
            // and ChangeView use them.
            EventsNext = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.ScheduleEventsGroup, _keyGroup);
            EventsPast = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.HistoricalEventsGroup, _keyGroup);

            CanEdit = AppShellViewModel.GetParameterBool();
            // Without edit rights the new-event command is left null.
            if (CanEdit)
            {
                Group groupParent = _dataService.DataServiceGroups.GetGroup(_keyGroup);
                _newEventCommand = new Command(async () => await GroupParams.NewEventPublish(1, groupParent));
            }

            SubcribedEvents();

            ChangeView(0);
        }
        public bool IsVisibleGroupsViewModel
        {
            get { return _isVisibleViewModel; }
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value);
                // Becoming visible resumes updates and shows the last tab again; becoming hidden
                // hides both lists.
                if (_isVisibleViewModel)
                {
                    StopUpdate = false;
                    ChangeView(_positionNow);
                }
                else
                {
                    EventsNext.IsVisibleViewModel = false;
                    EventsPast.IsVisibleViewModel = false;
                }
            }
        }
        /// <summary>
        /// Carga de los elementos cuando se muestra la página
        /// </summary>
        public void OnAppearing()
        {
            try
            {
                ChangeView(_positionNow);
            }
            catch (Exception)
            {
            }
        }

        private bool _stopUpdate;

        public bool StopUpdate
        {
            get { return _stopUpdate; }
            set
            {
                _stopUpdate = value;
                EventsNext.StopUpdate = value;
                EventsPast.StopUpdate = value;
            }
        }

        public override void SubcribedEvents()
        {
            base.SubcribedEvents();
            MessagingCenter.Subscribe<object, bool>(this, SEND_STOPUPDATEMEETINGS, UpdateStopUpdate);
        }

        public override void UnsubcribedEvents()
        {
            // The child lists are unsubscribed before this view's own message.
            EventsNext.UnsubcribedEvents();
            EventsPast.UnsubcribedEvents();
            MessagingCenter.Unsubscribe<object, bool>(this, SEND_STOPUPDATEMEETINGS);
        }

        private void UpdateStopUpdate(object sender, bool value)
        {
            StopUpdate = value;
        }

        private void ChangeView(int position)
        {
            _positionNow = position;
            switch (position)
            {
                case 0:
                    EventsNext.IsVisibleViewModel = true;
                    EventsPast.IsVisibleViewModel = false;
                    break;
                case 1:
                    EventsPast.IsVisibleViewModel = true;
                    EventsNext.IsVisibleViewModel = false;
                    break;
            }
        }
    }
}
