/*
 * Drives a three-tab view of general scheduled events, pending tasks and expired tasks, none tied
 * to a group key. The child lists are created by property initializers, before the constructor
 * runs. The constructor does not select a tab. The first ChangeView call comes either from
 * IsVisibleGroupsViewModel being set true, which also resets StopUpdate and shows the stored
 * position (0 at start), or from the tab command. Visibility and StopUpdate are pushed down to all
 * three lists.
 */
using System;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class MeetingsTasksGeneralViewModel : BaseViewModel
    {
        private Command _tabSelectedCommand;
        private bool _isVisibleViewModel;
        private bool _stopUpdate;

        public ICommand TabSelectedCommand
        {
            get { return _tabSelectedCommand; }
        }

        public MeetingsTasksViewModel Scheduled { get; private set; } = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.ScheduleGeneral, string.Empty);
        /// <summary>
        /// Pending is built with 1 and Expired with 2 as the first argument; both key arguments are
        /// empty.
        /// </summary>
        public TasksViewModel Pending { get; private set; } = new TasksViewModel(1, string.Empty, string.Empty) ;
        public TasksViewModel Expired { get; private set; } = new TasksViewModel(2, string.Empty, string.Empty);

        private int _positionNow = -1;

        public int PositionNow { get { return _positionNow;  } }

        public MeetingsTasksGeneralViewModel()
        {
            // A null parameter converts to tab 0 and a non-numeric one throws; values outside 0 to
            // 2 only change _positionNow.
            _tabSelectedCommand = new Command<string>((p) =>
            {
                ChangeView(Convert.ToInt16(p));
            });
            _positionNow = 0;
        }

        public bool IsVisibleGroupsViewModel
        {
            get { return _isVisibleViewModel; }
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value);
                // Becoming visible resumes updates and shows the stored tab again; becoming hidden
                // hides all three lists.
                if (_isVisibleViewModel)
                {
                    StopUpdate = false;
                    ChangeView(_positionNow);
                }
                else
                {
                    Scheduled.IsVisibleViewModel = false;
                    Pending.IsVisibleViewModel = false;
                    Expired.IsVisibleViewModel = false;
                }
            }
        }
        public bool StopUpdate
        {
            get { return _stopUpdate; }
            set
            {
                _stopUpdate = value;
                Scheduled.StopUpdate = value;
                Pending.StopUpdate = value;
                Expired.StopUpdate = value;
            }
        }

        /// <summary>
        /// Only the three child lists are unsubscribed here.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            Scheduled.UnsubcribedEvents();
            Pending.UnsubcribedEvents();
            Expired.UnsubcribedEvents();
        }

        /// <summary>
        /// Shows the list at the given position and hides the other two.
        /// </summary>
        private void ChangeView(int position)
        {
            _positionNow = position;
            switch (position)
            {
                case 0:
                    Scheduled.IsVisibleViewModel = true;
                    Pending.IsVisibleViewModel = false;
                    Expired.IsVisibleViewModel = false;
                    break;
                case 1:
                    Pending.IsVisibleViewModel = true;
                    Scheduled.IsVisibleViewModel = false;
                    Expired.IsVisibleViewModel = false;
                    break;
                case 2:
                    Expired.IsVisibleViewModel = true;
                    Scheduled.IsVisibleViewModel = false;
                    Pending.IsVisibleViewModel = false;
                    break;
            }
        }

        public void UpdateLists()
        {
            // Only the scheduled list is asked to act; the two task lists are left untouched.
            Scheduled.List1ElementsToDelete();
        }
    }
}
