/*
 * View model for a read-only screen where the current user accepts or rejects an invitation to a
 * task group. The constructor loads the task for the group given by AppShellViewModel.GetGroup,
 * fills its display texts, picks the profiles to show, sets the title and default alarms, and
 * creates the two commands. NextCommand and BeforeCommand both run GroupAcceptance, with true and
 * false. GroupAcceptance checks the input, updates the current user's member record, builds an
 * outgoing operation and writes the local changes in one transaction. It then goes back, updates
 * or removes the group in the list, and syncs. IsBusy stops a second run from overlapping a
 * running one.
 */
#region Using

using ZaltaZo.Resx;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

#endregion

namespace ZaltaZo
{
    public class TaskInvitationViewModel : BaseViewModel
    {
        #region public properties

        /// <summary>
        /// Holds the task, the selected profiles and the display flags that the view binds to.
        /// TaskObj stays null when no task matches the group id.
        /// </summary>
        public TaskParams Params { get; private set; }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Created only at the end of the constructor. If the task is not found they stay null, so
        /// NextCommand and BeforeCommand return null.
        /// </summary>
        protected Command _acceptCommand;
        protected Command _rejectCommand;
        #endregion

        #region Constructors

        public TaskInvitationViewModel()
        {
            Params = new TaskParams();
            // Only the group id from the tuple is used here.
            var (profile, id, key) = AppShellViewModel.GetGroup();
            Params.TaskObj = _dataService.DataServiceGroups.GetTaskObj(id);
            // Returning here skips Init, the title, the commands and the event subscription, so
            // the screen stays mostly empty.
            if (Params.TaskObj is null)
            {
                return;
            }

            Params.Init(_dataService, _dataRest, "3", string.Empty, Params.TaskObj.KeyMembers, ParamsGeneral.OperationType.Invitation);
            Params.IsReadOnly = true;
            Params.TaskObj.StateTaskObjText = StateTaskObjEnum.GetText(Params.TaskObj.StateTaskObj);
            Params.TaskObj.RepeatTypeText = RepetitionViewModel.GetRepetitionText(Params.TaskObj.RepeatType, Params.TaskObj.WhenStart);
            Params.TaskObj.DurationText = DurationEnum.GetText(Params.TaskObj.Duration);
            Params.TaskObj.PriorityText = PriorityEnum.GetText(Params.TaskObj.Priority);
            Params.TaskObj.TopicPersonalText = TopicsViewModel.GetTexts(Params.TaskObj.TopicPersonalIds);
            // GetBodyField returns a place and address pair. The place overwrites the task's own
            // Place, while the address goes only to AddressView.
            var space = LocationPelican.GetBodyField(Params.TaskObj.Place, Params.TaskObj.Address);
            Params.TaskObj.Place = space.place;
            Params.TaskObj.AddressView = space.address;
            Params.TaskObj.AlarmsStartText = AlarmsViewModel.AlarmsText(Params.TaskObj.AlarmsStartIds);
            Params.IsVisibleButtonWF = false;

            // The selected profile is a copy of the default profile chosen for ProfileAdmin.
            // GroupAcceptance validates it when the invitation is accepted.
            Params.UserProfileSelected.CopyData(ProfileViewModel.SelectUserProfileDefault(_dataService, Params.ProfileAdmin));
            Params.UserProfileSelected.IsSelected = "2";
            Params.UserProfileAssignedSelected = _dataService.GetMemberUserProfile(Params.TaskObj.KeyMembers, Params.TaskObj.AssignedTo);
            if (Params.UserProfileAssignedSelected != null)
            {
                // When the assignee is the current user but under another profile, the assignee
                // entry takes the selected profile's data with its Key cleared. Otherwise only its
                // local photo is assigned.
                if (Params.UserProfileAssignedSelected.KeyUser == Params.UserProfileSelected.KeyUser && Params.UserProfileAssignedSelected.IdProfile != Params.UserProfileSelected.IdProfile)
                {
                    Params.UserProfileAssignedSelected.Key = string.Empty;
                    Params.UserProfileAssignedSelected.CopyData(Params.UserProfileSelected);
                }
                else
                    Params.UserProfileAssignedSelected.AssignPhotoUserLocal(false);
                Params.UserProfileAssignedSelected.IsSelected = "2";
            }

            Title = GetTitle(Params.TaskObj, false);
            InitTypeTask(Params.TaskObj);
            _acceptCommand = new Command(async () => { await AcceptAsync(); });
            _rejectCommand = new Command(async () => { await RejectAsync(); });
            SubcribedEvents();
        }

        private static string GetTextTitle(bool shortTitle)
        {
            return shortTitle ? AppResources.InvitationRoleShort : AppResources.InvitationRole;
        }

        /// <summary>
        /// The checks run in a fixed order. If the task is assigned to the current user, the title
        /// is the responsible one. A member who is informed gets the informed title even if also a
        /// participant. A member with neither flag gets an empty string, and a user who is not a
        /// member gets the plain invitation text. It is static and reads the app-wide
        /// DatabaseInstance, so it can be called without a view model.
        /// </summary>
        public static string GetTitle(TaskObj taskObj, bool shortTitle)
        {
            if (taskObj.AssignedTo == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser)
                return string.Format(GetTextTitle(shortTitle), AppResources.TaskResponsible);
            var gm = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetGroupMember(taskObj.KeyMembers, AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser);
            if (gm != null)
            {
                if (gm.IsInformed)
                    return string.Format(GetTextTitle(shortTitle), AppResources.TaskInformed);
                if (gm.IsParticipant)
                    return string.Format(GetTextTitle(shortTitle), AppResources.TaskParticipant);
                return string.Empty;
            }
            return AppResources.Invitation;
        }

        /// <summary>
        /// Sets the workflow type's default start alarms only for a current user who is a
        /// participant member. A user who is not a member gets cleared alarms. A workflow type
        /// outside the three cases keeps whatever alarms it already had.
        /// </summary>
        private void InitTypeTask(TaskObj taskInit)
        {
            var (alarmsTasksDefaultIds, alarmsTasksDetaultText) = AlarmsViewModel.GetAlarmsTasksDefault(taskInit.TypeWF);
            var gm = _dataService.DataServiceGroups.GetGroupMember(taskInit.KeyMembers, _dataService.CurrentUser.KeyUser);
            if (gm == null)
            {
                taskInit.AlarmsStartIds = string.Empty;
                taskInit.AlarmsStartText = string.Empty;
                return;
            }

            switch (taskInit.TypeWF)
            {
                case TaskTypeWFEnum.Appointment:
                    if (gm.IsParticipant)
                    {
                        taskInit.AlarmsStartIds = alarmsTasksDefaultIds;
                        taskInit.AlarmsStartText = alarmsTasksDetaultText;
                    }
                    else
                    {
                        taskInit.AlarmsStartIds = string.Empty;
                        taskInit.AlarmsStartText = string.Empty;
                    }
                    break;
                case TaskTypeWFEnum.SimpleTask:
                    // A simple task with no start time has no moment for an alarm, so its alarms
                    // are cleared even for participants.
                    if (taskInit.WhenStart.HasValue && gm.IsParticipant)
                    {
                        taskInit.AlarmsStartIds = alarmsTasksDefaultIds;
                        taskInit.AlarmsStartText = alarmsTasksDetaultText;
                    }
                    else
                    {
                        taskInit.AlarmsStartIds = string.Empty;
                        taskInit.AlarmsStartText = string.Empty;
                    }
                    break;
                case TaskTypeWFEnum.Reminder:
                    if (gm.IsParticipant)
                    {
                        taskInit.AlarmsStartIds = alarmsTasksDefaultIds;
                        taskInit.AlarmsStartText = alarmsTasksDetaultText;
                    }
                    else
                    {
                        taskInit.AlarmsStartIds = string.Empty;
                        taskInit.AlarmsStartText = string.Empty;
                    }
                    break;
            }
        }

        #endregion

        #region Public Methods

        public override void SubcribedEvents()
        {
            Params.SubcribedEvents();
        }

        public override void UnsubcribedEvents()
        {
            Params.UnsubcribedEvents();
        }

        #endregion

        #region Commands
        /// <summary>
        /// Accept is bound as the next action and reject as the before action.
        /// </summary>
        public System.Windows.Input.ICommand NextCommand => _acceptCommand;

        public System.Windows.Input.ICommand BeforeCommand => _rejectCommand;

        private async Task AcceptAsync()
        {
            await GroupAcceptance(true);
        }
        private async Task RejectAsync()
        {
            await GroupAcceptance(false);
        }

        /// <summary>
        /// The order matters. Input checks and the rejection prompt come first, then the busy
        /// guard, then building the operation, then one local transaction. Navigation, list updates
        /// and the sync run only after the commit.
        /// </summary>
        public async Task GroupAcceptance(bool accepted)
        {
            var keyProfileSelected = string.Empty;
            var transInit = false;
            OperationToSend messageOperation = default;
            var ownsBusy = false;
            try
            {
                // Accepting needs a selected profile with both a key and a description. Either
                // failure shows a message and returns before IsBusy is set.
                if (accepted)
                {
                    if (string.IsNullOrEmpty(Params.UserProfileSelected.Key))
                    {
                        var s1 = string.Format(AppResources.FieldRequired, AppResources.Profile);
                        DialogService.MessageSimple(Title, s1);
                        return;
                    }
                    if (string.IsNullOrEmpty(Params.UserProfileSelected.Description))
                    {
                        var s1 = string.Format(AppResources.FieldRequired, AppResources.Profile + " -> " + AppResources.ProfileText);
                        DialogService.MessageSimple(Title, s1);
                        return;
                    }
                    keyProfileSelected = Params.UserProfileSelected.Key;
                }
                else
                {
                    // Rejecting uses the current user's profile and asks for a reason. If the
                    // prompt returns not ok, nothing is changed.
                    keyProfileSelected = _dataService.CurrentUserProfile.Key;
                    var groupMessagesSend = new GroupMessagesSend();
                    var (ok, messageOperationtmp) = await groupMessagesSend.SendMessagePrompt(_dataService, Params.TaskObj, AppResources.TaskReasonForReject, false);
                    if (!ok)
                        return;
                    messageOperation = messageOperationtmp;
                }

                // The guard comes after the dialogs, so a second call can still show prompts but
                // stops here. ownsBusy makes finally reset IsBusy only when this call set it.
                if (IsBusy)
                    return;
                IsBusy = true;
                ownsBusy = true;

                // The member record is changed in memory. TypeOperation is 1 to accept and 3 to
                // reject, and StateAccepted is "2" or "3", matching the same flag.
                var groupMemberNew = _dataService.DataServiceGroups.GetGroupMember(Params.TaskObj.KeyMembers, _dataService.CurrentUser.KeyUser);
                groupMemberNew.Accepted = accepted; // true -> Aceptar la invitación, false -> Rechazar la invitación
                groupMemberNew.TypeOperation = accepted ? 1 : 3;
                groupMemberNew.KeyUserProfile = keyProfileSelected;
                if (accepted)
                    groupMemberNew.StateAccepted = "2";
                else
                    groupMemberNew.StateAccepted = "3";

                List<(string key, bool isPhoto)> listImages = default;
                OperationToSend operation;
                // An admin who rejects sends a DELETE operation for the whole group. Any other
                // case sends a GroupMembers ACCEPT operation that wraps this one member in a list
                // and is keyed to the group. The group images are collected on every rejection so
                // they can be deleted after navigation.
                if (groupMemberNew.IsAdmin && !accepted)
                {
                    listImages = GroupNewViewModel.GetImagesGroup(_dataService, Params.TaskObj, false);
                    operation = GroupNewViewModel.DeleteGroupOperation(_dataService, Params.TaskObj, "DELETE");
                }
                else
                {
                    List<GroupMember> groupMembers = new List<GroupMember>();
                    groupMembers.Add(groupMemberNew);
                    operation = new OperationToSend
                    {
                        JsonOperation = JsonConvert.SerializeObject(groupMembers),
                        ObjectName = "GroupMembers",
                        TypeOperation = "ACCEPT",
                        IdTypeGroup = Params.TaskObj.IdTypeGroup
                    };
                    operation.SetKey(Params.TaskObj.KeyGroup, _dataService);
                    if (!accepted)
                        listImages = GroupNewViewModel.GetImagesGroup(_dataService, Params.TaskObj, false);
                }

                if (!accepted)
                {
                    // This runs before the transaction opens, so a failure here leaves the
                    // database untouched.
                    if (Params.TaskObj.CountMessagesNew > 1)
                    {
                        var grupoMessagesVm = new GroupMessagesViewModel(Params.TaskObj, default);
                        await grupoMessagesVm.SendMessagesRead();
                    }
                }

                List<int> listToDelete = default;
                // transInit lets the catch roll back only a transaction that was actually opened.
                await _dataService.TransactionInit();
                transInit = true;

                if (accepted)
                {
                    // Marks the task accepted, recounts unread messages, stores the member and
                    // flags the TaskObjs row. Start alarms are scheduled only when alarm ids and a
                    // start time both exist. IsStarting is true only for appointments.
                    Params.TaskObj.Accepted = true;
                    Params.TaskObj.CountMessagesNew = _dataService.DataServiceMessages.GetCountMessagesNotRead(Params.TaskObj.KeyGroup);
                    _dataService.InsertOrReplace(groupMemberNew);
                    _dataService.DataServiceGroups.SetAccepted(Params.TaskObj.KeyGroup, "TaskObjs", accepted, Params.TaskObj.CountMessagesNew);
                    if (string.IsNullOrEmpty(Params.TaskObj.AlarmsStartIds) == false)
                        if (Params.TaskObj.WhenStart.HasValue)
                        {
                            var param = new AlarmParam
                            {
                                DateAlarm = Params.TaskObj.WhenStart.Value,
                                Group = Params.TaskObj,
                                IdAlarms = Params.TaskObj.AlarmsStartIds,
                                IsStarting = Params.TaskObj.TypeWF == TaskTypeWFEnum.Appointment,
                                SaveChanges = true,
                                NameColumnAlarmsId = "AlarmsStartIds"
                            };
                            AlarmsViewModel.UpdateNotifications(_dataService, param);
                        }
                }
                else
                {
                    // Borrar Alarmas
                    listToDelete = AlarmsViewModel.DeleteAlarms(_dataService, Params.TaskObj.KeyGroup);
                    // The alarm ids are collected first because the rows are gone once the group
                    // is deleted.
                    _dataService.DataServiceGroups.DeleteIGroup(Params.TaskObj.IdTypeGroup, Params.TaskObj.KeyGroup, Params.TaskObj.KeyMembers);
                }
                _dataService.Insert(operation);
                // The rejection reason message is queued only when a non-admin rejects.
                if (messageOperation != null && !accepted && !groupMemberNew.IsAdmin)
                    _dataService.Insert(messageOperation);
                _dataService.TransactionCommit();
                transInit = false;
                // IsBusy is cleared right after the commit, before the phone, calendar and
                // navigation steps.
                IsBusy = false;
                // Phone notifications are removed only after the commit succeeds, so a rollback
                // never leaves them deleted.
                if (listToDelete != null && listToDelete.Count > 0)
                    AlarmsViewModel.DeleteAlarmFromPhone(listToDelete.ToArray());

                if (_dataService.Settings.UpdateLocalCalendar && accepted)
                    await CalendarMainService.AddToCalendar(_dataService, Params.TaskObj);

                // Goes back before updating or removing the group in the list, then syncs in the
                // background.
                await Shell.Current.GoToAsync("..");

                if (accepted)
                    GroupNewViewModel.UpdateGroupCountMessageObj(this, Params.TaskObj.IdTypeGroup, Params.TaskObj.KeyGroup);
                else
                {
                    GroupNewViewModel.DeleteImages(listImages);
                    GroupNewViewModel.DeleteGroupObj(this, Params.TaskObj.IdTypeGroup, Params.TaskObj.KeyGroup);
                }
                    
                await _dataRest.SyncAllAsync();
            }
            catch (Exception)
            {
                // A failure after the commit, such as in navigation or sync, still shows the
                // error, but the local changes stay saved. Error code 63 is passed into the
                // message.
                if (transInit)
                {
                    _dataService.TransactionRollback();
                    transInit = false;
                }
                var s1 = string.Format(Resx.AppResources.ErrorMessage, 63);
                DialogService.MessageSimple(Title, s1);
            }
            finally
            {
                if (ownsBusy)
                    IsBusy = false;
            }
        }

        #endregion
    }
}
