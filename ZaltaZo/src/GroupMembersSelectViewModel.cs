/*
 * Lets the current admin hand the admin role to one accepted, non-admin member of a group. The
 * constructor reads the group from the shell and loads the candidates. LoadList prepares each row
 * and fills Members on the main thread. SelectedItemAction keeps at most one member checked.
 * ChangeAdmin applies the change locally in a transaction with a queued CHANGEADMIN operation. It
 * then navigates back, broadcasts the change through MessagingCenter and removes the members
 * returned by the data service from the in-memory lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZaltaZo.Resx;
using Newtonsoft.Json;

namespace ZaltaZo
{
    public class GroupMembersSelectViewModel : BaseViewModelList
    {
        /// <summary>
        /// Message name sent with the tuple of KeyMembers, the new admin's user key and the old
        /// admin's user key.
        /// </summary>
        public const string SEND_ChangeAdmin = "GMChangeAdmin";

        #region protected
        protected Command _changeCommand;

        #endregion

        #region public
        public ICommand ChangeCommand => _changeCommand;
        public IGroup Group { get; private set; }
        public ObservableCollection<GroupMember> Members { get; set; } = new ObservableCollection<GroupMember>();

        #endregion


        public GroupMembersSelectViewModel()
        {
            Title = AppResources.GroupChangeAdmin;
            var item = AppShellViewModel.GetGroup();
            Group = _dataService.DataServiceGroups.GetIGroup(item.idTypeGroup, item.keyGroup);
            // When the group is missing, no command is created and the list stays empty.
            if (Group == null) { return; }
            _changeCommand = new Command(async () =>
            {
                await ChangeAdmin();
            });
            LoadData();
        }

        private void LoadData()
        {
            try
            {
                IsRefreshing = true;
                // Only members that are not admins and have accepted are offered as candidates.
                List<GroupMember> list = _dataService.DataServiceGroups.GetGroupMembers(Group.KeyMembers).Where(m => m.IsAdmin == false && m.Accepted == true).ToList();
                LoadList(list);
                return;
            }
            catch (Exception)
            {
                IsRefreshing = false;
                DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "18")); ;
                return;
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Fills the profile from storage when it is missing, assigns its local photo, and sets the
        /// role text for the group type.
        /// </summary>
        private void SetItemInterface(GroupMember item, string isSelected)
        {
            item.IsSelected = isSelected;
            item.IsSelectedItem = isSelected;
            if (item.Member == null)
            {
                item.Member = _dataService.DataServiceUserProfile.GetUserProfile(item.KeyUserProfile);
                item.Member.AssignPhotoUserLocal(false);
            }
            item.Role = GroupMembersViewModel.GetRolDescription(item, Group.IdTypeGroup);
        }
        private void LoadList(List<GroupMember> members)
        {
            // Rows alternate between "1" and "2". For example, three members get 1, 2, 1, and
            // IsSelected ends as "2", the value a fourth row would get.
            string col = "1";
            foreach (GroupMember m in members)
            {
                SetItemInterface(m, col);
                if (col == "1")
                {
                    col = "2";
                }
                else
                {
                    col = "1";
                }
            }
            IsSelected = col;
            // Members is an ObservableCollection whose change events reach bound views, so the
            // refill runs on the main thread. Exceptions there are swallowed.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Members.Clear();
                    foreach (GroupMember m in members)
                    {
                        Members.Add(m);
                    }
                }
                catch (Exception) { }
            });

        }
        /// <summary>
        /// Toggles the tapped member. Checking one unchecks all others, so at most one is checked,
        /// and unchecking leaves none.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            GroupMember member = (GroupMember)_selectedItem;
            member.Member.IsChecked = !member.Member.IsChecked;
            if (member.Member.IsChecked)
            {
                foreach (var m in Members)
                {
                    if (m.Key != member.Key)
                    {
                        m.Member.IsChecked = false;
                    }
                }
            }
            await Task.CompletedTask;
        }

        private async Task ChangeAdmin()
        {
            bool transInit = false;
            try
            {
                // Takes the checked member, or shows a prompt to pick one when none is checked.
                GroupMember mainAdminNew = Members.Where(m => m.Member.IsChecked).FirstOrDefault();
                if (mainAdminNew == null)
                {
                    DialogService.MessageSimple(Title , AppResources.GroupMemberSelectNewAdmin);
                    return;
                }
                // Old admin key and IsAdmin are set before serialisation, so the queued operation
                // carries the new state.
                mainAdminNew.KeyAdminOld = _dataService.CurrentUser.KeyUser;
                mainAdminNew.IsAdmin = true;
                OperationToSend opertionToSend = new OperationToSend
                {
                    IdTypeGroup = Group.IdTypeGroup,
                    JsonOperation = JsonConvert.SerializeObject(mainAdminNew),
                    ObjectName = "GroupMembers",
                    TypeOperation = "CHANGEADMIN"
                };
                opertionToSend.SetKey(Group.KeyGroup , _dataService);
                await _dataService.TransactionInit();
                transInit = true;
                // Returns pairs that are passed after commit to DeleteGroupMemberObj to update the
                // in-memory lists.
                var listToDelete = _dataService.DataServiceGroups.ChangeAdminGroup(Group.KeyMembers , mainAdminNew.KeyUser, mainAdminNew.KeyAdminOld , _dataService.CurrentUser.KeyUser , Group);
                _dataService.Insert(opertionToSend);
                _dataService.TransactionCommit();
                transInit = false;
                await Shell.Current.GoToAsync("..");
                MessagingCenter.Send<object, (string, string, string)>(this, SEND_ChangeAdmin , (mainAdminNew.KeyMembers, mainAdminNew.KeyUser, mainAdminNew.KeyAdminOld));
                foreach (var d in listToDelete)
                {
                    GroupNewViewModel.DeleteGroupMemberObj(this, d.Item1, d.Item2);
                }
                // Navigation and notifications happen only after commit, and only a local sync
                // follows.
                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception)
            {
                if (transInit)
                {
                    _dataService.TransactionRollback();
                    transInit = false;
                }
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "86"));
                return;
            }
        }

    }
}
