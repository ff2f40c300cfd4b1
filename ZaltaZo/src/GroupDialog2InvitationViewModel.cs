/*
 * Shows a pending invitation to a dialog group and records the current user's answer to it. The
 * constructor loads the group for the shell's current key and fills Params with the admin's
 * profile and a placeholder profile that the user must replace. It then wires the accept and
 * reject commands. Both commands run GroupAcceptance, which checks the input or asks for a
 * rejection message, and updates the member record. It writes the data changes and queued
 * operations in one data-service transaction, navigates back, updates or removes the group in the
 * lists, and then starts a REST sync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class GroupDialog2InvitationViewModel : BaseViewModel
    {
        // Variables ---------------

        public GroupDialog2Params Params { get; set; }

        // Comandos
        protected Command _acceptCommand;
        protected Command _rejectCommand;

        /// <summary>
        /// The page binds accept as NextCommand and reject as BeforeCommand. Both fields are
        /// assigned only near the end of the constructor, so they stay null when no group is found.
        /// </summary>
        public ICommand NextCommand => _acceptCommand;
        public ICommand BeforeCommand => _rejectCommand;

        string _textProfile = string.Empty;
        public string TextProfile
        {
            get => _textProfile;
            set => SetPropertyInterface(ref _textProfile, value);
        }

        public GroupDialog2InvitationViewModel()
        {
            // Guarda datos
            Params = new GroupDialog2Params();

            var (folder, key, parameter) = AppShellViewModel.GetGroup();
            Params.Group = _dataService.DataServiceGroups.GetGroupDialog2(key);
            // With no group for the key the constructor stops here: Title, TextProfile, both
            // commands and the event subscription are all left unset.
            if (Params.Group == null) return;
            Params.Group.SetData(_dataService);
            // Init is given the group's member key, so Group must already be assigned and non-null
            // when it runs.
            Params.Init(_dataService, _dataRest, "5", string.Empty, Params.Group.KeyMembers, ParamsGeneral.OperationType.Invitation);

            Params.Group.TopicPersonalText = TopicsViewModel.GetTexts(Params.Group.TopicPersonalIds);

            // Busco datos relacionados
            Params.UserProfileAssignedSelected.Key = string.Empty;
            // The assigned profile is the group admin's profile, looked up through the group's
            // member key, and is shown with its local photo.
            Params.UserProfileAssignedSelected.CopyData(_dataService.GetAdminUserProfile(Params.Group.KeyMembers));
            Params.UserProfileAssignedSelected.AssignPhotoUserLocal(false);
            Params.UserProfileAssignedSelected.IsSelected = "2";

            Title = AppResources.Invitation;

            // Perfil
            UserProfile u = DataServiceUserProfile.USER_AUTOMATIC;
            // The selected profile starts as a placeholder with the "choose a profile" label and
            // empty nickname and description. GroupAcceptance refuses to accept until the user
            // picks a real profile with a key and a description.
            u.Name = AppResources.ProfileChoose;
            u.Nickname = string.Empty;
            u.Description = string.Empty;
            Params.UserProfileSelected.CopyData(u);
            Params.UserProfileSelected.IsSelected = "2";

            TextProfile = GroupDialog2EditionViewModel.GetTextProfile(Params.UserProfileAssignedSelected.DescriptionText);

            _acceptCommand = new Command(async () => { await AcceptAsync(); });
            _rejectCommand = new Command(async () => { await RejectAsync(); });

            // Suscribe el evento UserSelected pr ser un viewmodel nuevo
            SubcribedEvents();
        }

        // Métodos Sobreescritos ----------------

        public override void SubcribedEvents()
        {
            Params.SubcribedEvents();
        }
        public override void UnsubcribedEvents()
        {
            Params.UnsubcribedEvents();
        }

        // Métodos Comandos ----------------

        private async Task AcceptAsync()
        {
            await GroupAcceptance(true);
        }
        private async Task RejectAsync()
        {
            await GroupAcceptance(false);
        }

        /// <summary>
        /// Handles both answers. accepted true checks the chosen profile and stores its key on the
        /// member. accepted false asks for a rejection message, deletes the group locally and
        /// queues that message. Any exception after the transaction opens rolls it back and shows a
        /// generic error.
        /// </summary>
        public async Task GroupAcceptance(bool accepted)
        {
            // Operaciones para Send
            string keyProfileSelected = string.Empty;

            bool transInit = false;
            OperationToSend messageOperation = null;
            bool ownsBusy = false;

            try
            {
                if (accepted)
                {
                    // The chosen profile must belong to the current user. Otherwise an error
                    // quoting the admin profile's description is shown and nothing is changed.
                    if (Params.UserProfileSelected.KeyUser != this._dataService.CurrentUser.KeyUser)
                    {
                        DialogService.MessageSimple(Title, string.Format(AppResources.ProfileChooseError, Params.UserProfileAssignedSelected.DescriptionText));
                        return;
                    }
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
                    keyProfileSelected = Params.UserProfileSelected.Key;
                }
                
                else
                {
                    keyProfileSelected = this._dataService.CurrentUserProfile.Key;

                    GroupMessagesSend gms = new GroupMessagesSend();
                    // The user is prompted with the rejection-reason text. A negative answer
                    // abandons the rejection before any state changes. Otherwise the returned
                    // operation is queued in the same transaction as the member change.
                    var result = await gms.SendMessagePrompt(_dataService, Params.Group, AppResources.TaskReasonForReject, false);
                    if (!result.answer)
                    {
                        return;
                    }
                    messageOperation = result.op;

                }

                // The busy check comes after validation and the prompt. ownsBusy records that this
                // call raised IsBusy, so the finally block clears only a flag it set itself.
                if (IsBusy) return;
                IsBusy = true;
                ownsBusy = true;
                

                // Accept stores StateAccepted "2", TypeOperation 1 and the chosen profile key.
                // Reject stores "3" and 3 and keeps the member's existing profile key.
                GroupMember groupMember = this._dataService.DataServiceGroups.GetGroupMember(Params.Group.KeyMembers, _dataService.CurrentUser.KeyUser);
                groupMember.Accepted = accepted;
                if (accepted)
                {
                    groupMember.StateAccepted = "2";
                    groupMember.TypeOperation = 1;
                    groupMember.KeyUserProfile = keyProfileSelected;

                }
                else
                {
                    groupMember.StateAccepted = "3";
                    groupMember.TypeOperation = 3;
                }

                List<GroupMember> groupMembers = new List<GroupMember>();
                groupMembers.Add(groupMember);

                // Both answers send the same ACCEPT operation on GroupMembers: a one-element
                // member list serialized to JSON, with Accepted carrying the choice.
                OperationToSend os = new OperationToSend();
                os.JsonOperation = Newtonsoft.Json.JsonConvert.SerializeObject(groupMembers);
                os.ObjectName = "GroupMembers";
                os.TypeOperation = "ACCEPT";
                os.IdTypeGroup = Params.Group.IdTypeGroup;
                os.SetKey(Params.Group.KeyGroup, _dataService);

                // Image paths are gathered before the transaction, so the reject branch can delete
                // the files after the group rows are removed.
                List<(string path, bool local)> listImages = GroupNewViewModel.GetImagesGroup(_dataService, Params.Group, false);

                // Only on rejection with more than one new message are the messages marked read
                // first, through a temporary messages view model. A count of exactly 1 skips this
                // step.
                if (!accepted && Params.Group.CountMessagesNew > 1)
                {
                    GroupMessagesViewModel m = new GroupMessagesViewModel(Params.Group, null);
                    await m.SendMessagesRead();
                }

                // Transactions
                await _dataService.TransactionInit();
                // This flag tells the catch block that a rollback is needed. It is cleared again
                // after the commit.
                transInit = true;

                if (accepted)
                {
                    Params.Group.Accepted = true;
                    // The unread count is recomputed from stored messages and saved together with
                    // the accepted flag.
                    Params.Group.CountMessagesNew = this._dataService.DataServiceMessages.GetCountMessagesNotRead(Params.Group.KeyGroup);
                    _dataService.InsertOrReplace<GroupMember>(groupMember);
                    this._dataService.DataServiceGroups.SetAccepted(Params.Group.KeyGroup, "GroupDialog2s", accepted, Params.Group.CountMessagesNew);
                }
                else
                {
                    _dataService.DataServiceGroups.DeleteIGroup(Params.Group.IdTypeGroup, Params.Group.KeyGroup, Params.Group.KeyMembers);
                }

                // The operations are inserted inside the same transaction as the data changes, so
                // a failure before commit discards both.
                _dataService.Insert<OperationToSend>(os);
                if (messageOperation != null)
                {
                    _dataService.Insert<OperationToSend>(messageOperation);
                }

                _dataService.TransactionCommit();
                transInit = false;

                IsBusy = false;

                // Navigation back happens only after the commit. The list updates and the sync
                // below run after the page has been left.
                await Shell.Current.GoToAsync("..");

                if (accepted)
                {
                    // After acceptance the group's new-message counter is reset to 0 before the
                    // group lists are refreshed.
                    Params.Group.CountMessagesNew = 0;
                    GroupNewViewModel.UpdateGroupCountMessageObj(this, Params.Group.IdTypeGroup, Params.Group.KeyGroup);
                }
                else
                {
                    GroupNewViewModel.DeleteImages(listImages);
                    GroupNewViewModel.DeleteGroupObj(this, Params.Group.IdTypeGroup, Params.Group.KeyGroup);
                }

                // A failure here lands in the catch block after the data is already committed.
                // transInit is then false, so only the error message is shown.
                await _dataRest.SyncAllAsync();

            }
            catch (Exception)
            {
                // Rollback is needed only while the transaction is still open. Failures before
                // TransactionInit or after the commit skip it.
                if (transInit)
                {
                    _dataService.TransactionRollback();
                    transInit = false;
                }
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "89"));
            }

            finally
            {
                // IsBusy is reset only when this call raised it, so an early return or an
                // exception never clears another call's flag.
                if (ownsBusy) IsBusy = false;
            }

        }
    }
}
