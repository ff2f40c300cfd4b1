/*
 * Holds the editable meeting state shared by the meeting screens and handles the duration, state
 * and alarm pickers. Init calls the base Init, decides from the operation type whether the alarms
 * page saves its changes, and creates the three tap commands, so it must run before those commands
 * are bound. Alarm choices come back through a MessagingCenter message. In read-only mode a group
 * update message reloads the meeting from local data. Each subscription has a matching
 * unsubscription.
 */
using Newtonsoft.Json;
using ZaltaZo.Resx;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class MeetingParams : ParamsGeneral
    {
        private string _history = string.Empty;

        protected Command _tappedDurationCommand;
        protected Command _tappedStateCommand;
        protected Command _tappedAlarmsCommand;

        /// <summary>
        /// True while the duration or state sheet is open; set before the dialog and cleared after
        /// it.
        /// </summary>
        private bool _isFocusedDuration;
        private bool _isFocusedState;

        public bool IsFocusedDuration
        {
            get { return _isFocusedDuration; }
            set
            {
                SetPropertyInterface(ref _isFocusedDuration, value);
            }
        }

        public bool IsFocusedState
        {
            get { return _isFocusedState; }
            set
            {
                SetPropertyInterface(ref _isFocusedState, value);
            }
        }

        public ICommand TappedDurationCommand
        {
            get { return _tappedDurationCommand; }
        }
        public ICommand TappedStateCommand
        {
            get { return _tappedStateCommand; }
        }
        public ICommand TappedAlarmsCommand
        {
            get { return _tappedAlarmsCommand; }
        }

        public string History
        {
            get { return _history; }
            set
            {
                SetPropertyInterface(ref _history, value);
            }
        }

        private Meeting _group;

        public Meeting Meeting
        {
            get { return _group; }
            set
            {
                // The setter mirrors the meeting into IGroupGeneral, so base-class code works on
                // the same object.
                _group = value;
                this.IGroupGeneral = _group;
            }
        }

        public Group SubscriptionParent { get; set; }
        public string TitleParent { get; set; } = string.Empty;
        /// <summary>
        /// Operation type recorded when the alarms page was opened; AlarmsChanged compares it with
        /// _type before applying a result.
        /// </summary>
        private OperationType _typeCall = OperationType.Creation;
        /// <summary>
        /// Passed as SaveChanges to the alarms page; only Visual mode sets it true.
        /// </summary>
        private bool _saveAlarms;

        public override void Init(IDataService ds, IDataREST dataRest, string idTypeGroup, string subType, string keyMembers, OperationType type)
        {
            base.Init(ds, dataRest, idTypeGroup, subType, keyMembers, type);

            // Creation, Edition and Invitation leave alarm changes unsaved by the alarms page; any
            // other type keeps the false default.
            switch (_type)
            {
                case OperationType.Creation:
                    _saveAlarms = false;
                    break;
                case OperationType.Edition:
                    _saveAlarms = false;
                    break;
                case OperationType.Visual:
                    _saveAlarms = true;
                    break;
                case OperationType.Invitation:
                    _saveAlarms = false;
                    break;
                default:
                    break;
            }

            // The commands are created here rather than in a constructor, so they are null until
            // Init runs.
            _tappedDurationCommand = new Command(async () => await ChooseDuaration());
            _tappedStateCommand = new Command(async () => await ChooseState());
            _tappedAlarmsCommand = new Command(async () => await OpenAlarms());
        }

        //Eventos suscritos para el ciclo de vida de la pagina
        public override void SubcribedEvents()
        {
            base.SubcribedEvents();
            MessagingCenter.Subscribe<AlarmsViewModel, (string idsAlarms, string description)>(this, "ChangedAlarms", AlarmsChanged);
            // The group update message is handled only in read-only mode. Unsubscription uses the
            // same test, so the two stay paired as long as IsReadOnly does not change.
            if (IsReadOnly)
            {
                MessagingCenter.Subscribe<Object, (string keySubscription, string keyGroup, GroupTypeOperation type)>(this, "SEND_OperationGroupObj", OperationGroupObj);
            }
        }
        //Eventos suscritos para el ciclo de vida de la pagina
        public override void UnsubcribedEvents()
        {
            base.UnsubcribedEvents();
            MessagingCenter.Unsubscribe<AlarmsViewModel, (string idsAlarms, string description)>(this, "ChangedAlarms");
            if (IsReadOnly)
            {
                MessagingCenter.Unsubscribe<Object, (string keySubscription, string keyGroup, GroupTypeOperation type)>(this, "SEND_OperationGroupObj");
            }
        }

        private async Task ChooseDuaration()
        {
            string[] options = DurationEnum.GetOptions();
            IsFocusedDuration = true;
            string result = await DialogService.MessageActionSheetAsync(AppResources.MeetingDurationApproximate, options);
            IsFocusedDuration = false;
            // A dismissed sheet returns empty and leaves the duration unchanged; otherwise both
            // the text and the id derived from it are stored.
            if (!string.IsNullOrEmpty(result))
            {
                Meeting.DurationText = result;
                Meeting.Duration = DurationEnum.GetId(result);
            }
        }

        private async Task ChooseState()
        {
            IsFocusedState = true;
            string result = await DialogService.MessageActionSheetAsync(AppResources.MeetingState, StateMeetingEnum.GetOptions());
            IsFocusedState = false;
            if (!string.IsNullOrEmpty(result))
            {
                Meeting.StateMeetingText = result;
                Meeting.StateMeeting = StateMeetingEnum.GetId(Meeting.StateMeetingText);
            }
        }

        private async Task OpenAlarms()
        {
            _typeCall = _type;
            // The alarm settings are handed over through the shell parameter object before
            // navigating to the alarms page.
            AppShellViewModel.SetParameterObject(new AlarmParam
            {
                Group = Meeting,
                IdAlarms = Meeting.AlarmsIds,
                IsStarting = true,
                DateAlarm = this.Meeting.WhenDateTime,
                NameColumnAlarmsId = nameof(Meeting.AlarmsIds),
                SaveChanges = _saveAlarms
            });
            await Shell.Current.GoToAsync("AlarmsPage");
        }

        private void AlarmsChanged(AlarmsViewModel alarms, (string idsAlarms, string description) result)
        {
            // Results are applied only when the recorded call type matches the current type.
            if (_typeCall == _type)
            {
                Meeting.AlarmsIds = result.idsAlarms;
                Meeting.AlarmsText = result.description;
            }
        }

        private void OperationGroupObj(object objDb, (string keySubscription, string keyGroup, GroupTypeOperation type) groupNew)
        {
            if (Meeting == null) return;
            // Only update operations for this meeting's key are handled; other keys and operation
            // types are ignored.
            if (groupNew.type != GroupTypeOperation.Update || this.Meeting.KeyGroup != groupNew.keyGroup) return;

            // The meeting is reloaded from local data and copied into the existing Meeting object
            // rather than replacing it.
            Meeting meeting = _dataService.DataServiceGroups.GetMeeting(groupNew.keyGroup);
            if (meeting == null) { return; }
            this.Meeting.CopyData(meeting);
            // Assigning an empty value first means the final assignment is a change from empty,
            // even when the photo path equals the previous one.
            ImageGroup = "";
            ImageGroup = this.Meeting.PhotoGroupLocal;
        }
    }
}
