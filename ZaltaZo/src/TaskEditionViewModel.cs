/*
 * Drives the screen for creating, viewing or editing a task of one of three workflow kinds:
 * appointment, simple task or reminder. Each constructor calls Init, which fills a TaskParams
 * object (Params) from a stored task or from per-type defaults and keeps a separate baseline copy
 * (_taskInit). Load then finishes display setup, either right away or the first time the view
 * becomes visible. SaveGroup validates through IsValid and then either updates the existing group
 * or creates a new one through GroupNewViewModel, closes the page and starts a local sync. Static
 * helpers cover creating a task from plain text, converting a task to another kind, adjusting
 * assignments after sync, and seeding demo items with localized messages.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// All editing state sits in Params, which Init replaces. The constructors differ only in where
    /// the task comes from and which operation type (Creation, Visual, Edition, EditionAnnexe) they
    /// pass to Init.
    /// </summary>
    public class TaskEditionViewModel : BaseViewModel
    {
        #region PROPIEDADES ************************************************************************************************

        /// <summary>
        /// Set only by Init. The key-based constructor returns before Init when the key finds no
        /// task, so Params is left unset in that case.
        /// </summary>
        public TaskParams Params { get; private set; }
        private bool _isVisibleViewModel = false;
        /// <summary>
        /// Bound visibility flag that triggers the deferred first load. Load also checks
        /// IsFirstTime, so showing the view again after a successful load does nothing.
        /// </summary>
        public bool IsVisibleViewModel
        {
            get
            {
                return _isVisibleViewModel;
            }
            set
            {
                // The field is stored and change notification is raised before the check, so Load
                // runs against the new visibility value.
                SetPropertyInterface(ref _isVisibleViewModel, value);
                // Params.IsFirstTime is still true here when the constructor did not call Load, or
                // when an earlier Load threw before clearing the flag.
                if (_isVisibleViewModel && Params.IsFirstTime)
                {
                    Load();
                }
            }
        }
        /// <summary>
        /// Created in Init only when the window is loaded and the view is not read-only. In every
        /// other case it stays null, so SaveCommand exposes null.
        /// </summary>
        protected Command _saveCommand = null!;
        public ICommand SaveCommand => _saveCommand;
        /// <summary>
        /// A separate TaskObj filled from the task as it was opened. SaveGroup's update branch
        /// compares its WhenStart and AlarmsStartIds with the edited values to decide whether
        /// alarms must be rebuilt, and it also passes this baseline to UpdateGroup.
        /// </summary>
        private TaskObj _taskInit = null!;
        /// <summary>
        /// Set by the editable TaskObj constructor. It makes SaveGroup rebuild alarms even when
        /// neither the start date nor the alarm ids changed.
        /// </summary>
        private bool _changeTypeWF = false;
        /// <summary>
        /// Set from the key-based constructor. Load reads it and switches the task's state to
        /// pending if it is not already pending.
        /// </summary>
        private bool _putPending = false;
        /// <summary>
        /// True when an editable task opened by key has a RepeatOriginalKeyGroup. It is forwarded
        /// as the last argument of UpdateGroup.
        /// </summary>
        private bool _updateAnnexe = false;

        /// <summary>
        /// Pops one page, and a second one when _countClosePages is above 1. For example, a count
        /// of 2 leaves two levels and a count of 1 leaves one. SaveGroup and CanExitQuestion call
        /// it after Params.SetExit.
        /// </summary>
        private async Task CloseTask()
        {
            await Shell.Current.GoToAsync("..");
            if (_countClosePages > 1)
            {
                await Shell.Current.GoToAsync("..");
            }
        }

        /// <summary>
        /// Label for the action button, set by InitTypeTask2. It is the save text for existing
        /// tasks and "create" plus the type name for new ones.
        /// </summary>
        public string ButtonAction { get; set; } = string.Empty;
        /// <summary>
        /// Read once, when the field initializer runs at construction. Later changes to the shell's
        /// count do not affect how many pages this instance closes.
        /// </summary>
        private int _countClosePages = AppShellViewModel.GetCountClose();
        private string _history = string.Empty;

        #endregion //PROPIEDADES

        #region CONSTRUCTORES ************************************************************************************************

        /// <summary>
        /// Creation path with no source task. It passes loadWindow true, so the save command and
        /// event subscriptions are set up, but it never calls Load; the first load waits until
        /// IsVisibleViewModel becomes true.
        /// </summary>
        public TaskEditionViewModel(string typeTask) : base
            ()
        {
            Init(null, true, typeTask, ParamsGeneral.OperationType.Creation);
        }
        /// <summary>
        /// Opens a stored task by its group key. isReadOnly selects the Visual mode, loadWindow
        /// decides whether the command, event subscriptions and Load run now, and statePending asks
        /// Load to move the task to the pending state.
        /// </summary>
        public TaskEditionViewModel(string keyGroup, bool isReadOnly, bool loadWindow, bool statePending) : base
            ()
        {
            TaskObj task = _dataService.DataServiceGroups.GetTaskObj(keyGroup);
            if (task == null)
            {
                return;
            }
            // Stored before Init and Load, because Load reads it during the same constructor call
            // when loadWindow is true.
            _putPending = statePending;
            if (isReadOnly)
            {
                Init(task, loadWindow, task.TypeWF.ToString(), ParamsGeneral.OperationType.Visual);
            }
            else
            {
                // A task that belongs to a repeating series carries RepeatOriginalKeyGroup. Such a
                // task is edited in the annex mode, and its save also passes the annex flag to
                // UpdateGroup.
                if (!string.IsNullOrEmpty(task.RepeatOriginalKeyGroup))
                {
                    _updateAnnexe = true;
                    Init(task, loadWindow, task.TypeWF.ToString(), ParamsGeneral.OperationType.EditionAnnexe);
                }
                else
                {
                    Init(task, loadWindow, task.TypeWF.ToString(), ParamsGeneral.OperationType.Edition);
                }
            }
            // When loadWindow is false, only Params is prepared. No command, no subscriptions and
            // no load take place.
            if (loadWindow)
            {
                Load();
            }
        }
        /// <summary>
        /// Opens a TaskObj instance that is already in memory, always with the window loaded. It
        /// does not call Load itself, so the visibility setter performs the first load.
        /// </summary>
        public TaskEditionViewModel(TaskObj taskObj, bool isReadOnly) : base()
        {
            if (isReadOnly)
            {
                Init(taskObj, true, taskObj.TypeWF.ToString(), ParamsGeneral.OperationType.Visual);
            }
            else
            {
                // An editable open of a task object is treated as a possible change of type, so
                // the next update recreates its alarms unconditionally.
                _changeTypeWF = true;
                Init(taskObj, true, taskObj.TypeWF.ToString(), ParamsGeneral.OperationType.Edition);
            }
        }
        #endregion //CONSTRUCTORES


        #region METODOS ************************************************************************************************

        /// <summary>
        /// Applies per-type default values to a task. All three kinds get the default alarm ids and
        /// text for their type. Appointments also lose any start date and get a one-hour duration
        /// with automatic and assigned finish. Reminders get a start date from the given default id
        /// and assigned finish. Simple tasks get only the alarms, and any other type value is left
        /// untouched.
        /// </summary>
        private static void InitTypeTask(TaskObj taskInit, string idReminderDateDefault)
        {
            (string, string) alr = AlarmsViewModel.GetAlarmsTasksDefault(taskInit.TypeWF);
            switch (taskInit.TypeWF)
            {
                case TaskTypeWFEnum.Appointment:
                    // Callers that want an appointment date must set WhenStart after this call, as
                    // CreateActivityExample does.
                    taskInit.WhenStart = null;
                    taskInit.AlarmsStartIds = alr.Item1;
                    taskInit.AlarmsStartText = alr.Item2;
                    taskInit.FinishAutomatic = true;
                    taskInit.FinishAssigned = true;
                    taskInit.Duration = DurationEnum.Get1HourId();
                    taskInit.DurationText = DurationEnum.GetText(taskInit.Duration);
                    break;
                case TaskTypeWFEnum.SimpleTask:
                    taskInit.AlarmsStartIds = alr.Item1;
                    taskInit.AlarmsStartText = alr.Item2;
                    break;
                case TaskTypeWFEnum.Reminder:
                    taskInit.AlarmsStartIds = alr.Item1;
                    taskInit.AlarmsStartText = alr.Item2;
                    // The static helpers pass an empty id here. Only Init passes the id from the
                    // user's settings.
                    taskInit.WhenStart = DateTimeDefaultEnum.GetDateTimeDefault(idReminderDateDefault);
                    taskInit.FinishAssigned = true;
                    break;
            }
        }

        /// <summary>
        /// Sets Title and ButtonAction by type and then copies Title into Params. When save is
        /// true, the title is the name from Params.TaskObj, not from the argument. For a new
        /// reminder, for example, the title becomes the reminder type text and the button reads the
        /// create text, a space, and the reminder type text. A type outside the three leaves Title
        /// as it was, though it is still copied.
        /// </summary>
        private void InitTypeTask2(TaskObj taskInit, bool save)
        {
            switch (taskInit.TypeWF)
            {
                case TaskTypeWFEnum.Appointment:
                    if (save)
                    {
                        Title = Params.TaskObj.Name;
                        ButtonAction = AppResources.ButtonSave;
                    }
                    else
                    {
                        Title = AppResources.TaskAppointment;
                        ButtonAction = AppResources.ButtonCreate + " " + AppResources.TaskAppointment;
                    }
                    break;
                case TaskTypeWFEnum.SimpleTask:
                    if (save)
                    {
                        Title = Params.TaskObj.Name;
                        ButtonAction = AppResources.ButtonSave;
                    }
                    else
                    {
                        Title = AppResources.Task;
                        ButtonAction = AppResources.ButtonCreate + " " + AppResources.Task;
                    }
                    break;
                case TaskTypeWFEnum.Reminder:
                    if (save)
                    {
                        Title = Params.TaskObj.Name;
                        ButtonAction = AppResources.ButtonSave;
                    }
                    else
                    {
                        Title = AppResources.TaskReminder;
                        ButtonAction = AppResources.ButtonCreate + " " + AppResources.TaskReminder;
                    }
                    break;
            }
            Params.Title = Title;
        }
        /// <summary>
        /// Builds a fresh Params. With an existing task it uses that object directly for editing
        /// and fills display texts, members and profiles from the data service. Without one it
        /// creates a new task owned by the current user. In both cases it wires the save command
        /// and subscriptions only when loadWindow is true.
        /// </summary>
        private void Init(TaskObj taskObj, bool loadWindow, string typeTask, ParamsGeneral.OperationType typeOp)
        {
            Params = new TaskParams();
            // The members key is empty for a new task because no group exists yet to supply one.
            Params.Init(_dataService, _dataRest, "3", string.Empty, taskObj == null ? string.Empty : taskObj.KeyMembers, typeOp);
            if (taskObj != null)
            {
                // Params.TaskObj is the same instance the caller passed in, so edits on the screen
                // act on that object. _taskInit is a separate instance that serves as the
                // comparison baseline.
                Params.TaskObj = taskObj;
                _taskInit = new TaskObj();
                _taskInit.CopyDataKey(taskObj);
                _taskInit.CopyData(taskObj, _dataService, false);

                // Member visibility follows read-only mode for existing tasks. For new tasks it is
                // always on.
                Params.IsMembersVisible = Params.IsReadOnly;
                Params.TaskObj.StateTaskObjText = StateTaskObjEnum.GetText(Params.TaskObj.StateTaskObj);
                Params.TaskObj.PriorityText = PriorityEnum.GetText(Params.TaskObj.Priority);
                Params.TaskObj.RepeatTypeText = RepetitionViewModel.GetRepetitionText(Params.TaskObj.RepeatType, Params.TaskObj.WhenStart); ;
                Params.TaskObj.DurationText = DurationEnum.GetText(Params.TaskObj.Duration);
                Params.TaskObj.TopicPersonalText = TopicsViewModel.GetTexts(Params.TaskObj.TopicPersonalIds);
                Params.UserProfileAssignedSelected.CopyData(_dataService.GetMemberUserProfile(Params.TaskObj.KeyMembers, Params.TaskObj.AssignedTo));
                Params.UserProfileAssignedSelected.IsSelected = "2";
                Params.TaskObj.AlarmsStartText = AlarmsViewModel.AlarmsText(Params.TaskObj.AlarmsStartIds);
                (string, string) tx = LocationPelican.GetBodyField(Params.TaskObj.Place, Params.TaskObj.Address);
                Params.TaskObj.Place = tx.Item1;
                Params.TaskObj.AddressView = tx.Item2;

                //Miembros
                Params.Members = _dataService.DataServiceGroups.GetGroupMembers(Params.TaskObj.KeyMembers);
                // Each member gets its user profile loaded and a local photo assigned. The members
                // list is then handed to Params.SetMembers.
                foreach (GroupMember member in Params.Members)
                {
                    member.Member = _dataService.DataServiceUserProfile.GetUserProfile(member.KeyUserProfile);
                    member.Member.AssignPhotoUserLocal(true);
                }
                //Asignar los iconos cuando los usuarios son locales: Si, se usan solo una vez
                Params.IsProfileVisible = false;
                // The first member's profile becomes the selected profile. If the list is empty,
                // the selected profile keeps whatever TaskParams gave it.
                if (Params.Members.Count > 0)
                {
                    Params.UserProfileSelected.CopyData(_dataService.DataServiceUserProfile.GetUserProfile(Params.Members[0].KeyUserProfile));
                    Params.SetMembers();
                }
                Params.SetButtonsVisibility();
                // true selects the saved-task titles, so the title is the task's own name.
                InitTypeTask2(taskObj, true);
            }
            else
            {
                Params.TaskObj = new TaskObj();
                // A new task gets its local photo, the task group type and its state text before
                // its type is resolved from the typeTask string.
                Params.TaskObj.AssignPhotoGroupLocal(false);
                Params.TaskObj.IdTypeGroup = GroupBaseObj.TYPEGROUP_TASK;
                Params.TaskObj.StateTaskObjText = StateTaskObjEnum.GetText(Params.TaskObj.StateTaskObj);
                (TaskTypeWFEnum, TaskSubTypeEnum) tpw = Params.TaskObj.GetTypeTask(typeTask);
                Params.TaskObj.TypeWF = tpw.Item1;
                Params.TaskObj.TypeSubWF = tpw.Item2;
                // The current user starts as both the assignee and the selected profile. The same
                // IsSelected marker is used here as for existing tasks.
                Params.UserProfileAssignedSelected.CopyData(_dataService.CurrentUserProfile);
                Params.UserProfileAssignedSelected.IsSelected = "2";
                Params.UserProfileSelected.CopyData(_dataService.CurrentUserProfile);
                Params.UserProfileSelected.IsSelected = "2";
                Params.IsVisibleButtonWF = false;
                Params.IsVisibleButtonWFBack = false;
                Params.IsVisibleButtonWFCancel = false;
                Params.Members = new List<GroupMember>();
                // The only member of a new task is the current user: accepted, admin, participant
                // and manager, not merely informed. CountMembers is set to match.
                GroupMember member = new GroupMember
                {
                    Accepted = true,
                    Member = Params.UserProfileSelected,
                    IsAdmin = true,
                    StateAccepted = "2",
                    Role = AppResources.Administrator,
                    IsParticipant = true,
                    IsInformed = false,
                    IsManager = true
                };
                Params.Members.Add(member);
                Params.CountMembers = 1;
                Params.IsProfileVisible = true;
                Params.IsMembersVisible = true;
                if (!string.IsNullOrEmpty(Params.TaskObj.RepeatOriginalKeyGroup) && typeOp == ParamsGeneral.OperationType.EditionAnnexe)
                {
                    Params.IsReadOnlyAnnexe = false;
                }
                // Defaults come after TypeWF is set, because InitTypeTask chooses them by type.
                // The reminder default date comes from the user's settings.
                InitTypeTask(Params.TaskObj, _dataService.Settings.ReminderDateTimeDefaultId);
                InitTypeTask2(Params.TaskObj, false);
                Params.SetExit();
            }

            // The save command exists only for editable views. Subscriptions made here through
            // Params must later be released with UnsubcribedEvents.
            if (loadWindow)
            {
                if (!Params.IsReadOnly)
                {
                    _saveCommand = new Command(async () => { await SaveGroup(); });
                }
                SubcribedEvents();
            }
        }
        /// <summary>
        /// Finishes the first display of the task: the photo, title, history, exit state and an
        /// optional move to pending. It runs at most once successfully, because IsFirstTime is
        /// cleared only at the end of the try block. After an exception the flag stays true, so a
        /// later visibility change tries again.
        /// </summary>
        private void Load()
        {
            if (!Params.IsFirstTime)
            {
                return;
            }
            try
            {
                IsBusy = true;
                //Determina imagen de grupo
                if (string.IsNullOrEmpty(Params.TaskObj.PhotoGroupLocal))
                {
                    Params.TaskObj.AssignPhotoGroupLocal(false);
                }
                // ImageGroup starts equal to the task's photo. SaveGroup and CanExit treat any
                // difference between the two later as a photo change.
                Params.ImageGroup = Params.TaskObj.PhotoGroupLocal;
                // A non-empty KeyGroup means a stored task, which takes the save-style title. A
                // new task keeps the create-style title.
                InitTypeTask2(Params.TaskObj, !string.IsNullOrEmpty(Params.TaskObj.KeyGroup));
                LoadHistory();
                Params.SetExit();
                // Both the state and its display text change, but only locally. Nothing is stored
                // until SaveGroup runs.
                if (_putPending)
                {
                    if (Params.TaskObj.StateTaskObj != StateTaskObjEnum.GetStatePendingId())
                    {
                        Params.TaskObj.StateTaskObj = StateTaskObjEnum.GetStatePendingId();
                        Params.TaskObj.StateTaskObjText = StateTaskObjEnum.GetText(Params.TaskObj.StateTaskObj);
                    }
                }
                Params.IsFirstTime = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                // The error dialog uses the task name as its title and passes a numeric code to
                // the error text. Each catch in this class passes a different code.
                DialogService.MessageSimple(Params.TaskObj.Name, string.Format(AppResources.ErrorMessage, 58));
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Read-only text shown on the form, built by LoadHistory.
        /// </summary>
        public string History
        {
            get
            {
                return _history;
            }
            set
            {
                SetPropertyInterface(ref _history, value);
            }
        }
        /// <summary>
        /// Builds up to two lines: who created the task and when, and, for cancelled or ended tasks
        /// only, who finished it and when. Each user is looked up first as a member profile of the
        /// task's group, then by the profile key formed from the user key plus "_1". If neither
        /// lookup finds the user, that line is left out. A task that was created and has ended
        /// therefore shows two lines separated by a newline.
        /// </summary>
        private void LoadHistory()
        {
            string info = string.Empty;
            if (Params.TaskObj != null)
            {
                if (!string.IsNullOrEmpty(Params.TaskObj.CreatedBy))
                {
                    UserProfile user = _dataService.GetMemberUserProfile(Params.TaskObj.KeyMembers, Params.TaskObj.CreatedBy);
                    if (user == null)
                    {
                        user = _dataService.DataServiceUserProfile.GetUserProfile(Params.TaskObj.CreatedBy + "_1");
                    }
                    if (user != null)
                    {
                        string h1 = string.Format(AppResources.TaskHistory1, user.Nickname, DateText.ToTextDateTimeComplete(Params.TaskObj.WhenCreated));
                        if (!string.IsNullOrEmpty(info))
                        {
                            info += Environment.NewLine;
                        }
                        info += h1;
                    }

                }
                // The finisher line is shown only for the cancelled and ended states. Other states
                // show only the creation line, even when FinishedBy is filled.
                if (Params.TaskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId() || Params.TaskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId())
                {
                    if (!string.IsNullOrEmpty(Params.TaskObj.FinishedBy))
                    {
                        UserProfile user = _dataService.GetMemberUserProfile(Params.TaskObj.KeyMembers, Params.TaskObj.FinishedBy);
                        if (user == null)
                        {
                            user = _dataService.DataServiceUserProfile.GetUserProfile(Params.TaskObj.FinishedBy + "_1");
                        }
                        if (user != null)
                        {
                            string h1 = string.Format(AppResources.TaskHistory2, user.Nickname, DateText.ToTextDateTimeComplete(Params.TaskObj.WhenFinished));
                            // A newline separates the lines only when there is already text before
                            // this one.
                            if (!string.IsNullOrEmpty(info))
                            {
                                info += Environment.NewLine;
                            }
                            info += h1;
                        }

                    }
                }

            }
            History = info;
        }
        /// <summary>
        /// Event handling belongs to Params, so subscribing and unsubscribing are passed on to it.
        /// Init subscribes only when the window is loaded.
        /// </summary>
        public override void SubcribedEvents()
        {
            Params.SubcribedEvents();
        }
        public override void UnsubcribedEvents()
        {
            Params.UnsubcribedEvents();
        }
        /// <summary>
        /// Returns the first failed rule as a user message, or an empty string when the data is
        /// valid. Checks run in a fixed order, so only the earliest problem is reported.
        /// Appointments and reminders need a start date, the priority text must be filled, and the
        /// profile must be described when it is visible. Blocked members are checked only for tasks
        /// not yet saved, the assignee must not be blocked, and a repeating task needs a future
        /// start with no more than 40 generated dates.
        /// </summary>
        private string IsValid()
        {
            if (string.IsNullOrEmpty(Params.TaskObj.Name))
            {
                return string.Format(AppResources.FieldRequired, AppResources.GroupName);
            }
            if (Params.TaskObj.TypeWF == TaskTypeWFEnum.Appointment)
            {
                if (!Params.TaskObj.WhenStart.HasValue)
                {
                    return AppResources.TaskDateRequired;
                }
            }
            if (Params.TaskObj.TypeWF == TaskTypeWFEnum.Reminder)
            {
                if (!Params.TaskObj.WhenStart.HasValue)
                {
                    return string.Format(AppResources.FieldRequired, AppResources.TaskDate);
                }
            }
            // The check uses PriorityText, not the priority id, so a task with an id but no
            // display text is rejected.
            if (string.IsNullOrEmpty(Params.TaskObj.PriorityText))
            {
                return string.Format(AppResources.FieldRequired, AppResources.Priority);
            }
            if (Params.IsProfileVisible)
            {
                if (string.IsNullOrEmpty(Params.UserProfileSelected.Description))
                {
                    return string.Format(AppResources.FieldRequired, AppResources.Profile + " -> " + AppResources.ProfileText);
                }
            }
            //Si una tarea que se esta creando se le intenta asignar a un miembro con el que el usuario actual no tiene contacto:
            if (string.IsNullOrEmpty(Params.TaskObj.KeyGroup))
            {
                // Runs only when KeyGroup is empty, so the member list of a task that is already
                // saved is not rechecked here.
                if (_dataService.DataServiceUserProfile.IsAnyMemberBlocked(_dataService.CurrentUser.KeyUser, Params.Members))
                {
                    return AppResources.GroupMemberBlockedList;
                }
            }
            //Si el usuario que asigna esta bloqueado:
            if (Params.UserProfileAssignedSelected.IsBlockedContact)
            {
                return AppResources.TaskAssignedBlocked;
            }

            //Repeticion
            if (!string.IsNullOrEmpty(Params.TaskObj.RepeatType) && Params.TaskObj.RepeatType != RepeatEnum.GetNeverId())
            {
                if (!Params.TaskObj.WhenStart.HasValue)
                {
                    return string.Format(AppResources.FieldRequired, AppResources.TaskStart);
                }
                // A repeating series cannot start in the past. This is why SaveGroup's past-date
                // question is never reached by repeating tasks.
                if (Params.TaskObj.WhenStart.Value < DateTime.Now)
                {
                    return AppResources.TaskErrorDateStart;
                }
                (string, List<DateTime>) dtsRepeat = RepetitionViewModel.GetDatesRepeat(Params.TaskObj.WhenStart.Value, Params.TaskObj.RepeatType);
                if (!string.IsNullOrEmpty(dtsRepeat.Item1))
                {
                    return dtsRepeat.Item1;
                }
                // The limit is inclusive: a rule that produces 40 dates passes, and one that
                // produces 41 is rejected with the limit 40 passed into the message.
                if (dtsRepeat.Item2.Count > 40)
                {
                    return string.Format(AppResources.RepeatErrorPlus100, 40);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Carga la información de KeyGroup que puede ser nuevo o ya existente. Con esos datos puede crear o actualizar información
        /// </summary>
        private async Task SaveGroup()
        {
            // Ignores the call while a load or another save has IsBusy set.
            if (IsBusy)
            {
                return;
            }
            try
            {
                // Validation messages and the past-date question come before IsBusy is set, so
                // returning early here leaves nothing to reset.
                string error = IsValid();
                if (!string.IsNullOrEmpty(error))
                {
                    DialogService.MessageSimple(Title, error);
                    return;
                }
                // For a start date before now, the user must confirm. Answering no returns without
                // changes.
                if (Params.TaskObj.WhenStart.HasValue)
                {
                    if (Params.TaskObj.WhenStart.Value < DateTime.Now)
                    {
                        if (!await DialogService.MessageQuestionYesNo(Title, AppResources.TaskDateBeforeNow))
                        {
                            return;
                        }
                    }
                }
                IsBusy = true;
                // Address is rebuilt from the edited place and address fields before either branch
                // saves, reversing the split done in Init.
                Params.TaskObj.Address = LocationPelican.GetBodyFieldAfterEdit(Params.TaskObj.Place, Params.TaskObj.AddressView, Params.TaskObj.Address);
                // A non-empty KeyGroup means the task already exists and is updated. An empty one
                // means it is created.
                if (!string.IsNullOrEmpty(Params.TaskObj.KeyGroup))
                {
                    //Actualiza
                    if (Params.TaskObj.ThereWereChanges || Params.TaskObj.ThereWereChangesLocal || Params.TaskObj.PhotoGroupLocal != Params.ImageGroup)
                    {
                        if (Params.TaskObj.TypeWF == TaskTypeWFEnum.Appointment)
                        {
                            // An appointment that does not finish automatically has its assigned
                            // finish cleared before the next state is computed.
                            if (!Params.TaskObj.FinishAutomatic)
                            {
                                Params.TaskObj.FinishAssigned = false;
                            }
                        }
                        // The state is recomputed from the edited task. Cancelled and ended states
                        // stamp the archive time, and any other state clears it, so reopening an
                        // archived task removes the stamp.
                        Params.TaskObj.StateTaskObj = TaskWF.GetNextStep(_dataService, Params.TaskObj, false, false);
                        Params.TaskObj.StateTaskObjText = StateTaskObjEnum.GetText(Params.TaskObj.StateTaskObj);
                        if (Params.TaskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId() || Params.TaskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId())
                        {
                            Params.TaskObj.WhenIsWasArchived = DateTime.Now;
                        }
                        else
                        {
                            Params.TaskObj.WhenIsWasArchived = null;
                        }
                        bool createAlarms = false;
                        DateTime? whenOp = null;
                        string? alarmsStartIdsOp = string.Empty;
                        string? alarmsStartTextOp = string.Empty;
                        // Alarms are rebuilt when the start date or alarm ids differ from the
                        // baseline, or when the type was changed. For example, moving the start
                        // from 10:00 to 11:00 with the same alarms gives createAlarms true, whenOp
                        // 11:00 and the current alarm ids. Removing the start date clears the
                        // alarm ids and text on the task as well.
                        if (
                            (_taskInit.WhenStart != Params.TaskObj.WhenStart) ||
                            (_taskInit.AlarmsStartIds != Params.TaskObj.AlarmsStartIds) ||
                            _changeTypeWF
                            )
                        {
                            createAlarms = true;
                            whenOp = Params.TaskObj.WhenStart;
                            if (Params.TaskObj.WhenStart != null)
                            {
                                alarmsStartIdsOp = Params.TaskObj.AlarmsStartIds;
                            }
                            else
                            {
                                alarmsStartIdsOp = string.Empty;
                                Params.TaskObj.AlarmsStartIds = string.Empty;
                                Params.TaskObj.AlarmsStartText = string.Empty;
                            }

                            alarmsStartTextOp = "AlarmsStartIds";
                        }
                        // Whether the current user is a participant is recomputed from the group's
                        // members and the current assignee before the update is sent.
                        Params.TaskObj.IsParticipant = _dataService.DataServiceGroups.GetIfIsParticipant(Params.TaskObj.KeyMembers, _dataService.CurrentUser.KeyUser, Params.TaskObj.AssignedTo);
                        // Apart from the alarm data, UpdateGroup receives whether the task is an
                        // appointment, the baseline task, whether the start date moved, and the
                        // annex flag. A non-empty result is an error, and the page stays open.
                        string error1 = await GroupNewViewModel.UpdateGroup(_dataService, Params.TaskObj, Params.ImageGroup,
                            createAlarms, alarmsStartIdsOp, whenOp, alarmsStartTextOp, Params.TaskObj.TypeWF == TaskTypeWFEnum.Appointment,
                            _taskInit, _taskInit.WhenStart != Params.TaskObj.WhenStart, _updateAnnexe);

                        if (!string.IsNullOrEmpty(error1))
                        {
                            IsBusy = false;
                            DialogService.MessageSimple(Title, error1);
                            return;
                        }
                        // The page closes before the stored group is refreshed and the local data
                        // is synced.
                        Params.SetExit();
                        await CloseTask();
                        GroupNewViewModel.UpdateGroupObj(this, Params.TaskObj.IdTypeGroup, Params.TaskObj.KeyGroup);
                        await _dataRest.SyncAllLocalAsync(false);
                    }
                    else
                    {
                        Params.SetExit();
                        await CloseTask();
                    }
                }
                else
                {
                    //Crea
                    bool isAssignedAcceptd = true;
                    // For a reminder assigned to someone other than the group admin, and not
                    // followed up, the assignee takes over as admin. The creator's member entry is
                    // removed, and the assignee's entry becomes admin with the not-yet-accepted
                    // marker. setCreated and isAssignedAcceptd record this for GetNextStep and
                    // CreateGroup. Every other path simply copies the chosen assignee.
                    bool setCreated = false;
                    if (Params.TaskObj.TypeWF == TaskTypeWFEnum.Reminder)
                    {
                        if (_dataService.DataServiceGroups.GetAdminKeyUser(Params.TaskObj.KeyMembers) != Params.TaskObj.AssignedTo)
                        {
                            if (!Params.IsFollowedUpReminder)
                            {
                                //El creador del recordatorio es ahora el que lo tiene asignado (debe ser el admin)
                                GroupMember? groupMember = Params.Members.Where(m => m.Member.Key == Params.UserProfileSelected.Key).FirstOrDefault();
                                if (groupMember != null)
                                {
                                    Params.Members.Remove(groupMember);
                                }
                                groupMember = Params.Members.Where(m => m.Member.Key == Params.UserProfileAssignedSelected.Key).FirstOrDefault();
                                if (groupMember != null)
                                {
                                    groupMember.Accepted = false;
                                    groupMember.IsAdmin = true;
                                    groupMember.StateAccepted = "1";
                                    groupMember.Role = AppResources.Administrator;
                                    setCreated = true;
                                }
                                Params.TaskObj.AssignedTo = Params.UserProfileAssignedSelected.KeyUser;
                                isAssignedAcceptd = false;
                            }
                            else
                            {
                                Params.TaskObj.AssignedTo = Params.UserProfileAssignedSelected.KeyUser;
                            }
                        }
                        else
                        {
                            Params.TaskObj.AssignedTo = Params.UserProfileAssignedSelected.KeyUser;
                        }
                    }
                    else
                    {
                        Params.TaskObj.AssignedTo = Params.UserProfileAssignedSelected.KeyUser;
                    }
                    // setCreated is true only when the reminder hand-over above found the
                    // assignee's member entry.
                    Params.TaskObj.StateTaskObj = TaskWF.GetNextStep(_dataService, Params.TaskObj, setCreated, false);
                    Params.TaskObj.StateTaskObjText = StateTaskObjEnum.GetText(Params.TaskObj.StateTaskObj);
                    // Creator, finisher and creation time all take the selected profile's user and
                    // the current time.
                    Params.TaskObj.FinishedBy = Params.UserProfileSelected.KeyUser;
                    Params.TaskObj.CreatedBy = Params.UserProfileSelected.KeyUser;
                    Params.TaskObj.WhenCreated = DateTime.Now;
                    if (Params.TaskObj.AssignedTo == Params.UserProfileSelected.KeyUser)
                    {
                        if (Params.TaskObj.AssignedTo != Params.UserProfileSelected.KeyUser)
                        {
                            Params.TaskObj.AssignedTo = Params.UserProfileSelected.KeyUser;
                        }
                    }
                    // A simple task without a start date is created with no alarms.
                    if (Params.TaskObj.TypeWF == TaskTypeWFEnum.SimpleTask)
                    {
                        if (Params.TaskObj.WhenStart == null)
                        {
                            Params.TaskObj.AlarmsStartIds = string.Empty;
                            Params.TaskObj.AlarmsStartText = string.Empty;
                        }
                    }
                    if (Params.TaskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId() || Params.TaskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId())
                    {
                        Params.TaskObj.WhenIsWasArchived = DateTime.Now;
                    }
                    else
                    {
                        Params.TaskObj.WhenIsWasArchived = null;
                    }
                    // The current user is a participant when they are the assignee. Otherwise
                    // their own member entry decides, and without an entry they are not a
                    // participant.
                    if (Params.TaskObj.AssignedTo == _dataService.CurrentUser.KeyUser)
                    {
                        Params.TaskObj.IsParticipant = true;
                    }
                    else
                    {
                        GroupMember gm = Params.Members.Where(m => m.Member.KeyUser == _dataService.CurrentUser.KeyUser).FirstOrDefault();
                        if (gm != null)
                        {
                            Params.TaskObj.IsParticipant = gm.IsParticipant;
                        }
                        else
                        {
                            Params.TaskObj.IsParticipant = false;
                        }
                    }
                    // Creation takes the members list, the acceptance flag, the alarm ids and
                    // start date, and whether the task is an appointment. An empty result means
                    // success.
                    error = await GroupNewViewModel.CreateGroup(_dataService, Params.TaskObj, Params.ImageGroup, Params.Members,
                        isAssignedAcceptd, Params.TaskObj.AlarmsStartIds,
                        Params.TaskObj.WhenStart, Params.TaskObj.TypeWF == TaskTypeWFEnum.Appointment, string.Empty);

                    if (string.IsNullOrEmpty(error))
                    {
                        Params.SetExit();
                        await CloseTask();
                        // For a task in a repeating series, every task of that series is added to
                        // the lists. Otherwise only this one is added.
                        if (!string.IsNullOrEmpty(Params.TaskObj.RepeatOriginalKeyGroup))
                        {
                            List<TaskObj> list = _dataService.DataServiceGroups.GetAllTasksRepeat(Params.TaskObj.KeyGroup);
                            foreach (TaskObj item in list)
                            {
                                GroupNewViewModel.AddGroupObj(this, item.IdTypeGroup, item.KeyGroup);
                            }
                        }
                        else
                        {
                            GroupNewViewModel.AddGroupObj(this, Params.TaskObj.IdTypeGroup, Params.TaskObj.KeyGroup);
                        }
                        await _dataRest.SyncAllLocalAsync(false);
                    }
                    else
                    {
                        DialogService.MessageSimple(Title, error);
                        // After a failed creation any key is cleared, so the next attempt takes
                        // the create branch again instead of the update branch.
                        Params.TaskObj.KeyGroup = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                // IsBusy is also cleared in finally, so every exit from the try resets it.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, 59));
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Creates and stores a task owned by the current user from a single line of text, without
        /// opening the form. It returns (true, new group key) on success, and (false, message) for
        /// blank text, a failed CreateGroup or an exception. For example, text "   " trims to empty
        /// and returns the field-required message for the name.
        /// </summary>
        public static async Task<(bool, string)> CreateTaskFromText(IDataService ds, TaskTypeWFEnum typeWFEnum, string idTopic, string text, DateTime? dateTime, string idPriority)
        {
            try
            {
                if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text.Trim()))
                {
                    return (false, string.Format(AppResources.FieldRequired, AppResources.GroupName));
                }
                TaskObj taskObjNew = new TaskObj();
                taskObjNew.Name = text;
                taskObjNew.AssignedTo = ds.CurrentUser.KeyUser;
                // The state is computed after TypeWF is set, so GetNextStep sees the requested type.
                taskObjNew.TypeWF = typeWFEnum;
                taskObjNew.StateTaskObj = TaskWF.GetNextStep(ds, taskObjNew, false, false);
                taskObjNew.StateTaskObjText = StateTaskObjEnum.GetText(taskObjNew.StateTaskObj);
                taskObjNew.IdTypeGroup = GroupBaseObj.TYPEGROUP_TASK;

                taskObjNew.TopicPersonalIds = idTopic;
                // An empty idPriority leaves the task's default priority in place.
                if (!string.IsNullOrEmpty(idPriority))
                {
                    taskObjNew.Priority = idPriority;
                }
                // The only member is the current user: accepted, admin and participant, not merely
                // informed.
                List<GroupMember> members = new List<GroupMember>();
                GroupMember member = new GroupMember
                {
                    Accepted = true,
                    Member = ds.CurrentUserProfile,
                    IsAdmin = true,
                    StateAccepted = "2",
                    Role = AppResources.Administrator,
                    IsParticipant = true,
                    IsInformed = false
                };
                members.Add(member);
                InitTypeTask(taskObjNew, string.Empty);
                taskObjNew.FinishedBy = ds.CurrentUser.KeyUser;
                taskObjNew.CreatedBy = ds.CurrentUser.KeyUser;
                taskObjNew.WhenCreated = DateTime.Now;
                taskObjNew.WhenIsWasArchived = null;
                // The task is created with acceptance true, no alarm ids, no start date and the
                // non-appointment flag, whatever type was requested.
                string error = await GroupNewViewModel.CreateGroup(ds, taskObjNew, string.Empty, members,
                    true, string.Empty, null, false, string.Empty);

                if (string.IsNullOrEmpty(error))
                {
                    return (true, taskObjNew.KeyGroup);
                }
                else
                {
                    taskObjNew.KeyGroup = string.Empty;
                    return (false, error);
                }
            }
            catch (Exception)
            {
                // Any exception becomes a failure result with its own error code rather than
                // propagating.
                return (false, string.Format(AppResources.ErrorMessage, 72));
            }
        }
        #endregion //metodos
        /// <summary>
        /// Icon for the current task kind, or empty when there is no task.
        /// </summary>
        public string IconTypeTask
        {
            get
            {
                if (Params.TaskObj != null)
                {
                    return TypeGroupViewModel.GetIconTask(Params.TaskObj);
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// Tells whether the form can close without asking. It returns true when no task is loaded,
        /// or when neither the task nor its members changed and the photo still matches ImageGroup.
        /// </summary>
        public bool CanExit()
        {
            if (Params.TaskObj != null)
            {
                if (!Params.TaskObj.ThereWereChanges && !Params.HasChangesMembers && !Params.TaskObj.ThereWereChangesLocal && Params.TaskObj.PhotoGroupLocal == Params.ImageGroup)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Asks whether to leave without saving. Pages close only when the dialog returns true,
        /// after Params.SetExit.
        /// </summary>
        public async Task CanExitQuestion()
        {
            if (await DialogService.MessageDontSaveCancel(Title, AppResources.ExitForm))
            {
                Params.SetExit();
                await CloseTask();
            }

        }

        #region CONVERTIR ************************************************************************************************
        /// <summary>
        /// Loads a stored task by key, changes its workflow kind in memory and opens the edit page
        /// with it as the parameter object. Nothing here stores the changed task. The method
        /// returns without action when the key finds nothing, the kind is unchanged, the target is
        /// not one of the three kinds, or the user declines.
        /// </summary>
        public static async Task ConvetToOtherTask(IDataREST dataREST, IDataService ds, string keyGroup, TaskTypeWFEnum newType)
        {
            TaskObj taskObj = ds.DataServiceGroups.GetTaskObj(keyGroup);
            if (taskObj == null)
            {
                return;
            }
            try
            {
                switch (taskObj.TypeWF)
                {
                    #region Appointment
                    case TaskTypeWFEnum.Appointment:
                        switch (newType)
                        {
                            #region Appointment
                            case TaskTypeWFEnum.Appointment:
                                return;
                            #endregion
                            #region SimpleTask
                            // The switch between appointment and simple task needs confirmation
                            // and closes the current page before the change. Conversions to or
                            // from a reminder neither ask nor close a page.
                            case TaskTypeWFEnum.SimpleTask:
                                if (!await DialogService.MessageQuestionYesNo(taskObj.Name, AppResources.TaskActivityToTaskQuestion))
                                {
                                    return;
                                }
                                await Shell.Current.GoToAsync("..");
                                taskObj.TypeWF = TaskTypeWFEnum.SimpleTask;
                                taskObj.FinishAutomatic = false;
                                taskObj.FinishAssigned = false;
                                // Becoming a simple task resets the state to pending and the
                                // priority to the fourth level, and turns off both finish flags.
                                taskObj.StateTaskObj = StateTaskObjEnum.GetStatePendingId();
                                taskObj.Priority = PriorityEnum.GetStatePriority4Id();
                                break;
                            #endregion
                            #region Reminder
                            case TaskTypeWFEnum.Reminder:
                                taskObj.TypeWF = TaskTypeWFEnum.Reminder;
                                taskObj.FinishAutomatic = false;
                                taskObj.FinishAssigned = true;
                                taskObj.StateTaskObj = StateTaskObjEnum.GetStatePendingId();
                                // An appointment becoming a reminder keeps assigned finish, drops
                                // automatic finish, and resets the state to pending and the
                                // priority to the fourth level.
                                taskObj.Priority = PriorityEnum.GetStatePriority4Id();
                                break;
                            #endregion
                            default:
                                return;
                        }
                        break;
                    #endregion
                    #region SimpleTask
                    case TaskTypeWFEnum.SimpleTask:
                        switch (newType)
                        {
                            #region Appointment
                            case TaskTypeWFEnum.Appointment:
                                if (!await DialogService.MessageQuestionYesNo(taskObj.Name, AppResources.TaskTaskToActivityQuestion))
                                {
                                    return;
                                }
                                await Shell.Current.GoToAsync("..");
                                taskObj.TypeWF = TaskTypeWFEnum.Appointment;
                                taskObj.FinishAutomatic = true;
                                taskObj.FinishAssigned = true;
                                // Becoming an appointment sets both finish flags and the scheduled
                                // state. The priority is kept.
                                taskObj.StateTaskObj = StateTaskObjEnum.GetStateScheduledId();
                                break;
                            #endregion
                            #region SimpleTask
                            case TaskTypeWFEnum.SimpleTask:
                                return;
                            #endregion
                            #region Reminder
                            case TaskTypeWFEnum.Reminder:
                                taskObj.TypeWF = TaskTypeWFEnum.Reminder;
                                taskObj.FinishAutomatic = false;
                                taskObj.FinishAssigned = true;
                                // A simple task becoming a reminder keeps its state and priority.
                                // Only the type and finish flags change.
                                break;
                            #endregion
                            default:
                                return;
                        }
                        break;
                    #endregion
                    #region Reminder
                    case TaskTypeWFEnum.Reminder:
                        switch (newType)
                        {
                            #region Appointment
                            case TaskTypeWFEnum.Appointment:
                                taskObj.TypeWF = TaskTypeWFEnum.Appointment;
                                taskObj.FinishAutomatic = true;
                                taskObj.FinishAssigned = true;
                                taskObj.StateTaskObj = StateTaskObjEnum.GetStateScheduledId();
                                break;
                            #endregion
                            #region SimpleTask
                            case TaskTypeWFEnum.SimpleTask:
                                // A reminder becoming a simple task keeps its state and priority
                                // and loses both finish flags.
                                taskObj.TypeWF = TaskTypeWFEnum.SimpleTask;
                                taskObj.FinishAutomatic = false;
                                taskObj.FinishAssigned = false;
                                break;
                            #endregion
                            #region Reminder
                            case TaskTypeWFEnum.Reminder:
                                return;
                            #endregion
                            default:
                                return;
                        }
                        break;
                        #endregion
                }
                // The shell's current group is cleared before the object is passed on, so the edit
                // page receives the converted task.
                AppShellViewModel.SetGroup(string.Empty, string.Empty, string.Empty);
                AppShellViewModel.SetParameterObject(taskObj);
                await Shell.Current.GoToAsync("TaskEditionPage");

            }
            catch (Exception)
            {
                // Errors, including navigation failures, are reported with the task's name and a
                // distinct code.
                DialogService.MessageSimple(taskObj.Name, string.Format(AppResources.ErrorMessage, 83));
            }
        }

        #endregion
        #region SYNC ************************************************************************************************
        /// <summary>
        /// Procesa al estilo trigger datos después de sincronización. Devuelve m para que get Active Notifications los tenga en cuenta agregando alarmas
        /// </summary>
        public static List<string> UpdateAssignedAcceptedInSync(IDataService ds, TaskObj taskObj, GroupMember member, bool deleteMember)
        {
            List<string> m = new List<string>();
            string keyUserAdmin = ds.DataServiceGroups.GetAdminKeyUser(taskObj.KeyMembers);
            // Changes to the admin's own membership are ignored.
            if (keyUserAdmin == member.KeyUser)
            {
                return m;
            }
            //ELIMINAR MIEMBRO:
            if (deleteMember && (member.KeyUser == taskObj.AssignedTo) && (ds.CurrentUser.KeyUser == keyUserAdmin))
            {
                taskObj.AssignedTo = keyUserAdmin;
                if (taskObj.StateTaskObj != StateTaskObjEnum.GetStateCancelId() && taskObj.StateTaskObj != StateTaskObjEnum.GetStateEndedId())
                {
                    taskObj.StateTaskObj = TaskWF.GetNextStep(ds, taskObj, true, false);
                }
                ds.DataServiceGroups.UpdateTaskObj(taskObj);
                //Insertar op para sincronizar, pero recordar que el que lo sincroniza no es admin por eso igual a UpdateGroup de No AdminES
                OperationToSend opSend = GroupNewViewModel.GetOperationToUpdate(ds, taskObj, false, true);
                ds.Insert(opSend);
                //En este caso el verdadero AssignedTo se manda al final de sincronización
                m.Add(taskObj.KeyGroup);
            }
            //RECHAZADO:
            else if (!deleteMember && (member.KeyUser == taskObj.AssignedTo) && (taskObj.StateTaskObj == StateTaskObjEnum.GetStateProposalId()) && (ds.CurrentUser.KeyUser == keyUserAdmin))
            {

                //O es tarea normal o es la tarea padre nomas. Por eso en estos no se cancelan las hijas
                if (string.IsNullOrEmpty(taskObj.RepeatOriginalKeyGroup))
                {
                    //Si sólo es la tarea se asigna al admin
                    //Ya deberia estar aceptado. El rechazado es otro
                    if (!member.Accepted)
                    {
                        taskObj.AssignedTo = keyUserAdmin;
                    }
                    taskObj.StateTaskObj = TaskWF.GetNextStep(ds, taskObj, true, false);
                    ds.DataServiceGroups.UpdateTaskObj(taskObj);
                    OperationToSend opSend = GroupNewViewModel.GetOperationToUpdate(ds, taskObj, false, true);
                    ds.Insert(opSend);
                    m.Add(taskObj.KeyGroup);
                }
                else
                {
                    //Se busca cuales son sus hijas donde member esta asignado
                    List<TaskObj> children = ds.DataServiceGroups.GetAllTasksRepeat(taskObj.RepeatOriginalKeyGroup);
                    // Each matching task in the series gets its own local update, queued operation
                    // and returned key.
                    foreach (TaskObj child in children)
                    {
                        if ((child.StateTaskObj == StateTaskObjEnum.GetStateProposalId()) && (member.KeyUser == child.AssignedTo))
                        {
                            //Ya deberia estar aceptado. El rechazado es otro
                            if (!member.Accepted)
                            {
                                child.AssignedTo = keyUserAdmin;
                            }
                            child.StateTaskObj = TaskWF.GetNextStep(ds, child, true, false);
                            ds.DataServiceGroups.UpdateTaskObj(child);
                            OperationToSend opSend = GroupNewViewModel.GetOperationToUpdate(ds, child, false, true);
                            ds.Insert(opSend);
                            m.Add(child.KeyGroup);
                        }
                    }
                }
            }
            return m;
        }
        #endregion
        #region EXAMPLES ************************************************************************************************
        /// <summary>
        /// Seeds a demo appointment for the current user starting at 12:00:00 on the following day,
        /// then posts example texts 2 to 6 into its chat as the automatic user. The messages are
        /// added only when CreateGroup returns no error.
        /// </summary>
        public static async Task CreateActivityExample(IDataService ds)
        {
            TaskObj grLocal = new TaskObj();
            grLocal.Name = GetMessageExample(1, AppResources.CultureTxt);
            grLocal.IdTypeGroup = GroupBaseObj.TYPEGROUP_TASK;
            grLocal.TypeWF = TaskTypeWFEnum.Appointment;
            grLocal.PhotoGroup = string.Empty;
            grLocal.AssignedTo = ds.CurrentUser.KeyUser;
            // The start date is set after InitTypeTask, because that call clears WhenStart for
            // appointments.
            InitTypeTask(grLocal, string.Empty);
            DateTime tomorrow = DateTime.Today.AddDays(1);
            grLocal.WhenStart = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 12, 0, 0);
            // The group key comes from the next id for the groups table combined with the install
            // code. The same key serves as the members key, so the group is its own member list.
            long idLong = ds.DataServiceSync.GetNextId("Groups", "Groups");
            grLocal.KeyGroup = Group.FormatKey(ds.CurrentUser.CodeInstall, idLong);
            grLocal.KeyMembers = grLocal.KeyGroup;
            GroupMember member = new GroupMember();
            member.IsAdmin = true;
            member.Accepted = true;
            member.StateAccepted = "2";
            member.KeyUserProfile = ds.CurrentUser.KeyUser + "_1";
            member.TypeOperation = TypeOperationToSend.OperationInsert;
            member.IsInformed = false;
            member.IsParticipant = true;
            member.SetKey(grLocal.KeyMembers, ds.CurrentUser.KeyUser);
            member.Member = ds.CurrentUserProfile;
            List<GroupMember> newMembers = new List<GroupMember>() { member };

            string res = await GroupNewViewModel.CreateGroup(ds, grLocal, string.Empty, newMembers, true, string.Empty, null, false, string.Empty);
            if (string.IsNullOrEmpty(res))
            {
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(2, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(3, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(4, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(5, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(6, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
            }

        }
        /// <summary>
        /// Seeds a demo simple task starting exactly one day from now, keeping the current time of
        /// day. Its chat then gets example texts 8 to 12 and the shared text 6.
        /// </summary>
        public static async Task CreateTaskExample(IDataService ds)
        {
            TaskObj grLocal = new TaskObj();
            grLocal.Name = GetMessageExample(7, AppResources.CultureTxt);
            grLocal.IdTypeGroup = GroupBaseObj.TYPEGROUP_TASK;
            grLocal.TypeWF = TaskTypeWFEnum.SimpleTask;
            grLocal.PhotoGroup = string.Empty;
            grLocal.AssignedTo = ds.CurrentUser.KeyUser;
            InitTypeTask(grLocal, string.Empty);
            grLocal.WhenStart = DateTime.Now.AddDays(1); ;
            // The state is computed after the start date is set, so GetNextStep sees a task with a
            // date.
            grLocal.StateTaskObj = TaskWF.GetNextStep(ds, grLocal, false, false);
            long idLong = ds.DataServiceSync.GetNextId("Groups", "Groups");
            grLocal.KeyGroup = Group.FormatKey(ds.CurrentUser.CodeInstall, idLong);
            grLocal.KeyMembers = grLocal.KeyGroup;
            GroupMember member = new GroupMember();
            member.IsAdmin = true;
            member.Accepted = true;
            member.StateAccepted = "2";
            member.KeyUserProfile = ds.CurrentUserProfile.Key;
            member.TypeOperation = TypeOperationToSend.OperationInsert;
            member.IsInformed = false;
            member.IsParticipant = true;
            member.SetKey(grLocal.KeyMembers, ds.CurrentUser.KeyUser);
            member.Member = ds.CurrentUserProfile;
            List<GroupMember> newMembers = new List<GroupMember>() { member };

            string res = await GroupNewViewModel.CreateGroup(ds, grLocal, string.Empty, newMembers, true, string.Empty, null, false, string.Empty);
            if (string.IsNullOrEmpty(res))
            {
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(8, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(9, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(10, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(11, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(12, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(6, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
            }
        }

        /// <summary>
        /// Seeds a demo reminder whose start comes from the user's default reminder setting through
        /// InitTypeTask. Its chat then gets example texts 14 to 17 and the shared text 6.
        /// </summary>
        public static async Task CreateReminderExample(IDataService ds)
        {
            TaskObj grLocal = new TaskObj();
            grLocal.Name = GetMessageExample(13, AppResources.CultureTxt);
            grLocal.IdTypeGroup = GroupBaseObj.TYPEGROUP_TASK;
            grLocal.TypeWF = TaskTypeWFEnum.Reminder;
            grLocal.PhotoGroup = string.Empty;
            grLocal.AssignedTo = ds.CurrentUser.KeyUser;
            InitTypeTask(grLocal, ds.Settings.ReminderDateTimeDefaultId);
            grLocal.StateTaskObj = TaskWF.GetNextStep(ds, grLocal, false, false);
            long idLong = ds.DataServiceSync.GetNextId("Groups", "Groups");
            grLocal.KeyGroup = Group.FormatKey(ds.CurrentUser.CodeInstall, idLong);
            grLocal.KeyMembers = grLocal.KeyGroup;
            GroupMember member = new GroupMember();
            member.IsAdmin = true;
            member.Accepted = true;
            member.StateAccepted = "2";
            member.KeyUserProfile = ds.CurrentUser.KeyUser + "_1";
            member.TypeOperation = TypeOperationToSend.OperationInsert;
            member.IsInformed = false;
            member.IsParticipant = true;
            member.SetKey(grLocal.KeyMembers, ds.CurrentUser.KeyUser);
            member.Member = ds.CurrentUserProfile;
            List<GroupMember> newMembers = new List<GroupMember>() { member };

            string res = await GroupNewViewModel.CreateGroup(ds, grLocal, string.Empty, newMembers, true, string.Empty, null, false, string.Empty);
            if (string.IsNullOrEmpty(res))
            {
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(14, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(15, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(16, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(17, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(6, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
            }
        }
        /// <summary>
        /// Returns the demo text for a number in the language given by cultureTxt. Numbers 1 to 6
        /// belong to the appointment demo, 7 to 12 to the task demo and 13 to 17 to the reminder
        /// demo, and 6 is shared by all three. "es" and "fr" have their own texts and any other
        /// culture gets English, so (7, "de") returns the English task title.
        /// </summary>
        public static string GetMessageExample(int num, string cultureTxt)
        {
            switch (num)
            {
                #region ACTIVIDAD 1
                case 1:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Demo: cita con Dr. Pelican";
                        case "fr":
                            return "Démo : Rendez-vous avec le Dr Pélican";
                        default:
                            return "Demo: Appointment with Dr. Pelican";
                    }
                case 2:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Hola, mañana al mediodía tienes cita con el Dr. Pelican.";
                        case "fr":
                            return "Bonjour, vous avez rendez-vous avec le docteur Pélican demain à midi.";
                        default:
                            return "Hello, you have an appointment with Dr. Pelican tomorrow at noon.";
                    }
                case 3:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Este es un ejemplo de una cita o actividad que tienes con alguien, fijando una fecha y lugar.";
                        case "fr":
                            return "Il s'agit d'un exemple de rendez-vous ou d'activité que vous avez avec quelqu'un, en fixant une date et un lieu.";
                        default:
                            return "This is an example of an appointment or activity you have with someone, setting a date and place.";
                    }
                case 4:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Puedes agregar otros participantes simplemente para informarles que estarás en esta cita o para que participen también.";
                        case "fr":
                            return "Vous pouvez ajouter d'autres participants simplement pour les informer que vous serez à ce rendez-vous ou pour qu'ils y participent également.";
                        default:
                            return "You can add other participants simply to inform them that you will be at this appointment or for them to participate as well.";
                    }
                case 5:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "En la primera página encuentras el chat en el cual puedes escribir mensajes relacionados con esta cita, en la segunda la información precisa de la cita, la tercera sus participantes y la cuarta sus carpetas (donde por ejemplo puedes guardar los resultados de exámenes médicos).";
                        case "fr":
                            return "Sur la première page, vous trouverez le chat où vous pouvez écrire des messages relatifs à ce rendez-vous, sur la deuxième page les informations précises du rendez-vous, sur la troisième page vos participants et sur la quatrième page vos dossiers (où vous pouvez par exemple sauvegarder les résultats d'examens médicaux).";
                        default:
                            return "On the first page you find the chat where you can write messages related to this appointment, on the second page the precise information of the appointment, on the third page your participants and on the fourth page your folders (where for example you can save the results of medical examinations).";
                    }
                case 6:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Los '...' que están arriba y a la derecha en la segunda página, son para acceder al menú de diferentes acciones que puedes tomar.";
                        case "fr":
                            return "Le '...' en haut à droite de la deuxième page permet d'accéder au menu des différentes actions possibles.";
                        default:
                            return "The '...' at the top right of the second page is to access the menu of different actions you can take.";
                    }
                #endregion
                #region TAREA 1
                case 7:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Demo: pagar la factura de electricidad";
                        case "fr":
                            return "Démo: payer la facture d'électricité";
                        default:
                            return "Demo: paying the electricity bill";
                    }
                case 8:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Hola, no olvides que mañana vence el pago de la factura de luz.";
                        case "fr":
                            return "Bonjour, n'oubliez pas que la facture d'électricité doit être payée demain.";
                        default:
                            return "Hello, don't forget that the electricity bill is due tomorrow.";
                    }
                case 9:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Este es un ejemplo de una tarea que te puedes crear para ti o para otra persona.";
                        case "fr":
                            return "Voici un exemple de tâche que vous pouvez créer pour vous-même ou pour quelqu'un d'autre.";
                        default:
                            return "This is an example of a task that you can create for yourself or for someone else.";
                    }
                case 10:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Si tu creas la tarea, pero se la mandas a otra persona, luego que está la termina el sistema te avisará para que la controles.";
                        case "fr":
                            return "Si vous créez la tâche, mais que vous l'envoyez à quelqu'un d'autre, le système vous invitera à la vérifier une fois qu'il l'aura terminée.";
                        default:
                            return "If you create the task, but send it to someone else, after they finish it, the system will prompt you to check it.";
                    }
                case 11:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Puedes agregar otros participantes para que trabajen o simplemente estén informados. Pero el responsable de terminar la tarea es solo uno.";
                        case "fr":
                            return "Vous pouvez ajouter d'autres participants pour travailler sur la tâche ou simplement pour les tenir informés. Mais une seule personne est responsable de l'achèvement de la tâche.";
                        default:
                            return "You can add other participants to work on the task or just keep them informed. But only one person is responsible for finishing the task.";
                    }
                case 12:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "En la primera página encuentras el chat en el cual puedes escribir mensajes relacionados con está tarea, en la segunda la información precisa de la tarea, la tercera sus participantes y la cuarta sus carpetas.";
                        case "fr":
                            return "Sur la première page, vous trouverez le chat où vous pouvez écrire des messages relatifs à cette tâche, sur la deuxième page les informations précises de la tâche, sur la troisième page ses participants et sur la quatrième page ses dossiers.";
                        default:
                            return "On the first page you find the chat where you can write messages related to this task, on the second page the precise information of the task, on the third page its participants and on the fourth page its folders.";
                    }
                #endregion
                #region RECORDATORIO 1
                case 13:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Demo: Llamar a Juana";
                        case "fr":
                            return "Démo: Appeler Jeanne";
                        default:
                            return "Demo: Call Jeanne";
                    }
                case 14:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Hola, no olvides llamar mañana a la tía Juana por su cumpleaños.";
                        case "fr":
                            return "Bonjour, n'oublie pas d'appeler tante Jeanne demain pour son anniversaire.";
                        default:
                            return "Hello, don't forget to call Aunt Jeanne tomorrow for her birthday.";
                    }
                case 15:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Este es un ejemplo de un recordatorio que te puedes crear.";
                        case "fr":
                            return "Voici un exemple de rappel que vous pouvez créer pour vous-même.";
                        default:
                            return "This is an example of a reminder you can create for yourself.";
                    }
                case 16:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Puedes crear recordatorios para ti o enviárselo a otras personas.";
                        case "fr":
                            return "Vous pouvez créer des rappels pour vous-même ou les envoyer à d'autres personnes.";
                        default:
                            return "You can create reminders for yourself or send them to other people.";
                    }
                case 17:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "En la primera página encuentras el chat en el cual puedes escribir mensajes relacionados con el recordatorio, en la segunda la información precisa del recordatorio, la tercera sus participantes y la cuarta sus carpetas.";
                        case "fr":
                            return "Sur la première page, vous trouverez le chat où vous pouvez écrire des messages relatifs au rappel, sur la deuxième page les informations précises du rappel, sur la troisième page ses participants et sur la quatrième page ses dossiers.";
                        default:
                            return "On the first page you find the chat where you can write messages related to the reminder, on the second page the precise information of the reminder, on the third page its participants and on the fourth page its folders.";
                    }
                #endregion
            }
            // Numbers outside 1 to 17 give an empty string.
            return string.Empty;
        }
        #endregion
    }
}
