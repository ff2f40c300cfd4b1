/*
 * Backs a profile screen that shows one user profile, either the current user's own or a
 * contact's, with a details tab and a folders tab. The constructor reads the key, the parameter
 * object and two text parameters that the previous page left in AppShellViewModel, loads the
 * profile, decides the view type, title and edit rights, and then opens tab 0. Commands for
 * editing, the options sheet and contacting are wired to async methods that navigate through Shell
 * routes or delete the profile inside a local transaction. Profile updates arrive through
 * MessagingCenter and are copied into the same _profile instance. The static helpers are also used
 * on their own to move group members to another profile and to pick a default profile for talking
 * to a contact.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class ProfileViewModel : BaseViewModel
    {
        #region Variables
        public bool IsReadOnly { get; set; } = true;

        /// <summary>
        /// Decided once in the constructor: NewContact when the key equals that enum name,
        /// ProfilePublic or Profile for the current user's own profiles, otherwise Contact.
        /// </summary>
        public ProfileTypeView TypeView { get; set; } = ProfileTypeView.Profile;

        private bool _isVisible1 = true;

        private Command _tabSelectedCommand;

        private Command _contactCommand;

        private bool _showContact;

        private bool _canEdit;

        private string _imageProfile = string.Empty;

        private readonly Command _editProfileCommand;

        public UserProfile _profile;

        /// <summary>
        /// Index of the visible tab: 0 is the profile details and 1 is the folders list. It stays
        /// -1 until the constructor calls ChangeView at the end.
        /// </summary>
        public int PositionNow { get; private set; } = -1;

        private Command _opProfileCommand;
        
        #endregion

        #region Private Events
        /// <summary>
        /// Raised by ChangeView with the new tab index boxed as the sender and null event
        /// arguments, so handlers read the tab from the sender.
        /// </summary>
        public event EventHandler TabChangedEvent;
        #endregion

        #region Constructors
        /// <summary>
        /// Optional text read from AppShellViewModel at construction; ContactAsync sends it as the
        /// body of the first private message when it is not empty.
        /// </summary>
        private string _messageToSend = string.Empty;
        public ProfileViewModel()
        {
            _tabSelectedCommand = new Command<string>(
            (string p) =>
            {
                ChangeView(Convert.ToInt16(p));
            });
            _messageToSend = AppShellViewModel.GetParameterTxt();
            UserProfile user;
            string optionsFromAddContact = AppShellViewModel.GetParameterTxt2();
            var key = AppShellViewModel.GetKeyObject();
            // A null or empty key stops construction with a numbered error message, because every
            // later branch depends on it.
            if (string.IsNullOrEmpty(key))
                throw new Exception(string.Format(ZaltaZo.Resx.AppResources.ErrorMessage, "36"));
            if (key == ProfileTypeView.NewContact.ToString())
            {
                // In NewContact mode the profile comes from the parameter object handed over by
                // the previous page, not from the data service.
                user = (UserProfile)AppShellViewModel.GetParameterObject();
                TypeView = ProfileTypeView.NewContact;
            }
            else
            {
                user = _dataService.DataServiceUserProfile.GetUserProfileWithoutCache(key);
                if (user.KeyUser == _dataService.CurrentUser.KeyUser)
                {
                    // A profile id of "1" marks the user's public profile, which changes both the
                    // view type and the title below.
                    if (user.IdProfile == "1")
                        TypeView = ProfileTypeView.ProfilePublic;
                    else
                        TypeView = ProfileTypeView.Profile;
                }
                else
                {
                    TypeView = ProfileTypeView.Contact;
                    // Any option value other than "5" shows the contact button; that option comes
                    // from the second text parameter set by the caller.
                    if (optionsFromAddContact != "5")
                        ShowContact = true;
                }
            }

            if (user != null)
            {
                _profile = user;
                // The local photo path is resolved before it is copied into ImageProfile for
                // binding.
                _profile.AssignPhotoUserLocal(false);
                ImageProfile = user.PhotoUserLocal;
                if (TypeView == ProfileTypeView.Profile || TypeView == ProfileTypeView.ProfilePublic)
                {
                    if (_profile.IdProfile == "1")
                        Title = ZaltaZo.Resx.AppResources.ProfilePublicInformation;
                    else
                        Title = _profile.Name;
                    // Even for Profile or ProfilePublic, editing is allowed only when the profile
                    // belongs to the current user.
                    CanEdit = _profile.KeyUser == _dataService.CurrentUser.KeyUser;
                }
                else
                {
                    CanEdit = false;
                    Title = _profile.DescriptionText;
                }

                _editProfileCommand = new Command(async () =>
                {
                    await EditProfilePage();
                });

                _opProfileCommand = new Command(async () =>
                {
                    await OpProfile();
                });
            }
            else
                throw new Exception(string.Format(ZaltaZo.Resx.AppResources.ErrorMessage, "37"));

            // Folders is built after _profile is set, and ChangeView below depends on it, so this
            // line must stay before the first ChangeView call.
            Folders = new GroupFoldersViewModel(_profile);

            if (ShowContact)
            {
                // The contact command is created only when ShowContact is true; otherwise
                // ContactCommand stays null.
                _contactCommand = new Command(async () =>
                {
                    await ContactAsync();
                });
            }
            PositionNow = 0;
            ChangeView(PositionNow);
        }
        #endregion

        #region Private Properties
        public GroupFoldersViewModel Folders { get; private set; }

        /// <summary>
        /// Empty for a new contact, which matches ChangeView refusing to open the folders tab in
        /// that mode.
        /// </summary>
        public string FolderText { get { if (TypeView == ProfileTypeView.NewContact) return string.Empty; return ZaltaZo.Resx.AppResources.TitleBillboard; } }

        public bool IsVisible1 { get => _isVisible1; set { SetPropertyInterface(ref _isVisible1, value, nameof(IsVisible1)); } }

        public ICommand TabSelectedCommand { get => _tabSelectedCommand; }

        public ICommand ContactCommand { get => _contactCommand; }

        /// <summary>
        /// Null or empty values are stored as an empty string, and other values are trimmed before
        /// the change is raised.
        /// </summary>
        public string ImageProfile { get => _imageProfile; set { SetPropertyInterface(ref _imageProfile, string.IsNullOrEmpty(value) ? string.Empty : value.Trim(), nameof(ImageProfile)); } }

        public bool ShowContact { get => _showContact; set { SetPropertyInterface(ref _showContact, value, nameof(ShowContact)); } }

        public bool CanEdit { get => _canEdit; set { SetPropertyInterface(ref _canEdit, value, nameof(CanEdit)); } }

        public ICommand EditProfileCommand => _editProfileCommand;

        public UserProfile Profile => _profile;

        public ICommand OpProfileCommand => _opProfileCommand;

        #endregion

        #region Public Methods
        /// <summary>
        /// Listens for profile operations broadcast under the same message name that
        /// ProfilesViewModel uses; UpdateProfileObj filters them by key and by operation.
        /// </summary>
        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey", UpdateProfileObj);
        }

        /// <summary>
        /// Also releases the folders view model's subscriptions, since that view model was created
        /// by this one.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey");
            Folders.UnsubcribedEvents();
        }

        /// <summary>
        /// What the edit command does depends on the current tab: on tab 0 it stores the profile
        /// key for the target page and opens the owner's or the contact's edition page. On tab 1
        /// only an editor can add a folder, up to a limit: with 10 existing folders the count check
        /// (more than 9) shows the limit message instead of navigating.
        /// </summary>
        public async System.Threading.Tasks.Task EditProfilePage()
        {
            if (PositionNow == 0)
            {
                AppShellViewModel.SetKeyObject(_profile.Key);
                if (CanEdit)
                {
                    await Shell.Current.GoToAsync("ProfileEditionPage");
                }
                else
                {
                    await Shell.Current.GoToAsync("ProfileEditionContactPage");
                }
            }
            else
            {
                if (PositionNow == 1)
                {
                    if (CanEdit)
                    {
                        if (Folders != null && Folders.Folders != null && Folders.Folders.Count > 9)
                        {
                            DialogService.MessageSimple(Title, ZaltaZo.Resx.AppResources.ProfileCountFolders);
                        }
                        else
                        {
                            // The folder edition page reads the group kind "4" and the profile
                            // from these shared parameters, so both must be set before GoToAsync.
                            AppShellViewModel.SetGroup("4", string.Empty, string.Empty);
                            AppShellViewModel.SetParameterObject(_profile);
                            await Shell.Current.GoToAsync("FolderEditionPubPage");
                        }
                    }
                }
            }

        }
        #endregion

        #region Private Methods        

        #region Events
        /// <summary>
        /// Reacts only to Update operations for this screen's own profile key. The fresh copy is
        /// written into the existing _profile object, so views bound to it keep their reference.
        /// </summary>
        private void UpdateProfileObj(object objDb, (string, ProfileTypeOperation) profileNew)
        {
            if (profileNew.Item2 == ProfileTypeOperation.Update)
            {
                if (profileNew.Item1 == _profile.Key)
                {
                    var profile2 = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.Item1);
                    if (profile2 != null)
                    {
                        _profile.CopyData(profile2);
                        // Passing through a placeholder value makes ImageProfile change twice, so
                        // the final photo path is raised as a change even when it equals the
                        // previous one.
                        ImageProfile = "withoutPhoto.png";
                        ImageProfile = _profile.PhotoUserLocal;
                    }
                }
            }
        }
        #endregion

        #region Change View
        /// <summary>
        /// Switches the visible tab. Tab 1 is ignored for a new contact; positions other than 0 and
        /// 1 only update PositionNow.
        /// </summary>
        private void ChangeView(int position)
        {
            PositionNow = position;
            switch (position)
            {
                case 0:
                    IsVisible1 = true;
                    Folders.IsVisibleViewModel = false;
                    TabChangedEvent?.Invoke(0, null);
                    break;
                case 1:
                    if (TypeView != ProfileTypeView.NewContact)
                    {
                        Folders.IsVisibleViewModel = true;
                        IsVisible1 = false;
                        TabChangedEvent?.Invoke(1, null);
                    }
                    break;
            }
        }
        #endregion

        #region Manage Profiles
        /// <summary>
        /// Moves every group member that uses profile keyUserProfile of keyUser over to the profile
        /// key built as the member's KeyUser plus "_1". When keyUserOnly is given, only groups that
        /// also contain that user are touched. Members already on that key, or whose group cannot
        /// be found, are skipped. The returned list holds only the members that changed, ready for
        /// UpdateInterfaceProfilesChanged.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<GroupMember>> ChangeProfile(IDataService ds, string keyUser, string keyUserProfile, string keyUserOnly)
        {
            List<GroupMember> listResult = new List<GroupMember>();
            var gms = ds.DataServiceGroups.GetGroupMembersFromUserProfie(keyUser, keyUserProfile);
            foreach (var gm in gms)
            {
                var changeThis = true;
                if (!string.IsNullOrEmpty(keyUserOnly))
                    changeThis = ds.DataServiceGroups.GetGroupMember(gm.KeyMembers, keyUserOnly) != null;
                if (changeThis)
                {
                    IGroup group = ds.DataServiceGroups.GetIGroupFromMembers(gm.KeyMembers);
                    if (group != null)
                    {
                        if (gm.KeyUserProfile != gm.KeyUser + "_1")
                        {
                            gm.KeyUserProfile = gm.KeyUser + "_1";
                            
                            await ProfileChangeViewModel.ChangeProfile(ds, group.IdTypeGroup, group.KeyGroup, gm);

                            listResult.Add(gm);
                        }
                    }

                }
            }
            return listResult;
        }

        /// <summary>
        /// Deletes the current profile after the checks below. An own public profile is never
        /// deleted, an own profile needs a yes answer and first moves its group members, and a
        /// contact is blocked when it still has group members or when it is a public profile and
        /// other profiles exist for that user. The local delete and the queued DELETE operation
        /// share one transaction. Any exception rolls back only if the transaction is still open,
        /// then shows error 95.
        /// </summary>
        private async System.Threading.Tasks.Task DeleteProfile()
        {
            bool inTrans = false;
            List<(string, bool)> listImages;
            List<GroupMember> listToChange;
            try
            {
                // Image paths are gathered before the delete, while the profile's folders can
                // still be read from the database.
                listImages = GetImagesProfile(_profile);
                // delete profile
                var opt = new OperationToSend()
                {
                    JsonOperation = Newtonsoft.Json.JsonConvert.SerializeObject(_profile),
                    ObjectName = "UserProfiles",
                    TypeOperation = "DELETE",
                    IdTypeGroup = string.Empty
                };
                // The operation is keyed to the current user's own group before it is stored for
                // sync.
                opt.SetKey(_dataService.GroupMySelf.KeyGroup, _dataService);

                if (_profile.KeyUser == _dataService.CurrentUser.KeyUser)
                {
                    if (_profile.IdProfile == "1")
                    {
                        return;
                    }
                    else
                    {
                        if (!await DialogService.MessageQuestionYesNo(Title, ZaltaZo.Resx.AppResources.ProfileDeleteQuestion))
                            return;

                        // Group members are moved off this profile before it is deleted, so no
                        // group keeps pointing at the removed profile.
                        listToChange = await ChangeProfile(_dataService, _profile.KeyUser, _profile.Key, string.Empty);
                    }
                }
                else
                {
                    //Means it is a contact
                    //have no dependencies
                    if (_dataService.DataServiceGroups.ExistsMembers(_profile.KeyUser, _profile.Key))
                    {
                        DialogService.MessageSimple(Title, ZaltaZo.Resx.AppResources.ProfileCanNotDelete);
                        return;
                    }

                    //if the contact is public check the amount of contacts
                    if (_profile.IdProfile == "1" && _dataService.DataServiceUserProfile.GetAllUserProfile(_profile.KeyUser).Count > 1)
                    {
                        DialogService.MessageSimple(Title, ZaltaZo.Resx.AppResources.ProfileCanNotDelete2);
                        return;
                    }

                    listToChange = new List<GroupMember>();
                }

                await _dataService.TransactionInit();
                inTrans = true;

                // The returned list holds folder keys, which UpdateInterface later uses to
                // broadcast folder deletions.
                var result = _dataService.DataServiceUserProfile.DeleteProfile(_profile.Key);
                
                _dataService.Insert(opt);

                // From here on inTrans is false, so a failure in the interface update or the sync
                // shows the error but does not roll back the committed delete.
                _dataService.TransactionCommit();
                inTrans = false;

                await UpdateInterface(listImages, result, listToChange);

                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception)
            {
                if (inTrans)
                {
                    _dataService.TransactionRollback();
                    inTrans = false;
                }
                DialogService.MessageSimple(Title, string.Format(ZaltaZo.Resx.AppResources.ErrorMessage, "95"));
            }
        }

        /// <summary>
        /// Sends one SEND_ChangeProfile message per changed member with its members key, user key
        /// and new profile key; a null list sends nothing.
        /// </summary>
        public static void UpdateInterfaceProfilesChanged(object send, List<GroupMember> listToChange)
        {
            if (listToChange != null)
            {
                foreach (var c in listToChange)
                {
                    MessagingCenter.Send<object, (string, string, string)>(send, "SEND_ChangeProfile", (c.KeyMembers, c.KeyUser, c.KeyUserProfile));
                }
            }
           
        }

        /// <summary>
        /// Runs after the delete has been committed: removes the image files, leaves the page,
        /// broadcasts the profile deletion and the member profile changes, and then broadcasts a
        /// deletion for each removed folder as group kind "4".
        /// </summary>
        public async System.Threading.Tasks.Task UpdateInterface(List<(string, bool)> listImages, List<string> folders, List<GroupMember> listToChange)
        {
            //delete images
            GroupNewViewModel.DeleteImages(listImages);

            await Shell.Current.GoToAsync("..");

            ProfileEditionViewModel.DeleteProfileObj(this, _profile.Key);
            UpdateInterfaceProfilesChanged(this, listToChange);

            // delete folders
            foreach (var f in folders)
            {
                GroupNewViewModel.DeleteGroupObj(new GroupNewViewModel(), "4", f);
            }  
        }

        #endregion

        /// <summary>
        /// Hands the profile to the groups page through the shared parameter object; a navigation
        /// failure shows error 92.
        /// </summary>
        private async System.Threading.Tasks.Task GroupsProfile()
        {
            try
            {
                AppShellViewModel.SetParameterObject(_profile);
                await Shell.Current.GoToAsync("IGroupsProfilePage");
            }
            catch (Exception)
            {
                DialogService.MessageSimple(Title, string.Format(ZaltaZo.Resx.AppResources.ErrorMessage, "92"));
            }
        }

        /// <summary>
        /// Same handover as GroupsProfile, for the page that lists users of this profile; failures
        /// show error 93.
        /// </summary>
        private async System.Threading.Tasks.Task UsersProfile()
        {
            try
            {
                AppShellViewModel.SetParameterObject(_profile);

                await Shell.Current.GoToAsync("UsersProfilePage");
            }
            catch (Exception)
            {
                DialogService.MessageSimple(Title, string.Format(ZaltaZo.Resx.AppResources.ErrorMessage, "93"));
            }
        }

        /// <summary>
        /// Builds the options sheet from ownership: Persons only for the owner, Groups always, and
        /// Delete for contacts or for the owner's non-public profiles. The chosen text is compared
        /// with the same localized strings, so a cancel or an unmatched answer does nothing.
        /// </summary>
        private async System.Threading.Tasks.Task OpProfile()
        {
            var options = new List<string>();
            if (_profile.KeyUser == _dataService.CurrentUser.KeyUser)
            {
                options.Add(ZaltaZo.Resx.AppResources.Persons);
            }

            options.Add(ZaltaZo.Resx.AppResources.Groups);

            if (_profile.KeyUser == _dataService.CurrentUser.KeyUser)
            {
                if (_profile.IdProfile != "1")
                {
                    options.Add(ZaltaZo.Resx.AppResources.ButtonDelete);
                }
            }
            else
            {
                options.Add(ZaltaZo.Resx.AppResources.ButtonDelete);
            }

            var action = await DialogService.MessageActionSheetAsync(Title, options.ToArray());

            if (action == ZaltaZo.Resx.AppResources.Persons)
            {
                await UsersProfile();
            }
            else if (action == ZaltaZo.Resx.AppResources.Groups)
            {
                await GroupsProfile();
            }
            else if (action == ZaltaZo.Resx.AppResources.ButtonDelete)
            {
                await DeleteProfile();
            }
        }

        /// <summary>
        /// Each entry pairs a path with a flag: false for the profile photo file and true for a
        /// folder's image directory. The folders are read through the static database instance, not
        /// through an injected service.
        /// </summary>
        public static List<(string, bool)> GetImagesProfile(UserProfile profile)
        {
            var listImages = new List<(string, bool)>();
            if (!string.IsNullOrEmpty(profile.PhotoUser))
            {
                listImages.Add((Path.Combine(GroupNewViewModel.DirectoryImages(), profile.PhotoUser), false));
            }

            var folders = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetFolders(profile.Key);
            foreach (var f in folders)
            {
                listImages.Add((GroupNewViewModel.DirectoryImagesFolder(f.KeyGroup), true));
            }
            return listImages;
        }

        /// <summary>
        /// Picks which of the current user's profiles to use with a contact. No matching profile
        /// means the current profile, one match means that profile. With several matches, the
        /// profile used in the two-person dialog group with the contact wins, if it exists.
        /// Otherwise the loop keeps the last non-public profile in list order. A result that does
        /// not belong to the current user falls back to the current profile.
        /// </summary>
        public static UserProfile SelectUserProfileDefault(IDataService ds, UserProfile userProfileContact )
        {
            UserProfile result = null;
            var list = ds.DataServiceUserProfile.GetMyProfilesWhoUse(userProfileContact.KeyUser, ds.CurrentUserProfile.Key);
            if(list == null || list.Count == 0)
            {
                result = ds.CurrentUserProfile;
            }
            else if ( list.Count == 1)
            {
                result = ds.DataServiceUserProfile.GetUserProfile(list[0].KeyUserProfile); 
            }
            else
            {
                var groupContact = ds.DataServiceGroups.GroupDialog2Exists(userProfileContact.KeyUser, ds.CurrentUser.KeyUser);
                if( groupContact != null)
                {
                    GroupMember user = ds.DataServiceGroups.GetGroupMember(groupContact.KeyMembers, ds.CurrentUser.KeyUser);
                    if (user != null)
                    {
                        result = ds.DataServiceUserProfile.GetUserProfile(user.KeyUserProfile); 
                    }
                }

                if (result == null)
                {
                    foreach (var up in list)
                    {
                        if (UserProfile.GetIdProfile(up.KeyUserProfile) != "1")
                        {
                            result = ds.DataServiceUserProfile.GetUserProfile(up.KeyUserProfile);
                        }
                    }
                }
            }

            if(result == null)
            {
                return ds.CurrentUserProfile;
            }
            else
            {
                if (result.KeyUser != ds.CurrentUser.KeyUser)
                {
                    return ds.CurrentUserProfile;
                }
                else
                {
                    return result;
                }
            }
        }

        /// <summary>
        /// Opens a private message to the profile's user, passing the stored text as the first
        /// message when one was given to the page; a missing profile or key does nothing.
        /// </summary>
        private async System.Threading.Tasks.Task ContactAsync()
        {
            if(Profile ==null || string.IsNullOrEmpty(Profile.Key))
            {
                return;
            }
            
            if(string.IsNullOrEmpty( _messageToSend))
            {
                await MessageActionsViewModel.ReplayMessagePrivate(Profile.KeyUser, Profile.Name, Profile.Description, null, false);
            }
            else
            {
                await MessageActionsViewModel.ReplayMessagePrivate(Profile.KeyUser, Profile.Name, Profile.Description, new Message() { Body = _messageToSend }, false);
            }

        }
        #endregion
    }
}
