/*
 * Shows the current user's profiles as a checkable list and lets them choose which profile they
 * use in a group taken from AppShellViewModel's parameter object. The constructor builds the
 * commands, reads the group and loads the profiles, pre-checking the one the member already uses,
 * and then subscribes to profile messages so that edits made on the edition page appear in the
 * list. Saving compares the checked profile with the member's stored one, records a CHANGEPROFILE
 * operation inside a local transaction, navigates back, broadcasts the change and syncs.
 * Subclasses can add their own changes, or ask to leave the group, through SaveInfoExtra.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class ProfileChangeViewModel : BaseViewModelList
    {
        /// <summary>
        /// Message key sent with a (string, string, string) tuple. SaveProfileChange fills in the
        /// members key, the user key and the profile key, while ProfileChoose sends only the
        /// profile key and leaves the first two empty.
        /// </summary>
        public const string SEND_ChangeProfile = "SEND_ChangeProfile";

        private readonly Command _newProfileCommand;
        private readonly Command _saveCommand;
        private readonly Command _viewCommand;

        public System.Windows.Input.ICommand NewProfileCommand => _newProfileCommand;
        public System.Windows.Input.ICommand SaveCommand => _saveCommand;

        public bool WithCheck => true;
        /// <summary>
        /// Keeps exactly one profile checked. Tapping an unchecked profile clears every other check
        /// and then checks it. Tapping a profile that is already checked changes nothing, so this
        /// path never brings the list back to having no profile checked.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            UserProfile profile = (UserProfile)_selectedItem;

            if (!profile.IsChecked)
            {
                foreach (UserProfile other in Profiles)
                {
                    other.IsChecked = false;
                }

                profile.IsChecked = true;
            }

            // Nothing asynchronous happens here; awaiting a completed task only satisfies the
            // async override.
            await Task.CompletedTask;
        }

        public string TitleGroup { get; set; }
        public IGroup Group { get; private set; }

        public ProfileChangeViewModel()
        {
            _newProfileCommand = new Command(async () => await NewProfilePage());
            _viewCommand = new Command<UserProfile>(async (UserProfile o) => await ViewUserProfile(o));

            Title = AppResources.TitleProfiles;
            // Group may be null; LoadData then skips pre-checking.
            Group = (IGroup)AppShellViewModel.GetParameterObject();
            TitleGroup = AppResources.ProfileChangePresentation;

            ButtonSaveText = AppResources.ButtonSave;
            _saveCommand = new Command(async () => await SaveProfileChange());

            // Runs synchronously inside the constructor, so the profiles are read before the page
            // shows, although they are added to the collection later on the main thread.
            LoadData();
        }

        public ObservableCollection<UserProfile> Profiles { get; set; } = new ObservableCollection<UserProfile>();

        public string ButtonSaveText { get; set; } = string.Empty;

        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, ProfileTypeOperation)>(this, ProfileEditionViewModel.SEND_OperationProfileObjKey, OperationProfileObj);
        }

        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string, ProfileTypeOperation)>(this, ProfileEditionViewModel.SEND_OperationProfileObjKey);
        }

        private void LoadData()
        {
            List<UserProfile> profiles;

            try
            {
                // While IsRefreshing is true, OperationProfileObj ignores incoming messages.
                IsRefreshing = true;
                profiles = _dataService.DataServiceUserProfile.GetUserProfiles(_dataService.CurrentUser.KeyUser);

                foreach (UserProfile prof in profiles)
                {
                    // Every loaded item gets "1" and the view model's IsSelected is then set to
                    // "2", so items added later through OperationProfileObj alternate between the
                    // two values, starting with "2".
                    SetItemInterface(prof, "1");
                }

                IsSelected = "2";

                // Pre-checks the profile this user already uses in the group. If there is no
                // member record, or it points to a profile that is not in the list, nothing is
                // checked.
                if (Group != null)
                {
                    GroupMember groupMember = _dataService.DataServiceGroups.GetGroupMember(Group.KeyMembers, _dataService.CurrentUser.KeyUser);

                    if (groupMember != null)
                    {
                        UserProfile prof = profiles.Where(p => p.Key == groupMember.KeyUserProfile).FirstOrDefault();

                        if (prof != null)
                        {
                            prof.IsChecked = true;
                        }
                    }
                }

                // Profiles is bound to the UI, so items are added on the main thread. This may run
                // after the finally block has already reset IsRefreshing.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        foreach (UserProfile prof in profiles)
                        {
                            Profiles.Add(prof);
                            ResetColor(Profiles);
                        }
                    }
                    catch (Exception) { }
                });

                // The subscription happens only when loading succeeds. If GetUserProfiles throws,
                // the page never receives profile updates.
                SubcribedEvents();
            }
            catch (Exception)
            {
                IsRefreshing = false;

                _ = DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "84"));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Prepares a profile for display: it sets both selection fields to the given value,
        /// resolves the local photo and attaches the shared view command.
        /// </summary>
        private void SetItemInterface(UserProfile item, string selected)
        {
            item.IsSelected = selected;
            item.IsSelectedItem = selected;
            item.AssignPhotoUserLocal(false);
            item.ViewCommand = _viewCommand;
        }

        public async Task NewProfilePage()
        {
            // An empty key makes ProfileEditionViewModel start a new profile instead of loading
            // one.
            AppShellViewModel.SetKeyObject(string.Empty);

            await Shell.Current.GoToAsync("ProfileEditionPage");
        }

        /// <summary>
        /// Reloads the profile named in the message and ignores it if it is missing, if the list is
        /// loading or busy, or if it belongs to another user. Delete messages fall through without
        /// any effect. For Add or Update, a profile not yet in the list is appended; this is how
        /// newly created profiles arrive, because UpdateProfileObj always sends Update. A profile
        /// already in the list has the fresh data copied into its existing instance.
        /// </summary>
        private void OperationProfileObj(object objDb, (string, ProfileTypeOperation) profileNew)
        {
            UserProfile profileObj = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.Item1);

            if (profileObj != null && Profiles != null && !IsRefreshing && !IsBusy && profileObj.KeyUser == _dataService.CurrentUser.KeyUser)
            {
                if (profileNew.Item2 == ProfileTypeOperation.Add || profileNew.Item2 == ProfileTypeOperation.Update)
                {
                    UserProfile profileTemp = Profiles.Where(x => x.Key == profileObj.Key).FirstOrDefault();

                    if (profileTemp == null)
                    {
                        SetItemInterface(profileObj, IsSelected);

                        if (IsSelected == "1")
                        {
                            IsSelected = "2";
                        }
                        else
                        {
                            IsSelected = "1";
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Profiles.Add(profileObj);
                            }
                            catch (Exception) { }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                profileTemp.CopyData(profileObj);
                            }
                            catch (Exception) { }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Passes the profile key through AppShellViewModel before navigating, so the profile page
        /// can read it. Navigation errors are swallowed.
        /// </summary>
        private async Task ViewUserProfile(UserProfile user)
        {
            try
            {
                AppShellViewModel.SetKeyObject(user.Key);

                await Shell.Current.GoToAsync("ProfilePage");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Static so that other view models can reuse it. The operation serializes groupMemberNew
        /// as it is on entry, which already includes the new KeyUserProfile set by SaveProfile. If
        /// the profile cannot be found, the method returns before any transaction starts and writes
        /// nothing. On failure it rolls back only a transaction that it opened, then rethrows.
        /// </summary>
        public static async Task ChangeProfile(IDataService ds, string idTypeGroup, string keyGroup, GroupMember groupMemberNew)
        {
            bool transInit = false;

            try
            {
                var opertationChangeProfile = new OperationToSend
                {
                    IdTypeGroup = idTypeGroup,
                    JsonOperation = Newtonsoft.Json.JsonConvert.SerializeObject(groupMemberNew),
                    ObjectName = "GroupMembers",
                    TypeOperation = "CHANGEPROFILE"
                };

                opertationChangeProfile.SetKey(keyGroup, ds);

                UserProfile profile = ds.DataServiceUserProfile.GetUserProfile(groupMemberNew.KeyUserProfile);

                if (profile == null)
                {
                    return;
                }

                await ds.TransactionInit();
                transInit = true;

                // The group change and the queued operation are committed together, so the local
                // state and the pending server operation cannot drift apart.
                ds.DataServiceGroups.ChangeProfileGroup(groupMemberNew.KeyMembers, profile, groupMemberNew.StateAccepted);

                ds.Insert(opertationChangeProfile);

                ds.TransactionCommit();
                transInit = false;
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                    transInit = false;
                }

                throw ex;
            }
        }

        /// <summary>
        /// Returns the checked profile key to the previous page without writing anything. The group
        /// and user fields of the message are left empty.
        /// </summary>
        private async Task ProfileChoose()
        {
            try
            {
                UserProfile profileSelected;

                profileSelected = Profiles.Where(p => p.IsChecked).FirstOrDefault();

                if (profileSelected == null)
                {
                    _ = DialogService.MessageSimple(Title, AppResources.ProfileSelectOne);
                    return;
                }

                await Shell.Current.GoToAsync("..");

                MessagingCenter.Send<object, (string, string, string)>(this, SEND_ChangeProfile, (string.Empty, string.Empty, profileSelected.Key));
            }
            catch (Exception)
            {
                IsBusy = false;

                _ = DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "85"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Worked case: the member uses profile A and B is checked. SaveProfile switches the member
        /// to B and returns true, and the base SaveInfoExtra returns (false, "", false).
        /// ChangeProfile then persists the change, the page pops, SEND_ChangeProfile carries
        /// (KeyMembers, KeyUser, B), and a sync runs. If A itself is checked and there are no extra
        /// changes, the page only navigates back.
        /// </summary>
        private async Task SaveProfileChange()
        {
            // Guards against repeated taps while a save is in progress. IsBusy is set only after
            // validation succeeds.
            if (IsBusy) return;

            try
            {
                UserProfile profileSelected;

                profileSelected = Profiles.Where(p => p.IsChecked).FirstOrDefault();

                if (profileSelected == null)
                {
                    _ = DialogService.MessageSimple(Title, AppResources.ProfileSelectOne);
                    return;
                }

                GroupMember groupMember = _dataService.DataServiceGroups.GetGroupMember(Group.KeyMembers, _dataService.CurrentUser.KeyUser);

                if (groupMember == null)
                {
                    return;
                }

                bool save1 = SaveProfile(profileSelected, groupMember);

                (bool, string, bool) save2 = SaveInfoExtra(groupMember);

                // A message from SaveInfoExtra stops the save. The member switch that SaveProfile
                // made exists only in memory and is not persisted.
                if (!string.IsNullOrEmpty(save2.Item2))
                {
                    _ = DialogService.MessageSimple(Title, save2.Item2);
                    return;
                }

                if (!save1 && !save2.Item1)
                {
                    await Shell.Current.GoToAsync("..");
                    return;
                }

                IsBusy = true;

                // Item3 means the member leaves the group. The image list is gathered before
                // QuitGroup so those images can be deleted afterwards. Two back navigations leave
                // both this page and the group page. The sync runs whether or not the quit
                // succeeded.
                if (save2.Item3)
                {
                    var listImage = GroupNewViewModel.GetImagesGroup(_dataService, Group, false);

                    var (saved, _, _) = await GroupMembersViewModel.QuitGroup(_dataRest, _dataService, Group);

                    if (saved)
                    {
                        GroupNewViewModel.DeleteImages(listImage);
                        await Shell.Current.GoToAsync("..");
                        await Shell.Current.GoToAsync("..");

                        GroupNewViewModel.DeleteGroupObj(this, Group.IdTypeGroup, Group.KeyGroup);
                    }

                    await AppShellViewModel.ServicesRESTInstance.SyncAllLocalAsync(false);

                    return;
                }

                await ChangeProfile(_dataService, Group.IdTypeGroup, Group.KeyGroup, groupMember);

                await Shell.Current.GoToAsync("..");

                // The profile-change message also goes out when only extra info changed, but only
                // for meeting groups.
                if (save1 || (save2.Item1 && Group != null && Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING))
                {
                    MessagingCenter.Send<object, (string, string, string)>(this, SEND_ChangeProfile, (Group.KeyMembers, _dataService.CurrentUser.KeyUser, profileSelected.Key));
                }

                if (save2.Item1)
                {
                    MessagingCenter.Send<object, string>(this, "SEND_GroupMemberChangedCount", groupMember.KeyMembers);
                }

                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception)
            {
                IsBusy = false;

                _ = DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "85"));
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Returns whether the member's profile actually changed. It mutates groupMember in place,
        /// and ChangeProfile later serializes that change.
        /// </summary>
        private bool SaveProfile(UserProfile profileSelected, GroupMember groupMember)
        {
            if (groupMember.KeyUserProfile == profileSelected.Key) return false;

            groupMember.KeyUserProfile = profileSelected.Key;

            return true;
        }

        /// <summary>
        /// Base implementation with no extras. Item1 means extra data changed, Item2 is an error
        /// message where empty means none, and Item3 asks to leave the group.
        /// </summary>
        protected virtual (bool, string, bool) SaveInfoExtra(GroupMember groupMember)
        {
            return (false, string.Empty, false);
        }
    }
}
