/*
 * Backs a page that creates a new two-member contact group, edits an existing group, or shows one
 * read-only. The constructors hand off to Init, which builds a fresh GroupDialog2Params. For an
 * existing group, Init keeps a copy of the loaded group in _groupInit. For a new group, it
 * assembles the group with the selected profile as administrator plus a second assigned profile.
 * The key-based constructor calls Init only when the lookup finds a group. Load then fills title,
 * image and members once, and SaveGroup validates with IsValid before calling
 * GroupNewViewModel.UpdateGroup or CreateGroup. SetExit clears the change flags that CanExit
 * reads, so leaving after a save or a confirmed discard needs no prompt.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class GroupDialog2EditionViewModel : BaseViewModel
    {
        private bool _isVisibleViewModel;
        public bool IsVisibleViewModel
        {
            get { return _isVisibleViewModel; }
            set { SetPropertyInterface(ref _isVisibleViewModel, value); }
        }

        /// <summary>
        /// Created in Init only when Params.IsReadOnly is false; otherwise SaveCommand returns
        /// null.
        /// </summary>
        protected Command _saveCommand;
        /// <summary>
        /// Caption of the action button: the create text set by Init for a new group, or the save
        /// text set by Load for an existing one.
        /// </summary>
        public string ButtonAction { get; set; } = string.Empty;
        public ICommand SaveCommand { get { return _saveCommand; } }

        /// <summary>
        /// Holds the key and data of the group as loaded, for GroupNewViewModel.UpdateGroup; stays
        /// null for a new group.
        /// </summary>
        private GroupDialog2 _groupInit;

        /// <summary>
        /// Taken from AppShellViewModel.GetCountClose() when the view model is built; CloseGroup
        /// navigates back a second time when it is greater than 1.
        /// </summary>
        private int _countClosePages = AppShellViewModel.GetCountClose();
        public GroupDialog2Params Params { get; set; }

        private string _textProfile = string.Empty;
        public string TextProfile
        {
            get { return _textProfile; }
            set { SetPropertyInterface(ref _textProfile, value); }
        }

        /// <summary>
        /// Pops one page with Shell's ".." route and a second one when _countClosePages is above 1,
        /// so at most two pages are popped; for example, a value of 3 still pops only two.
        /// </summary>
        private async Task CloseGroup()
        {
            await Shell.Current.GoToAsync("..");
            if (_countClosePages > 1)
            {
                await Shell.Current.GoToAsync("..");
            }
        }

        /// <summary>
        /// Creation path. IsFirstTime is set to false after Init, so Load returns at once and does
        /// not replace the title and button caption that Init set for a new group.
        /// </summary>
        public GroupDialog2EditionViewModel()
        {
            Init(null, ParamsGeneral.OperationType.Creation);
            Params.IsFirstTime = false;
        }
        /// <summary>
        /// Opens the group found by key in Visual mode when isReadOnly is true, otherwise in
        /// Edition mode, then runs Load. When no group matches the key, no initialisation or
        /// loading happens.
        /// </summary>
        public GroupDialog2EditionViewModel(string keyGroup, bool isReadOnly)
        {
            var dialog = _dataService.DataServiceGroups.GetGroupDialog2(keyGroup);
            if (dialog != null)
            {
                if (isReadOnly)
                {
                    Init(dialog, ParamsGeneral.OperationType.Visual);
                }
                else
                {
                    Init(dialog, ParamsGeneral.OperationType.Edition);
                }
                Load();
            }
        }
        /// <summary>
        /// Opens the given group in Visual mode; Load is not called here.
        /// </summary>
        public GroupDialog2EditionViewModel(GroupDialog2 group, bool isReadOnly)
        {
            Init(group, ParamsGeneral.OperationType.Visual);
        }

        /// <summary>
        /// Shared set-up: builds Params and then either adopts an existing group or assembles a new
        /// one. The save command and event subscriptions come last because they read
        /// Params.IsReadOnly and need Params to exist.
        /// </summary>
        private void Init(GroupDialog2 group, ParamsGeneral.OperationType typeOp)
        {
            Params = new GroupDialog2Params();
            // Key members come from the group when one is given, and are empty for a new group.
            Params.Init(_dataService, _dataRest, "5", string.Empty, group == null ? string.Empty : group.KeyMembers, typeOp);

            if (group != null)
            {
                Params.Group = group;
                // A separate GroupDialog2 is filled by CopyDataKey and CopyData, so the values as
                // loaded stay available while Params.Group is edited.
                _groupInit = new GroupDialog2();
                _groupInit.CopyDataKey(group);
                _groupInit.CopyData(group);
                // Turns the stored personal topic ids into display text.
                Params.Group.TopicPersonalText = TopicsViewModel.GetTexts(Params.Group.TopicPersonalIds);
                // Existing group: the profile chooser is hidden, which also skips the profile
                // checks in IsValid.
                Params.IsProfileVisible = false;

                // The members list is shown only in read-only mode, and Load fetches members only
                // when this flag is true.
                Params.IsMembersVisible = Params.IsReadOnly;
            }
            else
            {
                // New group of contact type. The assigned profile starts from the profile stored
                // for AppShellViewModel.GetKeyObject(), with Key cleared before that data is
                // copied in.
                Params.Group = new GroupDialog2();
                Params.Group.IdTypeGroup = GroupBaseObj.TYPEGROUP_CONTACT;

                Params.UserProfileAssignedSelected.Key = string.Empty;
                Params.UserProfileAssignedSelected.CopyData(_dataService.DataServiceUserProfile.GetUserProfile(AppShellViewModel.GetKeyObject()));
                Params.UserProfileAssignedSelected.IsSelected = "2";

                Title = AppResources.ButtonNew + " " + AppResources.Contact;
                ButtonAction = AppResources.GroupDialog2ButtonCreate;

                // Placeholder profile whose name asks the user to choose a profile and whose
                // description is empty. Because that empty description is copied into
                // UserProfileSelected, IsValid refuses to save until a real profile is picked.
                var user = DataServiceUserProfile.USER_AUTOMATIC;
                user.Name = AppResources.ProfileChoose;
                user.Nickname = string.Empty;
                user.Description = string.Empty;

                Params.UserProfileSelected.CopyData(user);
                Params.UserProfileSelected.IsSelected = "2";

                // Order matters: SaveGroup reads Members[0] as the administrator (the selected
                // profile) and Members[1] as the assigned profile when it calls SetKeyUsers.
                Params.Members = new List<GroupMember>();

                var member = new GroupMember()
                {
                    Accepted = true,
                    Member = Params.UserProfileSelected,
                    IsAdmin = true,
                    StateAccepted = "2",
                    Role = AppResources.Administrator,
                    IsParticipant = true,
                    IsInformed = false
                };
                Params.Members.Add(member);

                member = new GroupMember()
                {
                    Accepted = false,
                    Member = Params.UserProfileAssignedSelected,
                    IsAdmin = false,
                    StateAccepted = "1",
                    Role = string.Empty,
                    IsParticipant = true,
                    IsInformed = false
                };
                Params.Members.Add(member);

                // Kept in step with the two members added above.
                Params.CountMembers = 2;

                Params.IsProfileVisible = true;

                Params.IsMembersVisible = false;

                // Explanatory text that quotes the assigned profile's description, produced by
                // GetTextProfile.
                TextProfile = GetTextProfile(Params.UserProfileAssignedSelected.DescriptionText);
                // Clears the change flags so that a freshly built group counts as unchanged in
                // CanExit.
                SetExit();
            }

            if (!Params.IsReadOnly)
            {
                _saveCommand = new Command(async () => await SaveGroup());
            }

            // Subscribes Params to its events; UnsubcribedEvents undoes this.
            this.SubcribedEvents();
        }
        /// <summary>
        /// Runs only while Params.IsFirstTime is true. The flag is cleared at the end of a
        /// successful run, so later calls do nothing, while a failed run leaves it true and the
        /// next call tries again.
        /// </summary>
        public void Load()
        {
            if (Params.IsFirstTime == false)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // Makes sure a local photo path exists before it is copied to ImageGroup; CanExit
                // and SaveGroup compare these two values to detect a photo change.
                if (string.IsNullOrEmpty(Params.Group.PhotoGroupLocal))
                {
                    Params.Group.AssignPhotoGroupLocal(false);
                }

                Params.ImageGroup = Params.Group.PhotoGroupLocal;
                Title = Params.Group.Name;
                ButtonAction = AppResources.ButtonSave;

                // Resets the change flags after the page is filled, so the loaded state becomes
                // the baseline for CanExit.
                SetExit();

                // Members are read only for read-only views (see Init), and the first member's
                // profile becomes UserProfileSelected.
                if (Params.IsMembersVisible)
                {
                    Params.Members = _dataService.DataServiceGroups.GetGroupMembers(Params.Group.KeyMembers);
                    Params.UserProfileSelected.CopyData(_dataService.DataServiceUserProfile.GetUserProfile(Params.Members[0].KeyUserProfile));
                    Params.SetMembers();
                }

                Params.IsFirstTime = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                // Shows the generic error text with code "24".
                DialogService.MessageSimple(Params.Group.Name, string.Format(AppResources.ErrorMessage, "24"));
            }
            finally
            {
                IsBusy = false;
            }
        }
        public override void SubcribedEvents()
        {
            Params.SubcribedEvents();
        }
        public override void UnsubcribedEvents()
        {
            Params.UnsubcribedEvents();
        }
        /// <summary>
        /// Returns the first validation message, or an empty string when saving may proceed. The
        /// profile checks run only when the chooser is visible, that is, for a new group: the
        /// selected profile must belong to the current user and must have a description. The
        /// blocked-member check runs only while KeyGroup is empty, that is, before the group
        /// exists.
        /// </summary>
        private string IsValid()
        {
            if (Params.IsProfileVisible)
            {
                if (Params.UserProfileSelected.KeyUser != _dataService.CurrentUser.KeyUser)
                {
                    return string.Format(AppResources.ProfileChooseError, Params.UserProfileAssignedSelected.DescriptionText);
                }

                if (string.IsNullOrEmpty(Params.UserProfileSelected.Description))
                {
                    return string.Format(AppResources.FieldRequired, AppResources.Profile + " -> " + AppResources.ProfileText);
                }
            }

            if (string.IsNullOrEmpty(Params.Group.KeyGroup))
            {
                if (_dataService.DataServiceUserProfile.IsAnyMemberBlocked(_dataService.CurrentUser.KeyUser, Params.Members))
                {
                    return AppResources.GroupMemberBlockedList;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Ignored while busy, so a double tap does not save twice. An existing group (non-empty
        /// KeyGroup) is sent to UpdateGroup only when a change flag is set or the photo differs;
        /// otherwise the page just closes. A new group is created from Members.
        /// </summary>
        private async Task SaveGroup()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                var result = this.IsValid();
                if (result != string.Empty)
                {
                    DialogService.MessageSimple(Title, result);
                    return;
                }

                IsBusy = true;

                if (!string.IsNullOrEmpty(Params.Group.KeyGroup))
                {
                    if (Params.Group.ThereWereChanges || Params.Group.PhotoGroupLocal != Params.ImageGroup || Params.Group.ThereWereChangesLocal)
                    {
                        // On an empty message, the flags are reset before closing so nothing
                        // counts as pending. After navigation, GroupNewViewModel.UpdateGroupObj is
                        // called and local data is synced.
                        var message = await GroupNewViewModel.UpdateGroup(_dataService, Params.Group, Params.ImageGroup, false, string.Empty, default, string.Empty, false, _groupInit, false, false);
                        if (string.IsNullOrEmpty(message) == false)
                        {
                            IsBusy = false;
                            DialogService.MessageSimple(Title, message);
                            return;
                        }
                        else
                        {
                            SetExit();
                            await CloseGroup();
                            GroupNewViewModel.UpdateGroupObj(this, Params.Group.IdTypeGroup, Params.Group.KeyGroup);
                            await _dataRest.SyncAllLocalAsync(false);
                        }
                    }
                    else
                    {
                        SetExit();
                        await CloseGroup();
                    }
                }
                else
                {
                    // Uses the member order fixed in Init: administrator first, assigned profile
                    // second.
                    Params.Group.SetKeyUsers(Params.Members[0].Member.KeyUser, Params.Members[1].Member.KeyUser);
                    var message = await GroupNewViewModel.CreateGroup(_dataService, Params.Group, Params.ImageGroup, Params.Members, true, string.Empty, default, false, string.Empty);

                    if (string.IsNullOrEmpty(message))
                    {
                        SetExit();
                        await CloseGroup();
                        GroupNewViewModel.AddGroupObj(this, Params.Group.IdTypeGroup, Params.Group.KeyGroup);
                        await _dataRest.SyncAllLocalAsync(false);
                    }
                    else
                    {
                        DialogService.MessageSimple(Title, message);
                        // Clearing the key keeps the next save on the creation branch, with
                        // IsValid's blocked-member check still active.
                        Params.Group.KeyGroup = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "88"));
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Marks the current state as saved: copies ImageGroup into PhotoGroupLocal and clears the
        /// three change flags, which makes CanExit return true.
        /// </summary>
        private void SetExit()
        {
            Params.Group.PhotoGroupLocal = Params.ImageGroup;
            Params.HasChangesMembers = false;
            Params.Group.ThereWereChanges = false;
            Params.Group.ThereWereChangesLocal = false;
        }
        /// <summary>
        /// Returns true when there is no group, or when the data, local and member change flags are
        /// all clear and the photo is unchanged. For example, picking a new image makes ImageGroup
        /// differ from PhotoGroupLocal, so the result is false until SetExit runs.
        /// </summary>
        public bool CanExit()
        {
            if (Params.Group != null)
            {
                if (!Params.Group.ThereWereChanges && Params.Group.PhotoGroupLocal == Params.ImageGroup && !Params.HasChangesMembers && !Params.Group.ThereWereChangesLocal)
                {
                    return true;
                }

                return false;
            }

            return true;
        }
        /// <summary>
        /// Asks whether to leave without saving. On confirmation it resets the flags and closes;
        /// otherwise the page stays open with its edits.
        /// </summary>
        public async Task CanExitQuestion()
        {
            if (await DialogService.MessageDontSaveCancel(Title, AppResources.ExitForm))
            {
                SetExit();
                await CloseGroup();
            }
        }
        /// <summary>
        /// Returns the profile-choice explanation in Spanish when CultureTxt is "es", in French
        /// when it is "fr", and in English for any other value, with name quoted at the end.
        /// </summary>
        public static string GetTextProfile(string name)
        {
            if (AppResources.CultureTxt == "es")
            {
                return $"Usted puede tener varios perfiles, cada uno adaptado al contexto y a la persona con la que se relaciona, incluyendo foto de perfil y carpetas exclusivamente para cada perfil. Por lo tanto es importante que usted elija ahora cuál es el perfil más adecuado para relacionarse con '{name}'.";
            }
            else if (AppResources.CultureTxt == "fr")
            {
                return $"Vous pouvez avoir plusieurs profils, chacun adapté au contexte et à la personne avec laquelle vous interagissez, y compris une photo de profil et des dossiers réservés à chaque profil. Il est donc important que vous choisissiez dès maintenant le profil qui vous convient le mieux pour entrer en relation avec '{name}'.";
            }
            else
            {
                return $"You can have several profiles, each adapted to the context and the person you are interacting with, including profile picture and folders exclusively for each profile. It is therefore important that you choose now which profile is the most appropriate to relate to '{name}'.";
            }
        }
    }
}
