/*
 * Builds the screen model for answering a meeting invitation, then records the answer. The
 * constructor loads the meeting for the current shell group key and fills a MeetingParams with the
 * profile, the parent title and the display texts. It wires three commands that all call
 * GroupAcceptance with different option codes. GroupAcceptance asks the user, validates, and then
 * writes the member update, an outgoing operation and an optional message in one local
 * transaction. After the commit it cancels phone alarms, updates the calendar, navigates back,
 * refreshes or removes the group in other views and starts a sync.
 */
using Newtonsoft.Json;
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class MeetingInvitationViewModel : BaseViewModel
    {

        protected Command _acceptCommand;
        protected Command _rejectCommand;
        protected Command _scheduleCommand;
        public MeetingParams Params { get; set; }

        public System.Windows.Input.ICommand AcceptCommand
        {
            get { return _acceptCommand; }
        }
        public System.Windows.Input.ICommand RejectCommand
        {
            get { return _rejectCommand; }
        }
        public System.Windows.Input.ICommand ScheduleCommand
        {
            get { return _scheduleCommand; }
        }

        public MeetingInvitationViewModel()
        {
            // Params is created before the lookup, so it exists even when the meeting is missing
            // and the constructor returns early.
            Params = new MeetingParams();
            (string idTypeGroup, string keyGroup, string path) = AppShellViewModel.GetGroup();
            Params.Meeting = _dataService.DataServiceGroups.GetMeeting(keyGroup);
            // With no meeting for that key the constructor stops here, so the three commands stay
            // null and no events are subscribed.
            if (Params.Meeting == null) return;


            // Runs Init in Invitation mode, in which MeetingParams passes SaveChanges false to the
            // alarms page; idTypeGroup is fixed at "2" and the subtype is the meeting's TypeGroup
            // as text.
            Params.Init(_dataService, _dataRest, "2", Params.Meeting.TypeGroup.ToString(), Params.Meeting.KeyMembers, ParamsGeneral.OperationType.Invitation);
            Title = AppResources.Invitation;

            // The local photo is resolved first so that its path can be copied into ImageGroup.
            Params.Meeting.AssignPhotoGroupLocal(false);
            Params.ImageGroup = Params.Meeting.PhotoGroupLocal;

            if (Params.Meeting.TypeGroup == 2) //Ususarios privado
            {
                // Obtiene el roll del usuario
                UserProfile profile = _dataService.GetMemberUserProfile(Params.Meeting.KeyMembers, _dataService.CurrentUser.KeyUser);
                // When the current user has no stored profile in this group, the default profile
                // chosen from ProfileAdmin is copied instead.
                if (profile != null)
                {
                    Params.UserProfileSelected.CopyData(profile);
                }
                else
                {
                    Params.UserProfileSelected.CopyData(ProfileViewModel.SelectUserProfileDefault(_dataService, Params.ProfileAdmin));
                }
                //Obtiene el titulo del sub- grupo
                if (!string.IsNullOrEmpty(Params.Meeting.KeyGroupParent))
                {
                    Params.SubscriptionParent = _dataService.DataServiceGroups.GetGroup(Params.Meeting.KeyGroupParent);
                }
                // TitleParent stays empty when there is no parent key or when no parent group is
                // found.
                if (Params.SubscriptionParent != null)
                {
                    Params.TitleParent = Params.SubscriptionParent.Name;
                }
            }
            else
            {
                Params.UserProfileSelected.CopyData(ProfileViewModel.SelectUserProfileDefault(_dataService, Params.ProfileAdmin));
            }
            // Marks the copied profile as selected; the flag is a string code.
            Params.UserProfileSelected.IsSelected = "2";

            // The following lines turn stored codes and ids into display texts, and the alarm ids
            // are replaced by the default set, so the invitation starts from the default alarms
            // whatever the meeting held.
            Params.Meeting.StateMeetingText = StateMeetingEnum.GetText(Params.Meeting.StateMeeting);
            (string ids, string description) = AlarmsViewModel.GetAlarmsMeetingDefault();
            Params.Meeting.AlarmsIds = ids;
            Params.Meeting.AlarmsText = description;
            Params.Meeting.DurationText = DurationEnum.GetText(Params.Meeting.Duration);
            Params.Meeting.TopicPersonalText = TopicsViewModel.GetTexts(Params.Meeting.TopicPersonalIds);
            (string place, string address) = LocationPelican.GetBodyField(Params.Meeting.Place, Params.Meeting.Address);
            Params.Meeting.Place = place;
            Params.Meeting.AddressView = address;

            // Accept is option 1 and shows a choice sheet; reject is option 3 and schedule is
            // option 2, and neither of these shows a sheet.
            _acceptCommand = new Command(async () => await GroupAcceptance(1));
            _rejectCommand = new Command(async () => await GroupAcceptance(3));
            _scheduleCommand = new Command(async () => await GroupAcceptance(2));
            // Subscribes through Params; UnsubcribedEvents undoes this.
            SubcribedEvents();
        }

        //Eventos suscritos para el ciclo de vida de la pagina
        public override void SubcribedEvents()
        {
            Params.SubcribedEvents();
        }
        //Eventos suscritos para el ciclo de vida de la pagina
        public override void UnsubcribedEvents()
        {
            Params.UnsubcribedEvents();
        }

        /// <summary>
        /// Responde a la invitación: acepta, rechaza o especifica horario
        /// </summary>
        /// <returns></returns>
        public async Task GroupAcceptance(int option)
        {
            bool transInit = false;
            bool accepted = false;
            OperationToSend messageOperation = null;
            // Defaults to "3", which is also the value kept for any answer other than the yes and
            // don't-know texts.
            string stateAccept = "3";
            // Records whether this call raised IsBusy, so finally clears the flag only when this
            // call set it, and not after the busy-guard return.
            bool ownsBusy = false;
            try
            {
                if (option == 1) //Acepta
                {
                    string result = string.Empty;
                    // Future meetings get four answers under the reply title; past ones get two
                    // under the meeting name. An empty result from a dismissed sheet cancels
                    // without any change.
                    if (Params.Meeting.WhenDateTime > DateTime.Now)
                    {
                        result = await DialogService.MessageActionSheetAsync(AppResources.MeetingReplyTitle, new string[] { AppResources.MeetingYes, AppResources.MeetingIdontknow, AppResources.MeetingNo1, AppResources.MeetingNo2 });
                        if (string.IsNullOrEmpty(result)) return;
                    }
                    else
                    {
                        result = await DialogService.MessageActionSheetAsync(Params.Meeting.Name, new string[] { AppResources.MeetingYes2, AppResources.MeetingNo3 });
                        if (string.IsNullOrEmpty(result)) return;
                    }
                    accepted = (result != AppResources.MeetingNo2 && result != AppResources.MeetingNo3);
                    if (result == AppResources.MeetingYes || result == AppResources.MeetingYes2) 
                    { 
                        stateAccept = "2"; 
                    }
                    else 
                        if (result == AppResources.MeetingIdontknow) 
                    { 
                        stateAccept = "1"; 
                    }
                    else { stateAccept = "3"; }
                }
                else
                    if (option == 2) //Especificar horario
                {
                    stateAccept = "2";
                    accepted = true;
                }
                else if (option == 3) //Rechaza
                {
                    stateAccept = "3";
                    accepted = false;
                }
                else
                {
                    return;
                }

                string keyProfileSelected = Params.UserProfileSelected.Key;
                // Valida los datos requeridos
                if (accepted)
                {
                    // Acceptance needs a profile with both a key and a description; if either is
                    // missing, a required-field message is shown and nothing is saved.
                    if (string.IsNullOrEmpty(Params.UserProfileSelected.Key))
                    {
                        DialogService.MessageSimple(Title, string.Format(AppResources.FieldRequired, AppResources.Profile));
                        return;
                    }
                    if (string.IsNullOrEmpty(Params.UserProfileSelected.Description))
                    {
                        DialogService.MessageSimple(Title, string.Format(AppResources.FieldRequired, AppResources.Profile + " -> " + AppResources.ProfileText));
                        return;
                    }
                }
                else
                {
                    // On refusal only TypeGroup 1 asks for an optional reason message. Dismissing
                    // that prompt (sending false) cancels the whole answer, while a sent message
                    // is queued with the operation.
                    if (Params.Meeting.TypeGroup == 1) //Normal
                    {
                        // Mensaje adicional opcional
                        GroupMessagesSend send = new GroupMessagesSend();
                        (bool sending, OperationToSend messageSend) = await send.SendMessagePrompt(_dataService, Params.Meeting, AppResources.TaskReasonForReject, false);
                        if (!sending) { return; }
                        messageOperation = messageSend;
                    }
                    else
                    {
                        messageOperation = null;
                    }
                }

                // The busy guard comes after all dialogs, so a second tap can still open the
                // prompts but stops here while another answer is being saved.
                if (IsBusy) return;
                IsBusy = true;
                ownsBusy = true;

                //Actualiza el estado de la invitación
                GroupMember groupMemberNew = _dataService.DataServiceGroups.GetGroupMember(Params.Meeting.KeyMembers, _dataService.CurrentUser.KeyUser);
                groupMemberNew.Accepted = accepted;
                groupMemberNew.StateAccepted = stateAccept;
                groupMemberNew.TypeOperation = accepted ? 1 : 3; /* Modificar : Eliminar */
                groupMemberNew.KeyUserProfile = keyProfileSelected;

                // Prepara el registro de operación
                List<GroupMember> groupMembers = new List<GroupMember>();
                groupMembers.Add(groupMemberNew);
                OperationToSend operationToSend = new OperationToSend
                {
                    JsonOperation = JsonConvert.SerializeObject(groupMembers),
                    ObjectName = "GroupMembers",
                    TypeOperation = "ACCEPT",
                    IdTypeGroup = Params.Meeting.IdTypeGroup
                };
                operationToSend.SetKey(Params.Meeting.KeyGroup, _dataService);

                // Image paths are gathered before the group rows are deleted inside the
                // transaction; on refusal they are deleted only after navigation.
                List<(string path, bool isMain)> listImages = GroupNewViewModel.GetImagesGroup(_dataService, Params.Meeting, false);
                // On refusal with more than one new message, the messages are marked read before
                // the transaction starts.
                if (!accepted && Params.Meeting.CountMessagesNew > 1)
                {
                    GroupMessagesViewModel ge = new GroupMessagesViewModel(Params.Meeting);
                    await ge.SendMessagesRead();
                }

                // Filled only on refusal, with the ids of deleted alarms, so they can be removed
                // from the phone after the commit.
                List<int> listIds = null;

                // Every local write from here to the commit is in one transaction; transInit tells
                // the catch block whether a rollback is needed.
                await _dataService.TransactionInit(); /* Inicia la transacción */
                transInit = true;

                if (accepted)
                {
                    Params.Meeting.Accepted = true;
                    // The unread count is recomputed from stored messages and saved together with
                    // the accepted flag for the "Meetings" entry.
                    Params.Meeting.CountMessagesNew = _dataService.DataServiceMessages.GetCountMessagesNotRead(Params.Meeting.KeyGroup);
                    _dataService.InsertOrReplace(groupMemberNew);
                    _dataService.DataServiceGroups.SetAccepted(Params.Meeting.KeyGroup, "Meetings", accepted, Params.Meeting.CountMessagesNew);
                    // Programa alarmas notificación de evento
                    if (!string.IsNullOrEmpty(Params.Meeting.AlarmsIds))
                    {
                        // Alarms are scheduled from the meeting time using the ids set in the
                        // constructor; SaveChanges is true here, unlike on the invitation-mode
                        // alarms page.
                        AlarmParam param = new AlarmParam
                        {
                            DateAlarm = Params.Meeting.WhenDateTime,
                            Group = Params.Meeting,
                            IdAlarms = Params.Meeting.AlarmsIds,
                            IsStarting = true,
                            SaveChanges = true,
                            NameColumnAlarmsId = nameof(Params.Meeting.AlarmsIds),
                        };
                        AlarmsViewModel.UpdateNotifications(_dataService, param);
                    }
                }
                else
                {
                    // The stored alarms and the group's local rows are deleted; the returned alarm
                    // ids are used after the commit.
                    listIds = AlarmsViewModel.DeleteAlarms(_dataService, Params.Meeting.KeyGroup);
                    _dataService.DataServiceGroups.DeleteIGroup(Params.Meeting.IdTypeGroup, Params.Meeting.KeyGroup, Params.Meeting.KeyMembers);
                }
                // The operation and the optional reason message are queued in the same transaction
                // as the local changes.
                _dataService.Insert(operationToSend);
                if (messageOperation != null) _dataService.Insert(messageOperation);
                _dataService.TransactionCommit();
                transInit = false;
                // IsBusy is cleared right after the commit, so the calendar, navigation and sync
                // steps below run while not busy.
                IsBusy = false;
                // Phone alarms are cancelled only after the commit has succeeded.
                if (listIds != null && listIds.Count > 0)
                {
                    AlarmsViewModel.DeleteAlarmFromPhone(listIds.ToArray());
                }
                // A calendar entry is added only when the setting is on and the invitation was
                // accepted.
                if (_dataService.Settings.UpdateLocalCalendar & accepted)
                {
                    await CalendarMainService.AddToCalendar(_dataService, Params.Meeting);
                }

                // Navigates back before other views are told to refresh or remove the group.
                await Shell.Current.GoToAsync("..");

                if (accepted)
                {
                    GroupNewViewModel.UpdateGroupCountMessageObj(this, Params.Meeting.IdTypeGroup, Params.Meeting.KeyGroup);
                    GroupNewViewModel.UpdateGroupObj(this, Params.Meeting.IdTypeGroup, Params.Meeting.KeyGroup);
                }
                else
                {
                    GroupNewViewModel.DeleteImages(listImages);
                    GroupNewViewModel.DeleteGroupObj(this, Params.Meeting.IdTypeGroup, Params.Meeting.KeyGroup);
                }

                // Sync runs last. An exception from it reaches the catch with transInit already
                // false, so only the error message is shown.
                await _dataRest.SyncAllAsync();
            }
            catch (Exception)
            {
                if (transInit)
                {
                    _dataService.TransactionRollback(); /* Deshacer transacción */
                    transInit = false;
                }
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "44"));
            }
            finally
            {
                if (ownsBusy) IsBusy = false;
            }
        }

    }
}
