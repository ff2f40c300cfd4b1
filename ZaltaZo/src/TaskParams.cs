/*
 * View-model state for one task page: it holds the TaskObj, sets read-only flags and the subtask
 * interface level from the operation type in Init, and wires the page commands to the methods
 * below. Pickers for duration and priority write straight into TaskObj, while the alarms,
 * repetition, contact and text-item pages send their results back through MessagingCenter.
 * SubcribedEvents and UnsubcribedEvents must be called with the same IsReadOnly value, because
 * both choose their subscription set from it. FinalizeTask moves the task through its workflow
 * (finish, cancel, back or save), saves it, then closes the page and starts a sync.
 * SetButtonsVisibility derives which workflow buttons appear from the assignee, the current user
 * and the task state.
 */
using ZaltaZo.Resx;
using Plugin.AudioRecorder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// <see cref="ParamsGeneral"/>
    /// </summary>
    public class TaskParams : ParamsGeneral
    {
        /// <summary>
        /// Type of interface when the subtask can be edited
        /// </summary>
        public int TypeInterfaceSubtask { get; set; } = 1;

        /// <summary>
        /// The Task
        /// </summary>
        private TaskObj _group;
        /// <summary>
        /// The Task
        /// </summary>
        public TaskObj TaskObj
        {
            get { return _group; }
            set
            {
                // The same object is also given to IGroupGeneral, so code in the base class and
                // this class work on one task instance.
                _group = value;
                IGroupGeneral = _group;
            }
        }

        /// <summary>
        /// Is visibleButtonWF
        /// </summary>
        private bool _isVisibleButtonWF;
        /// <summary>
        /// Is visibleButtonWF
        /// </summary>
        public bool IsVisibleButtonWF
        {
            get { return _isVisibleButtonWF; }
            set
            {
                SetPropertyInterface(ref _isVisibleButtonWF, value);
            }
        }
        /// <summary>
        /// Is IsVisibleButtonWFBack
        /// </summary>
        private bool _isVisibleButtonWFBack;
        /// <summary>
        /// Is IsVisibleButtonWFBack
        /// </summary>
        public bool IsVisibleButtonWFBack
        {
            get { return _isVisibleButtonWFBack; }
            set
            {
                SetPropertyInterface(ref _isVisibleButtonWFBack, value);
            }
        }
        /// <summary>
        /// Is IsVisibleButtonWFCancel
        /// </summary>
        private bool _isVisibleButtonWFCancel;
        /// <summary>
        /// Is IsVisibleButtonWFCancel
        /// </summary>
        public bool IsVisibleButtonWFCancel
        {
            get { return _isVisibleButtonWFCancel; }
            set
            {
                SetPropertyInterface(ref _isVisibleButtonWFCancel, value);
            }
        }
        /// <summary>
        /// Is Visible The finally Task
        /// </summary>
        private bool _visibleFinishedTask;
        /// <summary>
        /// Is Visible The finally Task
        /// </summary>
        public bool VisibleFinishedTask
        {
            get { return _visibleFinishedTask; }
            set { SetPropertyInterface(ref _visibleFinishedTask, value); }
        }
        /// <summary>
        /// Is visible FollowedUpReminder
        /// </summary>
        public bool IsVisibleFollowedUpReminder { get; set; } = true;

        /// <summary>
        /// Is Focus Duration
        /// </summary>
        private bool _isFocusedDuration = false;
        /// <summary>
        /// Is Focus Duration
        /// </summary>
        public bool IsFocusedDuration
        {
            get { return _isFocusedDuration; }
            set
            {
                SetPropertyInterface(ref _isFocusedDuration, value);
            }
        }

        /// <summary>
        /// Is Check Finish
        /// </summary>
        private bool _isCheckedFinish = false;
        /// <summary>
        /// Is Check Finish
        /// </summary>
        public bool IsCheckedFinish
        {
            get { return _isCheckedFinish; }
            set
            {
                // Setting the same value again does nothing, which stops the recursive reset below
                // from looping.
                if(_isCheckedFinish != value)
                {
                    // Only a change from false to true triggers finishing; unchecking just stores
                    // the value.
                    if (_isCheckedFinish == false)
                    {
                        // The value is stored before the check, so the recursive assignment below
                        // sees true and goes to the else branch to reset it.
                        SetPropertyInterface(ref _isCheckedFinish, value);

                        // CanFinalize currently returns true, so checking the box always runs
                        // FinalizeCommand once Init has created it.
                        if (!CanFinalize())
                        {
                            IsCheckedFinish = false;
                        }
                        else if (FinalizeCommand != null)
                        {
                            FinalizeCommand.Execute(null);
                        }
                    }
                    else
                    {
                        SetPropertyInterface(ref _isCheckedFinish, value);
                    }
                }
            }
        }

        /// <summary>
        /// Is Checked Follow Up Reminder Status
        /// </summary>
        private bool _isReadOnlyReminderQuestion = true;
        /// <summary>
        /// Is Checked Follow Up Reminder Status
        /// </summary>
        public bool IsReadOnlyReminderQuestion
        {
            get { return _isReadOnlyReminderQuestion; }
            set
            {
                // When this becomes true, the follow-up reminder is also forced on; setting it
                // back to false leaves IsFollowedUpReminder unchanged.
                if (_isReadOnlyReminderQuestion != value)
                {
                    SetPropertyInterface(ref _isReadOnlyReminderQuestion, value);

                    if (_isReadOnlyReminderQuestion)
                    {
                        IsFollowedUpReminder = true;
                    }
                }
            }
        }

        /// <summary>
        /// The Command TappedDurationCommand
        /// </summary>
        protected Command _tappedDurationCommand;
        /// <summary>
        /// Gets the Command TappedDurationCommand
        /// </summary>
        public System.Windows.Input.ICommand TappedDurationCommand => _tappedDurationCommand;

        /// <summary>
        /// The Command OpenProfileAssignedPageCommand
        /// </summary>
        protected Command _openProfileAssignedPageCommand;
        /// <summary>
        /// Gets the Command OpenProfileAssignedPageCommand
        /// </summary>
        public System.Windows.Input.ICommand OpenProfileAssignedPageCommand => _openProfileAssignedPageCommand;

        /// <summary>
        /// SaveAlarms
        /// </summary>
        private bool _saveAlarms;

        /// <summary>
        /// The Command TappedAlarmsCommand
        /// </summary>
        protected Command _tappedAlarmsCommand;
        /// <summary>
        /// Gets the Command TappedAlarmsCommand
        /// </summary>
        public System.Windows.Input.ICommand TappedAlarmsCommand => _tappedAlarmsCommand;

        /// <summary>
        /// The Command TappedRepeatCommand
        /// </summary>
        protected Command _tappedRepeatCommand;
        /// <summary>
        /// Gets the Command TappedRepeatCommand
        /// </summary>
        public System.Windows.Input.ICommand TappedRepeatCommand => _tappedRepeatCommand;

        /// <summary>
        /// The Command FinalizeCommand
        /// </summary>
        protected Command _finalizeCommand;
        /// <summary>
        /// Gets the Command FinalizeCommand
        /// </summary>
        public System.Windows.Input.ICommand FinalizeCommand => _finalizeCommand;

        /// <summary>
        /// The Command SaveSubTasksCommand
        /// </summary>
        protected Command _saveSubTasksCommand;
        /// <summary>
        /// Gets the Command SaveSubTasksCommand
        /// </summary>
        public System.Windows.Input.ICommand SaveSubTasksCommand => _saveSubTasksCommand;

        /// <summary>
        /// The Command AddItemsCommand
        /// </summary>
        protected Command _addItemsCommand;
        /// <summary>
        /// Gets the Command AddItemsCommand
        /// </summary>
        public System.Windows.Input.ICommand AddItemsCommand => _addItemsCommand;

        /// <summary>
        /// Is Focus priority
        /// </summary>
        private bool _isFocusedPriority = false;
        /// <summary>
        /// Is Focus priority
        /// </summary>
        public bool IsFocusedPriority
        {
            get { return _isFocusedPriority; }
            set
            {
                SetPropertyInterface(ref _isFocusedPriority, value);
            }
        }

        /// <summary>
        /// The Command TappedPriorityCommand
        /// </summary>
        protected Command _tappedPriorityCommand;
        /// <summary>
        /// Gets the Command TappedPriorityCommand
        /// </summary>
        public System.Windows.Input.ICommand TappedPriorityCommand => _tappedPriorityCommand;

        #region Members

        /// <summary>
        /// IsReadOnlyAnnexe
        /// </summary>
        public bool IsReadOnlyAnnexe { get; set; }

        /// <summary>
        /// IsReadOnlyRepeat
        /// </summary>
        public bool IsReadOnlyRepeat { get; set; }

        #endregion

        #region TitlePage

        /// <summary>
        /// Page title, also used as the caption of the error dialogs in FinalizeTask and AddDetail.
        /// </summary>
        private string _title = string.Empty;
        /// <summary>
        /// Gets or sets the title
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                SetPropertyInterface(ref _title, value);
            }
        }
        #endregion

        /// <summary>
        /// Is Followed Up Reminder
        /// </summary>
        private bool _isFollowedUpReminder;
        /// <summary>
        /// Is Followed Up Reminder
        /// </summary>
        public bool IsFollowedUpReminder
        {
            get { return _isFollowedUpReminder; }
            set
            {
                SetPropertyInterface(ref _isFollowedUpReminder, value);
            }
        }

        /// <summary>
        /// Type call action page
        /// </summary>
        private OperationType _typeCall = OperationType.Creation;

        /// <summary>
        /// Init data
        /// </summary>
        /// <param name="ds">Data Base</param>
        /// <param name="dataRest">data Rest</param>
        /// <param name="idTypeGroup">IdTyoeGroup</param>
        /// <param name="subType">SubType</param>
        /// <param name="keyMembers">KeyMembers</param>
        /// <param name="type">Operation Type</param>
        public override void Init(IDataService ds, IDataREST dataRest, string idTypeGroup, string subType, string keyMembers, OperationType type)
        {
            // The base Init is called first; the switch below reads the operation type it stores
            // in _type.
            base.Init(ds, dataRest, idTypeGroup, subType, keyMembers, type);

            // Each case sets the edit flags together; a type not listed here keeps whatever values
            // the properties already hold.
            switch (_type)
            {
                // Creation is the only case that shows the follow-up reminder option and turns it
                // on by default.
                case OperationType.Creation:
                    _saveAlarms = false;
                    TypeInterfaceSubtask = 1;
                    IsReadOnly = false;
                    IsReadOnlyRepeat = false;
                    IsReadOnlyAnnexe = false;
                    IsVisibleFollowedUpReminder = true;
                    IsFollowedUpReminder = true;
                    break;
                // Edition and EditionAnnexe set the same values; repetition is fixed once the task
                // exists.
                case OperationType.Edition:
                    _saveAlarms = false;
                    TypeInterfaceSubtask = 1;
                    IsReadOnly= false;
                    IsReadOnlyRepeat = true;
                    IsReadOnlyAnnexe = false;
                    IsVisibleFollowedUpReminder = false;
                    IsFollowedUpReminder = false;
                    break;
                case OperationType.EditionAnnexe:
                    _saveAlarms = false;
                    TypeInterfaceSubtask = 1;
                    IsReadOnly = false;
                    IsReadOnlyRepeat = true;
                    IsReadOnlyAnnexe = false;
                    IsVisibleFollowedUpReminder = false;
                    IsFollowedUpReminder = false;
                    break;
                // Visual is the only case that sets _saveAlarms, so the alarms page is told to
                // save its changes itself.
                case OperationType.Visual:
                    _saveAlarms = true;
                    TypeInterfaceSubtask = 2;
                    IsReadOnly = true;
                    IsReadOnlyRepeat = true;
                    IsReadOnlyAnnexe = true;
                    IsVisibleFollowedUpReminder = false;
                    IsFollowedUpReminder = false;
                    break;
                // Invitation makes everything read-only and uses subtask interface 3.
                case OperationType.Invitation:
                    _saveAlarms = false;
                    IsReadOnly = true;
                    IsReadOnlyRepeat = true;
                    IsReadOnlyAnnexe = true;
                    IsVisibleFollowedUpReminder = false;
                    IsFollowedUpReminder = false;
                    TypeInterfaceSubtask = 3;
                    break;
            }

            // Commands are created after the flags, so they exist only once Init has run; until
            // then the command properties return null.
            _tappedAlarmsCommand = new Command(async () => await OpenAlarms());

            _tappedDurationCommand = new Command(async () => await ChooseDuaration());

            _openProfileAssignedPageCommand = new Command(async () => await OpenProfileAssignedPage());

            _tappedPriorityCommand = new Command(async () => await ChoosePriority());

            _tappedRepeatCommand = new Command(async () => await OpenRepeat());

            // The finalize command uses button 1 (finish) and closes the page; the subtask command
            // uses 4, which saves only when TaskObj reports changes and keeps the page open.
            _finalizeCommand = new Command(async () => await FinalizeTask(1, true, string.Empty, string.Empty));

            _saveSubTasksCommand = new Command(async () => await FinalizeTask(4, false, string.Empty, string.Empty));

            _addItemsCommand = new Command(async () => await AddDetail());

        }

        /// <summary>
        /// Subcribe
        /// </summary>
        public override void SubcribedEvents()
        {
            // The handlers chosen here must match the ones removed in UnsubcribedEvents, which
            // makes the same IsReadOnly test.
            base.SubcribedEvents();

            // Alarm results are always listened for; AlarmsChanged then accepts them only when
            // _typeCall matches _type.
            MessagingCenter.Subscribe<AlarmsViewModel, (string KeysAlarms, string TextAlarms)>(this, "ChangedAlarms", (sender, arg) => AlarmsChanged(sender, arg));
            // A read-only page listens only for remote updates of the group; an editable page
            // listens for the contact, repetition and text-item pages it can open.
            if (IsReadOnly)
            {
                MessagingCenter.Subscribe<object, (string, string, GroupTypeOperation)>(this, "SEND_OperationGroupObj",
                       (objDb, pAlarm) => OperationGroupObj(objDb, pAlarm),
                       null);
            }
            else
            {
                MessagingCenter.Subscribe<Object, (string, UserProfile userProfile)>(this, "SEND_UpdateContactSelected",
                        (obj, userProfileNew) => UpdateContactSelected(obj, userProfileNew),
                        null);
                MessagingCenter.Subscribe<RepetitionViewModel, (string KeyRepetition, string TextRepetition)>(this, "ChangedRepetition", (sender, arg) => RepetionChanged(sender, arg));

                MessagingCenter.Subscribe<FolderItemTextViewModel, FolderItem>(this, "ChangedFolderItemText", (objDb, itemText) => UpdateTextItem(objDb, itemText), null);
            }
        }

        /// <summary>
        /// UnSubcribe
        /// </summary>
        public override void UnsubcribedEvents()
        {
            base.UnsubcribedEvents();
       
            MessagingCenter.Unsubscribe<AlarmsViewModel, (string KeysAlarms, string TextAlarms)>(this, "ChangedAlarms");
            // This repeats the test from SubcribedEvents; if IsReadOnly changed in between, the
            // other set would be the one removed and these handlers would stay subscribed.
            if (IsReadOnly)
            {
                MessagingCenter.Unsubscribe<Object, (string, string, GroupTypeOperation)>(this, "SEND_OperationGroupObj");
            }
            else
            {
                MessagingCenter.Unsubscribe<Object, (string, UserProfile userProfile)>(this, "SEND_UpdateContactSelected");
                MessagingCenter.Unsubscribe<RepetitionViewModel, (string KeyRepetition, string TextRepetition)>(this, "ChangedRepetition");
                MessagingCenter.Unsubscribe<FolderItemTextViewModel, FolderItem>(this, "ChangedFolderItemText");
            }
        }

        /// <summary>
        /// Open AlarmsPage
        /// </summary>
        private async Task OpenAlarms()
        {
            // Alarms are relative to the start date, so without WhenStart the page is not opened.
            if (TaskObj.WhenStart == null)
            {
                return;
            }
            // This records the mode the alarms page was opened from; AlarmsChanged compares it
            // with _type before applying the result.
            _typeCall = _type;
            // IsStarting is true only for appointments, and SaveChanges comes from _saveAlarms,
            // which only the Visual mode sets.
            AppShellViewModel.SetParameterObject(new AlarmParam()
            {
                Group = TaskObj,
                IdAlarms = TaskObj.AlarmsStartIds,
                IsStarting = TaskObj.TypeWF == TaskTypeWFEnum.Appointment,
                DateAlarm = TaskObj.WhenStart.Value,
                NameColumnAlarmsId = "AlarmsStartIds",
                SaveChanges = _saveAlarms,
            }); ;
            await Shell.Current.GoToAsync(nameof(ZaltaZo.AlarmsPage));
        }
        /// <summary>
        /// Update Alarms
        /// </summary>
        private void AlarmsChanged(AlarmsViewModel alarms, (string KeysAlarms, string TextAlarms) result)
        {
            // _typeCall starts as Creation, so in Creation mode a ChangedAlarms message is applied
            // even if this page did not open the alarms page.
            if (_type == _typeCall)
            {
                TaskObj.AlarmsStartIds = result.KeysAlarms;
                TaskObj.AlarmsStartText = result.TextAlarms;
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        private void RepetionChanged(RepetitionViewModel repetion, (string KeyRepetition, string TextRepetition) result)
        {
            // The key and its display text are stored together so the task and its label stay in
            // step.
            TaskObj.RepeatType = result.KeyRepetition;
            TaskObj.RepeatTypeText = result.TextRepetition;
        }

        /// <summary>
        /// ChooseDuaration
        /// </summary>
        private async Task ChooseDuaration()
        {
            // IsFocusedDuration is true only while the action sheet is open, so the view can
            // highlight the field.
            string[] options = DurationEnum.GetOptions();
            IsFocusedDuration = true;
            var action = await DialogService.MessageActionSheetAsync(AppResources.MeetingDurationApproximate, options);
            IsFocusedDuration = false;

            // A null or empty choice means the sheet was dismissed, and the current duration is
            // kept. Otherwise the text is stored and the id is looked up from that same text.
            if (!string.IsNullOrEmpty(action))
            {
                this.TaskObj.DurationText = action;
                this.TaskObj.Duration = DurationEnum.GetId(action);
            }
        }

        /// <summary>
        /// Choose Priority
        /// </summary>
        private async Task ChoosePriority()
        {
            // Uses the same focus-then-pick pattern as ChooseDuaration; a dismissed sheet leaves
            // the priority unchanged.
            string[] options = PriorityEnum.GetOptions();
            IsFocusedPriority = true;
            var action = await DialogService.MessageActionSheetAsync(AppResources.Priority, options);
            IsFocusedPriority = false;

            if (!string.IsNullOrEmpty(action))
            {
                TaskObj.PriorityText = action;
                TaskObj.Priority = PriorityEnum.GetId(action);
            }
        }

        /// <summary>
        /// route to the assigned Profile
        /// </summary>
        private async Task OpenProfileAssignedPage()
        {
            // In read-only or annexe mode the assignee's profile is only shown; otherwise a
            // contact picker is opened to choose a new assignee.
            if (IsReadOnly || IsReadOnlyAnnexe)
            {
                var member = _dataService.GetMemberUserProfile(TaskObj.KeyMembers, TaskObj.AssignedTo);
                AppShellViewModel.SetKeyObject(member.Key);
                await Shell.Current.GoToAsync(nameof(ProfilePage));
            }
            else
            {
                // With no group key there is no member list, so the picker gets a null parameter.
                if(string.IsNullOrEmpty(TaskObj.KeyGroup))
                {
                    AppShellViewModel.SetParameterObject(null);
                }
                else
                {
                    // For each member whose IdProfile is not "1", the profile with the key KeyUser
                    // + "_1" is added first if it exists, and then the member's own profile. So a
                    // member with IdProfile "2" can add two entries, while one with "1" adds one.
                    List<UserProfile> members = new List<UserProfile>();

                    foreach (GroupMember member in Members)
                    {
                        if (member.Member.IdProfile != "1")
                        {
                            UserProfile profile = _dataService.DataServiceUserProfile.GetUserProfile(member.Member.KeyUser + "_1");
                            if (profile != null)
                            {
                                members.Add(profile);
                            }
                        }
                        members.Add(member.Member);
                    }
                    AppShellViewModel.SetParameterObject(members);
                }

                // The "3" passed here comes back as IdRequestUser in SEND_UpdateContactSelected;
                // UpdateContactSelected ignores any other value.
                AppShellViewModel.SetGroup("3", string.Empty, string.Empty);
                await Shell.Current.GoToAsync(nameof(ContactSelectPage));
            }

        }

        /// <summary>
        /// UpdateUserProfile
        /// </summary>
        /// <param name="obj">Sender</param>
        /// <param name="userProfileNew">UserProfile</param>
        private void UpdateContactSelected(object obj, (string IdRequestUser, UserProfile userProfile) userProfileNew)
        {
            // Only selections made for this page's assignee request ("3", as set in
            // OpenProfileAssignedPage) are handled.
            if (userProfileNew.IdRequestUser != "3")
                return;

            // Choosing the same assignee again changes nothing.
            if (UserProfileAssignedSelected.Key != userProfileNew.userProfile.Key)
            {
                // Key is blanked before CopyData so the selected profile takes all of its data,
                // key included, from the new profile.
                UserProfileAssignedSelected.Key = string.Empty;
                UserProfileAssignedSelected.CopyData(userProfileNew.userProfile);
                TaskObj.AssignedTo = userProfileNew.userProfile.KeyUser;

                // Only one member is marked as manager: all flags are cleared first, and then only
                // the new assignee is set.
                foreach (GroupMember member in Members)
                {
                    member.IsManager = false;
                }

                GroupMember member2 = Members.Where(m => m.Member.Key == userProfileNew.userProfile.Key).FirstOrDefault();
                // A new assignee who is not yet a member is added as an unaccepted participant and
                // manager. The defaults and member list are then rebuilt to include them.
                if (member2 == null)
                {
                    GroupMember member = new GroupMember()
                    {
                        Accepted = false,
                        Member = userProfileNew.userProfile,
                        IsAdmin = false,
                        StateAccepted = "1",
                        Role = string.Empty,
                        IsParticipant = true,
                        IsInformed = false,
                        IsManager = true,
                    };
                    Members.Add(member);
                    SetUserProfileDefault();
                    SetMembers();
                }
                else
                {
                    member2.IsManager = true;
                }

                // This is true when the current user assigned the task to themselves, or in annexe
                // mode. Through the IsReadOnlyReminderQuestion setter, that also turns
                // IsFollowedUpReminder on.
                IsReadOnlyReminderQuestion = (UserProfileAssignedSelected.KeyUser == _dataService.CurrentUser.KeyUser || IsReadOnlyAnnexe );
            }
        }

        /// <summary>
        /// Set ButtonsVisibility
        /// </summary>
        public void SetButtonsVisibility()
        {
            // The forward workflow button is shown only to the assignee, and only while the task
            // is in the control state.
            IsVisibleButtonWF = TaskObj.AssignedTo == _dataService.CurrentUser.KeyUser && TaskObj.StateTaskObj == StateTaskObjEnum.GetStateInControlId();

            // For appointments, finishing is not offered when the task finishes automatically;
            // otherwise both branches hide the button for cancelled, ended, in-control and
            // proposal states, and for anyone but the assignee.
            if (TaskObj.TypeWF == TaskTypeWFEnum.Appointment) 
            {
                VisibleFinishedTask = !TaskObj.FinishAutomatic &&
                    TaskObj.AssignedTo == _dataService.CurrentUser.KeyUser &&
                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateCancelId() &&
                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateEndedId() &&
                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateInControlId() &&
                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateProposalId();
            }
            else
            {
                VisibleFinishedTask = TaskObj.AssignedTo == _dataService.CurrentUser.KeyUser &&
                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateCancelId() &&
                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateEndedId() &&
                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateInControlId() &&
                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateProposalId();
            }

            // Cancel is offered to the group admin, or to anyone when FinishAssigned is set, as
            // long as the task is not already cancelled or ended.
            IsVisibleButtonWFCancel = (_dataService.DataServiceGroups.GetAdminKeyUser(TaskObj.KeyMembers) == _dataService.CurrentUser.KeyUser || TaskObj.FinishAssigned) &&
                                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateCancelId() &&
                                    TaskObj.StateTaskObj != StateTaskObjEnum.GetStateEndedId();

            // Back uses the same condition as the forward button, so both appear together for the
            // assignee in the control state.
            IsVisibleButtonWFBack = TaskObj.AssignedTo == _dataService.CurrentUser.KeyUser && TaskObj.StateTaskObj == StateTaskObjEnum.GetStateInControlId();

            // For the assignee of an active task, interface 1 stays 1 and any other value becomes
            // 2; everyone else gets 3. For example, an Invitation page (3) opened by the assignee
            // of an open task becomes 2.
            if (TaskObj.AssignedTo == _dataService.CurrentUser.KeyUser && 
                TaskObj.StateTaskObj != StateTaskObjEnum.GetStateCancelId() && 
                TaskObj.StateTaskObj != StateTaskObjEnum.GetStateEndedId())
            {
                if(TypeInterfaceSubtask != 1)
                {
                    TypeInterfaceSubtask = 2;
                }
            }
            else
            {
                TypeInterfaceSubtask = 3;
            }
        }

        /// <summary>
        /// Update the group data
        /// </summary>
        private void OperationGroupObj(object objDb, (string idTypeGroup, string keyGroup, GroupTypeOperation typeOperation) groupNew)
        {
            // Only updates to this same task are applied; creations, deletions and updates for
            // other groups are ignored.
            if (TaskObj != null && groupNew.typeOperation == GroupTypeOperation.Update && TaskObj.KeyGroup == groupNew.keyGroup)
            {
                // If the stored copy can no longer be found, the page keeps its current data.
                TaskObj objNew = _dataService.DataServiceGroups.GetTaskObj(groupNew.keyGroup);
                if (objNew == null)
                    return;

                // The old assignee is saved first, because CopyData overwrites AssignedTo and the
                // comparison below needs the old value.
                string assignedTo = TaskObj.AssignedTo;

                UserProfile member = _dataService.GetMemberUserProfile(TaskObj.KeyMembers, objNew.AssignedTo);
                // The displayed assignee is replaced only when the stored task names a different
                // profile; it is then marked with IsSelected "2".
                if (UserProfileAssignedSelected.Key != member.Key)
                {
                    UserProfileAssignedSelected.Key = string.Empty;
                    UserProfileAssignedSelected.CopyData(member);
                    UserProfileAssignedSelected.IsSelected = "2";
                }

                TaskObj.CopyData(objNew, _dataService, false);
                // Setting the image empty first means the next line is always a change, even when
                // the path is the same.
                ImageGroup = "";
                ImageGroup = this.TaskObj.PhotoGroupLocal;
                // Buttons are recomputed because the new assignee or state can change every
                // visibility rule.
                SetButtonsVisibility();

                if (assignedTo != this.TaskObj.AssignedTo)
                {
                    // When the assignee changed, the member key, new assignee and old assignee are
                    // broadcast in that order.
                    MessagingCenter.Send(this, "SEND_CHANGEROL", (TaskObj.KeyMembers, TaskObj.AssignedTo, assignedTo));
                }
            }
        }

        /// <summary>
        /// openRepeat
        /// </summary>
        private async Task OpenRepeat()
        {
            // Repetition is built from the start date, so without WhenStart the page is not
            // opened.
            if (TaskObj.WhenStart == null)
            {
                return;
            }

            // The repetition page gets the start date and the current repeat key; its result
            // arrives through ChangedRepetition in RepetionChanged.
            AppShellViewModel.SetParameterDateTime(TaskObj.WhenStart);
            AppShellViewModel.SetParameterTxt(TaskObj.RepeatType);
            await Shell.Current.GoToAsync(nameof(RepetitionPage));
        }

        /// <summary>
        /// Change Data for Exit Page
        /// </summary>
        public void SetExit()
        {
            // Any photo chosen on the page is written back to the task before leaving.
            TaskObj.PhotoGroupLocal = ImageGroup;

            // All change flags are cleared so that leaving the page does not count as unsaved
            // changes.
            TaskObj.HasSubTasksChanges = false;
            HasChangesMembers = false;
            TaskObj.ThereWereChanges = false;
            TaskObj.ThereWereChangesLocal = false;
        }

        /// <summary>
        /// Finish Task TaskObj
        /// </summary>
        /// <param name="ds">Data Base</param>
        /// <param name="taskObj">TaskObj to finish</param>
        public static void FinishTask(IDataService ds, TaskObj taskObj)
        {
            // The state moves to the next workflow step, and its display text is taken from the
            // new state.
            taskObj.StateTaskObj = TaskWF.GetNextStep(ds, taskObj, false, true);
            taskObj.StateTaskObjText = StateTaskObjEnum.GetText(taskObj.StateTaskObj);
            // FinishedBy must be set before AssignedTo is overwritten, or the finishing user would
            // be lost; the task then goes back to the group admin.
            taskObj.FinishedBy = taskObj.AssignedTo;
            taskObj.AssignedTo = ds.DataServiceGroups.GetAdminKeyUser(taskObj.KeyMembers);

            // Only a final state (ended or cancelled) stamps the finish and archive times and
            // fills a missing start date; any other next step clears the archive date.
            if (taskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId() || taskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId())
            {
                taskObj.WhenFinished = DateTime.Now;
                if (taskObj.WhenStart == null)
                {
                    taskObj.WhenStart = DateTime.Now;
                }

                taskObj.WhenIsWasArchived = DateTime.Now;
            }
            else
            {
                taskObj.WhenIsWasArchived = null;
            }
        }

        /// <summary>
        /// Can Finish
        /// </summary>
        /// <returns>Boolean</returns>
        public bool CanFinalize()
        {
            return true;
        }

        /// <summary>
        /// Finish TaskObj
        /// </summary>
        /// <param name="idTypeGroup2nd">IdTypeGroup of task generated if there is a conference</param>
        /// <param name="keyGroup2nd">KeyGroup of task generated if there is a conference</param>
        /// <param name="closeWindow">Close Edit window</param>
        /// <param name="buttonNum">Cuantity button pressed</param>
        public async Task FinalizeTask(int buttonNum, bool closeWindow, string idTypeGroup2nd, string keyGroup2nd)
        {
            // Any exception is caught at the end and shown as an error dialog, so a failed save
            // never leaves this method by throwing.
            try
            {
                // The value of continuar decides whether the task is saved and synced, or the page
                // is only closed.
                bool continuar = false;
                // Button 1 finishes the task with the same rules as the static FinishTask.
                if (buttonNum == 1)
                {
                    FinishTask(_dataService, TaskObj);
                    continuar = true;
                }
                else if (buttonNum == 2)
                {
                    // Button 2 (cancel) follows the same assignment and date rules as FinishTask,
                    // but takes the workflow's cancel step.
                    TaskObj.StateTaskObj = TaskWF.GetCancelStep(_dataService, TaskObj);
                    TaskObj.StateTaskObjText = StateTaskObjEnum.GetText(TaskObj.StateTaskObj);
                    TaskObj.FinishedBy = TaskObj.AssignedTo;
                    TaskObj.AssignedTo = _dataService.DataServiceGroups.GetAdminKeyUser(TaskObj.KeyMembers);

                    if (TaskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId() || TaskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId())
                    {
                        TaskObj.WhenFinished = DateTime.Now;

                        if (TaskObj.WhenStart == null)
                        {
                            TaskObj.WhenStart = DateTime.Now;
                        }

                        TaskObj.WhenIsWasArchived = DateTime.Now;
                    }
                    else
                    {
                        TaskObj.WhenIsWasArchived = null;
                    }
                    continuar = true;
                }
                else if (buttonNum == 3)
                {
                    // Button 3 (back) returns to the previous step and clears the finish and
                    // archive dates.
                    TaskObj.StateTaskObj = TaskWF.GetBackStep(_dataService, TaskObj);
                    TaskObj.StateTaskObjText = StateTaskObjEnum.GetText(TaskObj.StateTaskObj);
                    // AssignedTo and FinishedBy are swapped, so the task goes back to whoever
                    // finished it. For example, assignee "admin" with finisher "u1" becomes
                    // assignee "u1" with finisher "admin".
                    string assignedTo = TaskObj.AssignedTo;
                    TaskObj.AssignedTo = TaskObj.FinishedBy;
                    TaskObj.FinishedBy = assignedTo;
                    TaskObj.WhenFinished = null;
                    TaskObj.WhenIsWasArchived = null;
                    continuar = true;
                }
                else
                {
                    // Any other button number, such as 4 from SaveSubTasksCommand, saves only when
                    // the task reports changes.
                    continuar = TaskObj.ThereWereChanges;
                }

                if (continuar)
                {
                    string result = await GroupNewViewModel.UpdateGroup(_dataService, TaskObj, string.Empty, false, string.Empty, null, string.Empty, false, null, false, true);
                    // A non-empty result is an error message: it is shown and the method stops, so
                    // alarms, navigation and sync are skipped and the page stays open.
                    if (!string.IsNullOrEmpty(result))
                    {
                        DialogService.MessageSimple(Title, result);
                        return;
                    }

                    // Finishing or cancelling removes the task's alarms, both the stored records
                    // and those scheduled on the phone.
                    if (buttonNum == 1 || buttonNum == 2)
                    {
                        AlarmsViewModel.DeleteAlarmFromPhone(AlarmsViewModel.DeleteAlarms(_dataService, TaskObj.KeyGroup).ToArray());
                    }

                    // Only finishing marks the group's messages as read.
                    if (buttonNum == 1)
                    {
                        GroupMessagesViewModel.SendMessagesReadAlerts(this, _dataService, TaskObj.IdTypeGroup, TaskObj.KeyGroup);
                    }

                    // The page closes before the update notice and sync below, and those steps
                    // still run after navigation.
                    if (closeWindow)
                    {
                        SetExit();
                        await Shell.Current.GoToAsync("..");
                    }


                    // Listeners are told the task changed; a second group, when one is given, is
                    // announced as well.
                    GroupNewViewModel.UpdateGroupObj(this, TaskObj.IdTypeGroup, TaskObj.KeyGroup);
                    if (!string.IsNullOrEmpty(keyGroup2nd))
                    {
                        GroupNewViewModel.UpdateGroupObj(this, idTypeGroup2nd, keyGroup2nd);
                    }

                    await _dataRest.SyncAllLocalAsync(false);
                }
                else
                {
                    // With nothing to save, the page still closes when asked, and SetExit still
                    // clears the change flags.
                    if (closeWindow)
                    {
                        SetExit();
                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
            catch (Exception)
            {
                // The error message is built from the shared format and this method's own code.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "71"));
            }
        }

        /// <summary>
        /// Add Detail
        /// </summary>
        private async Task AddDetail()
        {
            // A photo and a text comment replace each other: taking a photo clears Comments, and a
            // text item clears ImageGroup in UpdateTextItem.
            try
            {
                string[] options = FolderItemEnum.GetOptions();
                string action = await DialogService.MessageActionSheetAsync(AppResources.FolderItemTypeTitle, options);
                // A dismissed action sheet adds nothing.
                if (string.IsNullOrEmpty(action))
                {
                    return;
                }
                if (action == FolderItemEnum.GetFolderItemImageText())
                {
                    var filePath = await MediaService.TakePhotoAsync();
                    // If no photo path comes back, nothing changes and the method ends.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        ImageGroup = filePath;
                        TaskObj.Comments = string.Empty;
                        return;
                    }
                }
                else if (action == FolderItemEnum.GetFolderItemTextText())
                {
                    // The text page gets no existing item and the page's read-only flag; its
                    // result comes back through ChangedFolderItemText to UpdateTextItem.
                    AppShellViewModel.SetParameterObject(null);
                    AppShellViewModel.SetParameterBool(IsReadOnly);
                    await Shell.Current.GoToAsync(nameof(FolderItemTextPage));
                }
            }
            catch (Exception)
            {
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "105"));
            }
        }

        /// <summary>
        /// Update Text Reminder
        /// </summary>
        /// <param name="objDb">FolderItemText</param>
        /// <param name="itemText">FolderItem</param>
        private void UpdateTextItem(object objDb, FolderItem itemText)
        {
            // The image is cleared because the task holds either a photo or a text comment, not
            // both.
            ImageGroup= string.Empty;
            TaskObj.Comments = itemText.ItemSource;
        }
    }
}
