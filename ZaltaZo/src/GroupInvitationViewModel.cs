/*
 * Lets the current user answer a pending invitation to a group, or shows a waiting notice when
 * their member state is "4". The constructor reads the target group key from the shell, loads the
 * group and the user's member row, and creates the accept and reject commands only in the
 * invitation case. Both commands run GroupAcceptance. It validates or prompts, updates the member
 * row, and stores the local change together with an outgoing ACCEPT operation in one transaction.
 * It then navigates back, updates the in-memory lists and syncs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class GroupInvitationViewModel:BaseViewModel
    {
        #region protected
        /// <summary>
        /// Created only in the invitation case, so NextCommand and BeforeCommand return null while
        /// the user is waiting.
        /// </summary>
        protected Command _acceptCommand;
        protected Command _rejectCommand;

        #endregion

        #region public
        public GroupParams Params { get; set; }
        public ICommand NextCommand => _acceptCommand;
        public ICommand BeforeCommand => _rejectCommand;
        /// <summary>
        /// Set once by the constructor. As a plain auto-property it raises no change notice.
        /// </summary>
        public bool IsWaiting { get; set; }

        #endregion

        public GroupInvitationViewModel()
        {
            Params = new GroupParams();
            var item = AppShellViewModel.GetGroup();
            Params.Group = _dataService.DataServiceGroups.GetGroup(item.keyGroup);
            // When the group is missing, the constructor stops before Params.Init, and both
            // commands stay null.
            if (Params.Group == null ) { return; }
            Params.Init(_dataService, _dataRest , "1", Params.Group.TypeGroup.ToString(), Params.Group.KeyMembers, ParamsGeneral.OperationType.Invitation);
            Params.Group.TopicPersonalText = TopicsViewModel.GetTexts(Params.Group.TopicPersonalIds);
            Params.Group.SetThemesInterface();
            Params.Group.AssignPhotoGroupLocal(false);
            Params.ImageGroup= Params.Group.PhotoGroupLocal;
            GroupMember gm = _dataService.DataServiceGroups.GetGroupMember(Params.Group.KeyMembers,_dataService.CurrentUser.KeyUser);
            // Member state "4" is the case titled MemberWaiting. It shows the member's stored
            // profile when one exists and creates no commands.
            if (gm!=null && gm.StateAccepted == "4" )
            {
                Title = AppResources.MemberWaiting;
                UserProfile up = _dataService.DataServiceUserProfile.GetUserProfile(gm.KeyUserProfile);
                if (up != null) {
                    Params.UserProfileSelected.CopyData(up);
                    Params.UserProfileSelected.IsSelected = "2";
                }
                IsWaiting = true;
            }
            else
            {
                Title = AppResources.Invitation;
                // Otherwise the default profile chosen for the group's admin profile is
                // preselected and marked with IsSelected "2".
                Params.UserProfileSelected.CopyData(ProfileViewModel.SelectUserProfileDefault(_dataService, Params.ProfileAdmin));
                Params.UserProfileSelected.IsSelected = "2";
                _acceptCommand = new Command(async () =>
                {
                    await AcceptAsync();
                });
                _rejectCommand = new Command(async () =>
                {
                    await RejectAsync();
                });
                IsWaiting = false;
            }
            SubcribedEvents();
        }

        public override void SubcribedEvents()
        {
            Params.SubcribedEvents();
        }
        public override void UnsubcribedEvents()
        {
            Params.UnsubcribedEvents();
        }
        private async Task AcceptAsync()
        {
            await GroupAcceptance(true);
        }
        private async Task RejectAsync()
        {
            await GroupAcceptance(false);
        }
        /// <summary>
        /// Validation and the rejection prompt run before the busy check. ownsBusy lets the finally
        /// block clear IsBusy only when this call set it, so a call that returns early because
        /// another is running leaves that call's flag alone.
        /// </summary>
        public async Task GroupAcceptance(bool accepted)
        {
            string keyProfileSelected = string.Empty;
            bool transInit = false;
            OperationToSend messageOperation = null;
            bool ownsBusy = false;
            try
            {
                if (accepted)
                {
                    // Accepting needs a selected profile with both a key and a description.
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
                    // Rejecting asks for a reason first. If the prompt is not confirmed, nothing
                    // is changed. A confirmed reason yields a message operation that is stored in
                    // the same transaction.
                    keyProfileSelected = _dataService.CurrentUserProfile.Key;
                    GroupMessagesSend gms = new GroupMessagesSend();
                    var resSend = await gms.SendMessagePrompt(_dataService, Params.Group, AppResources.TaskReasonForReject, false);
                    if (!resSend.answer) { return; }
                    messageOperation = resSend.op;
                }
                if (IsBusy) { return; }
                IsBusy = true;
                ownsBusy = true;
                GroupMember gm;
                // Accept sets state "2", operation type 1 and the chosen profile key. Reject sets
                // state "3" and operation type 3.
                gm = _dataService.DataServiceGroups.GetGroupMember(Params.Group.KeyMembers , _dataService.CurrentUser.KeyUser);
                gm.Accepted = accepted;
                if (accepted)
                {
                    gm.StateAccepted = "2";
                    gm.TypeOperation = 1;
                    gm.KeyUserProfile = keyProfileSelected;
                }
                else
                {
                    gm.StateAccepted = "3";
                    gm.TypeOperation = 3;
                }
                List<GroupMember> list = new List<GroupMember>
                {
                    gm
                };
                // The updated member row is serialised as a one-element list into an ACCEPT
                // operation, keyed to the group through SetKey.
                OperationToSend om = new OperationToSend
                {
                    JsonOperation = JsonConvert.SerializeObject(list),
                    ObjectName = "GroupMembers",
                    TypeOperation = "ACCEPT",
                    IdTypeGroup = Params.Group.IdTypeGroup
                };
                om.SetKey(Params.Group.KeyGroup , _dataService);
                // The group's images are listed before a rejection deletes the group, so the files
                // can be removed afterwards.
                var listImages = GroupNewViewModel.GetImagesGroup(_dataService, Params.Group, false);

                // On rejection with more than one new message, the messages are marked read before
                // the local transaction starts.
                if ((!accepted) && (Params.Group.CountMessagesNew > 1))
                {
                    GroupMessagesViewModel gmvm = new GroupMessagesViewModel(Params.Group, null);
                    await gmvm.SendMessagesRead();
                }

                // Accepting marks the group accepted and stores the member row and unread count.
                // Rejecting deletes the group locally. The operation rows go into the same
                // transaction, so all of it is committed or rolled back together.
                await _dataService.TransactionInit();
                transInit = true;
                if (accepted)
                {
                    Params.Group.Accepted = true;
                    Params.Group.CountMessagesNew = _dataService.DataServiceMessages.GetCountMessagesNotRead(Params.Group.KeyGroup);
                    _dataService.InsertOrReplace(gm);
                    _dataService.DataServiceGroups.SetAccepted(Params.Group.KeyGroup, "Groups", accepted, Params.Group.CountMessagesNew);
                }
                else
                {
                    _dataService.DataServiceGroups.DeleteIGroup(Params.Group.IdTypeGroup , Params.Group.KeyGroup , Params.Group.KeyMembers);
                }
                _dataService.Insert(om);
                if (messageOperation != null)
                {
                    _dataService.Insert(messageOperation);
                }
                _dataService.TransactionCommit();
                transInit = false;
                // Busy is cleared before navigating back.
                IsBusy = false;
                await Shell.Current.GoToAsync("..");
                if (accepted)
                {
                    GroupNewViewModel.UpdateGroupCountMessageObj(this, Params.Group.IdTypeGroup ,Params.Group.KeyGroup);
                }
                else
                {
                    GroupNewViewModel.DeleteImages(listImages);
                    GroupNewViewModel.DeleteGroupObj(this, Params.Group.IdTypeGroup, Params.Group.KeyGroup);
                }
                // Accepting refreshes the group's message count in the in-memory lists, while
                // rejecting removes its images and list entry. A full sync follows in both cases.
                await _dataRest.SyncAllAsync();
                return;
            }
            catch (Exception)
            {
                // Rolls back only if the transaction had started, so failures during validation or
                // preparation leave storage untouched.
                if (transInit)
                {
                    _dataService.TransactionRollback();
                    transInit = false;
                }
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "26"));
                return;
            }
            finally
            {
                if (ownsBusy) { IsBusy = false; }
            }
        }


    }
}
