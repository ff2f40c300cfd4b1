/*
 * Drives the screen that creates a new group or subscription, or shows and edits a stored one.
 * Each constructor picks an operation type and calls Init, which builds a GroupParams, fills
 * defaults for a new group or snapshots the loaded one, and creates the save command only when the
 * screen is not read-only. Load fills the photo, title and members once, guarded by
 * Params.IsFirstTime; it runs either from a constructor or when IsVisibleViewModel turns true.
 * SaveGroup validates, updates or creates through GroupNewViewModel, clears the change flags with
 * SetExit and navigates back, and CanExit reads those same flags. A static helper also builds a
 * demonstration group with seeded messages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Http;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZaltaZo.Resx;
using static ZaltaZo.ParamsGeneral;
using Newtonsoft.Json;

namespace ZaltaZo
{
    public class GroupEditionViewModel:BaseViewModel
    {
        #region private

        /// <summary>
        /// Group kind chosen by the caller and overwritten by every constructor. Init branches on 1
        /// (normal group defaults) and 2 (subscription defaults, plus the meeting and publication
        /// buttons for a read-only admin view).
        /// </summary>
        private int _typeGroup = 1;
        private bool _isVisibleViewModel;
        /// <summary>
        /// Read once at construction. CloseGroup goes back one extra level for each step above 1,
        /// up to three levels in all.
        /// </summary>
        private int _countClosePages = AppShellViewModel.GetCountClose();
        protected Command _saveCommand;
        /// <summary>
        /// Backing field for History, filled by LoadHistory when an existing group is opened.
        /// </summary>
        private string _history=string.Empty;
        /// <summary>
        /// Separate copy of the group as it was loaded, made in Init with CopyDataKey and CopyData
        /// and passed to UpdateGroup alongside the edited Params.Group. It stays null when a group
        /// is being created.
        /// </summary>
        Group _groupInit;
        #endregion

        #region public
        /// <summary>
        /// Setting true triggers the deferred first load. Load checks IsFirstTime again and clears
        /// it only on success, so later true values do nothing once a load has worked.
        /// </summary>
        public bool IsVisibleViewModel { get => _isVisibleViewModel; set { SetPropertyInterface(ref _isVisibleViewModel, value);
                if (_isVisibleViewModel && Params.IsFirstTime) { Load(); } } }
        /// <summary>
        /// Null when Params.IsReadOnly was true during Init, because the command is only built
        /// otherwise.
        /// </summary>
        public ICommand SaveCommand => _saveCommand;
        public GroupParams Params { get; set; }
        public string History { get=> _history; set => SetPropertyInterface(ref _history , value); }
        /// <summary>
        /// Always goes back one page, once more when the count is at least 2, and once more when it
        /// is at least 3. For example, a count of 3 pops three pages and a count of 1 pops one.
        /// </summary>
        private async Task CloseGroup()
        {
            await Shell.Current.GoToAsync("..");
            if (_countClosePages > 1)
            {
                await Shell.Current.GoToAsync("..");
            }
            if (_countClosePages > 2)
            {
                await Shell.Current.GoToAsync("..");
            }
        }
        /// <summary>
        /// Set to ButtonCreate plus the kind (Group or Subscription) for a new item, and replaced
        /// by ButtonSave once Load runs.
        /// </summary>
        public string ButtonAction { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// Creation constructor: Init gets no group, so it prepares defaults and the creator as the
        /// sole member. IsFirstTime is cleared so a later IsVisibleViewModel = true does not run
        /// Load, which would replace the title, button text and member list just prepared.
        /// </summary>
        public GroupEditionViewModel(int typeGroup)
        {
            _typeGroup = typeGroup;
            Init(null, OperationType.Creation);
            Params.IsFirstTime = false;
        }

        /// <summary>
        /// Opens a stored group by key, either read-only (Visual) or editable (Edition), and loads
        /// it at once. Visibility is written to the field, so the property setter's own Load call
        /// is bypassed. If no group matches the key, the constructor returns before Init and Params
        /// stays null.
        /// </summary>
        public GroupEditionViewModel(string keyGroup, bool isReadOnly, int typeGroup)
        {
            _typeGroup = typeGroup;
            _isVisibleViewModel = true;
            Group group = _dataService.DataServiceGroups.GetGroup(keyGroup);
            if (group == null) { return; }
            if (isReadOnly)
            {
                Init(group, OperationType.Visual);
            }
            else
            {
                Init(group, OperationType.Edition);
            }
            Load();
        }
        /// <summary>
        /// Shows an already loaded group read-only. Load is not called here, so photo, title and
        /// members arrive only when IsVisibleViewModel becomes true while IsFirstTime is still set.
        /// </summary>
        public GroupEditionViewModel(Group group)
        {
            _typeGroup = group.TypeGroup;
            Init(group, OperationType.Visual);
        }
        /// <summary>
        /// Must run before anything reads Params, since every other instance method works through
        /// it. Both branches end by deciding whether a save command exists and subscribing Params
        /// to its events.
        /// </summary>
        private void Init(Group group , OperationType typeOp)
        {
            Params = new GroupParams();
            // The group type is passed as text, and KeyMembers is passed as an empty string when
            // creating. Params.IsReadOnly and Params.IsAdmin are read only after this call.
            Params.Init(_dataService, _dataRest, "1", _typeGroup.ToString(), group == null ? string.Empty : group.KeyMembers, typeOp);
            if (group != null) {
                // The screen edits the caller's group object directly, while _groupInit keeps the
                // starting values in a separate instance.
                Params.Group = group;
                _groupInit = new Group();
                _groupInit.CopyDataKey(group);
                _groupInit.CopyData(group);
                // Rebuilds the display text for the personal topics from the stored topic ids
                // before the themes are prepared for the interface.
                Params.Group.TopicPersonalText = TopicsViewModel.GetTexts(Params.Group.TopicPersonalIds);
                Params.Group.SetThemesInterface();
                Params.IsProfileVisible = false;
                // The members section is shown only in read-only mode, and the profile picker is
                // hidden for any existing group.
                Params.IsMembersVisible = Params.IsReadOnly;
                // LoadHistory reads Params.Group, so it has to follow the assignment above.
                LoadHistory();
                // Only a subscription (type 2) viewed read-only by an admin gets these two action
                // buttons. They have ids "2" and "4", each with its own description, icon font,
                // color resource, icon and font size 24.
                if (_typeGroup == 2 && Params.IsReadOnly && Params.IsAdmin)
                {
                    Params.ButtonEvent.Id = "2";
                    Params.ButtonEvent.Description = AppResources.MeetingCreate;
                    Params.ButtonEvent.FontFamilyGroup = "PelicanFonts";
                    // The color resource is looked up as a Xamarin.Forms Color and cast to
                    // System.Drawing.Color before it is stored on the button.
                    Params.ButtonEvent.ColorType =  (System.Drawing.Color)ResourceHelper.FindResource<Xamarin.Forms.Color>("ColorMeeting");
                    Params.ButtonEvent.Icon = PelicanFonts.CalendarStar;
                    Params.ButtonEvent.FontSizeGroup = 24;
                    Params.ButtonPublish.Id = "4";
                    Params.ButtonPublish.Description = AppResources.PublicationCreate;
                    Params.ButtonPublish.FontFamilyGroup = "MaterialCommunityIcons";
                    Params.ButtonPublish.ColorType =  (System.Drawing.Color)ResourceHelper.FindResource<Xamarin.Forms.Color>("ColorGeneral");
                    Params.ButtonPublish.Icon = "\udb84\udd41";
                    Params.ButtonPublish.FontSizeGroup = 24;
                }
            }
            else
            {
                // New group: a fresh Group with a local placeholder photo, the normal group type
                // id and the caller's kind. Acceptance is not treated as read-only.
                Params.Group = new Group();
                Params.Group.AssignPhotoGroupLocal(false);
                Params.Group.IdTypeGroup = GroupBaseObj.TYPEGROUP_NORMALGROUP;
                Params.Group.TypeGroup = _typeGroup;
                Params.IsReadOnlyNeedAcceptance = false;
                // Both kinds start private and require acceptance. Type 1 lets every member write
                // and keeps the member list visible. Type 2 restricts writing to admins and makes
                // the list private. Any other value keeps Group's defaults and sets no title.
                if (_typeGroup == 1)
                {
                    Title  = AppResources.ButtonNew + " " + AppResources.Group;
                    ButtonAction = AppResources.ButtonCreate + " " + AppResources.Group;
                    Params.Group.IsPublic = false;
                    Params.Group.NeedAcceptance = true;
                    Params.Group.OnlyAdminCanWrite = false;
                    Params.Group.MembershipListIsPrivate = false;
                }
                else if (_typeGroup == 2)
                {
                    Title = AppResources.ButtonNew + " " + AppResources.Subscription;
                    ButtonAction = AppResources.ButtonCreate + " " + AppResources.Subscription;
                    Params.Group.IsPublic = false;
                    Params.Group.NeedAcceptance = true;
                    Params.Group.OnlyAdminCanWrite = true;
                    Params.Group.MembershipListIsPrivate = true;
                }
                // The current user's profile is copied into the selected profile, which IsValid
                // later checks for a description while the profile section is visible.
                Params.UserProfileSelected.CopyData(_dataService.CurrentUserProfile);
                Params.UserProfileSelected.IsSelected = "2";
                Params.Members = new List<GroupMember>();
                // The creator becomes the only member, already accepted, admin and participant,
                // which is why CountMembers starts at 1.
                GroupMember first = new GroupMember()
                {
                    Accepted = true,
                    Member = Params.UserProfileSelected,
                    IsAdmin = true,
                    StateAccepted = "2",
                    Role = AppResources.Administrator,
                    IsParticipant = true,
                    IsInformed = false
                };
                Params.Members.Add(first);
                Params.CountMembers = 1;
                Params.IsProfileVisible = true;
                Params.IsMembersVisible = true;
                // Copies the photo and clears the change flags, so the freshly prepared form
                // counts as unchanged for CanExit.
                SetExit();
            }
            // Read-only screens get no command, so SaveCommand returns null for them.
            if (!Params.IsReadOnly)
            {
                _saveCommand = new Command(async () =>
                {
                    await SaveGroup();
                });
            }
            // Subscribes Params to its events; the matching UnsubcribedEvents override undoes
            // this.
            SubcribedEvents();
        }

        /// <summary>
        /// One-time fill guarded by IsFirstTime. Because the flag is cleared only after every step
        /// succeeds, a failure leaves it set and a later visibility change tries again.
        /// </summary>
        private void Load()
        {
            if (!Params.IsFirstTime) {  return; }
            try
            {
                IsBusy = true;
                // Ensures there is a local photo, then mirrors it into ImageGroup so CanExit
                // starts with both values equal.
                if (string.IsNullOrEmpty(Params.Group.PhotoGroupLocal)) { Params.Group.AssignPhotoGroupLocal(false); }
                Params.ImageGroup = Params.Group.PhotoGroupLocal;
                Title = Params.Group.Name;
                ButtonAction = AppResources.ButtonSave;
                // Called after the photo is mirrored, so the loaded state counts as saved.
                SetExit();
                if (Params.IsMembersVisible)
                {
                    // Reloads members by KeyMembers, and the selected profile is taken from the
                    // first member returned. An empty list makes the indexing throw, which ends in
                    // the catch's error message.
                    Params.Members = _dataService.DataServiceGroups.GetGroupMembers(Params.Group.KeyMembers);
                    Params.UserProfileSelected.CopyData(_dataService.DataServiceUserProfile.GetUserProfile(Params.Members[0].KeyUserProfile));
                    Params.SetMembers();
                }
                Params.IsFirstTime = false;
                return;
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Params.Group.Name, string.Format(AppResources.ErrorMessage, "24")); ;
                return;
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
        /// Returns the message for the first rule that fails, or an empty string when all pass. The
        /// checks run in order: group name, profile description while the profile section is
        /// visible, and for a group with no key yet, whether any listed member is blocked for the
        /// current user.
        /// </summary>
        private string IsValid()
        {
            if (string.IsNullOrEmpty(Params.Group.Name))
            {
                return string.Format(AppResources.FieldRequired, AppResources.GroupName);
            }
            if (Params.IsProfileVisible)
            {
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
        /// The busy check comes first, so taps during a save are ignored. A group with a key goes
        /// to UpdateGroup only when something changed; otherwise the screen just closes. A group
        /// without a key gets creator and time, then goes to CreateGroup. On success both branches
        /// clear the flags, navigate back, notify GroupNewViewModel's lists and sync locally.
        /// </summary>
        private async Task SaveGroup()
        {
            if (IsBusy) { return; }
            try
            {
                string Message = IsValid();
                if (Message != string.Empty)
                {
                    DialogService.MessageSimple(Title, Message);
                    return;
                }
                IsBusy = true;
                Params.Group.SetThemes();
                if (!string.IsNullOrEmpty(Params.Group.KeyGroup))
                {
                    // Three change signals: edited fields, edited local fields, and a photo
                    // differing between PhotoGroupLocal and ImageGroup.
                    if ((Params.Group.ThereWereChanges) || (Params.Group.PhotoGroupLocal != Params.ImageGroup) || (Params.Group.ThereWereChangesLocal))
                    {
                        // An empty reply means success, and any other reply is the error text
                        // shown to the user. The snapshot in _groupInit travels with the edited
                        // group.
                        string strReply = await GroupNewViewModel.UpdateGroup(_dataService,Params.Group , Params.ImageGroup, false, string.Empty, null, string.Empty,false, _groupInit, false, false);
                        if (!string.IsNullOrEmpty(strReply))
                        {
                            IsBusy = false;
                            DialogService.MessageSimple(Title, strReply);
                            return;
                        }
                        // Flags are cleared before navigating, so CanExit reports nothing pending
                        // while the pages close.
                        SetExit();
                        await CloseGroup();
                        GroupNewViewModel.UpdateGroupObj(this, Params.Group.IdTypeGroup, Params.Group.KeyGroup);
                        await _dataRest.SyncAllLocalAsync(false);
                    }
                    else
                    {
                        SetExit();
                        await CloseGroup();
                    } 
                }
                else
                {
                    // The creator is the selected profile's user, and the creation time is local
                    // time from DateTime.Now.
                    Params.Group.CreatedBy = Params.UserProfileSelected.KeyUser;
                    Params.Group.WhenCreated = DateTime.Now;
                    string strReply = await GroupNewViewModel.CreateGroup(_dataService,Params.Group, Params.ImageGroup, Params.Members, true, string.Empty, null,false, string.Empty);
                    if (string.IsNullOrEmpty(strReply))
                    {
                        SetExit();
                        await CloseGroup();
                        GroupNewViewModel.AddGroupObj(this, Params.Group.IdTypeGroup, Params.Group.KeyGroup);
                        await _dataRest.SyncAllLocalAsync(false);
                    }
                    else
                    {
                        DialogService.MessageSimple(Title, strReply);
                        // Clearing the key keeps the next save attempt on the creation branch
                        // instead of the update branch.
                        Params.Group.KeyGroup = string.Empty;
                    }
                }
                return;
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "25")); ;
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Marks the current state as saved by copying ImageGroup into PhotoGroupLocal and clearing
        /// all three change flags. CanExit then returns true until something changes again.
        /// </summary>
        private void SetExit()
        {
            Params.Group.PhotoGroupLocal = Params.ImageGroup;
            Params.HasChangesMembers = false;
            Params.Group.ThereWereChanges = false;
            Params.Group.ThereWereChangesLocal = false;
        }
        /// <summary>
        /// Returns true when there is nothing to lose: no group at all, or every change flag is
        /// clear and the photo matches ImageGroup.
        /// </summary>
        public bool CanExit()
        {
            if (Params.Group != null)
            {
                if ((!Params.Group.ThereWereChanges) && (Params.Group.PhotoGroupLocal == Params.ImageGroup) && !Params.HasChangesMembers && !Params.Group.ThereWereChangesLocal)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Asks whether to leave without saving. Only a positive answer discards the pending state
        /// through SetExit and closes the pages; otherwise the screen stays open.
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
        /// Builds a demonstration normal group owned by the current user without any view model
        /// instance. The key comes from the next local id. Only when CreateGroup returns an empty
        /// reply are four automatic messages added; otherwise the reply is dropped and nothing else
        /// happens.
        /// </summary>
        public static async Task CreateGroupExample(IDataService ds)
        {
            Group grLocal = new Group()
            {
                Name = GetMessageExample(1, AppResources.CultureTxt),
                IdTypeGroup = GroupBaseObj.TYPEGROUP_NORMALGROUP,
                PhotoGroup = string.Empty,
                IsPersonalGroup = false,
                IsPublic = false,
                OnlyAdminCanWrite = false,
                MembershipListIsPrivate = false,
                NeedAcceptance = true,
                TypeGroup = 1,
                CreatedBy = ds.CurrentUser.KeyUser,
                WhenCreated = DateTime.Now
            };
            // The next id from the sync store's Groups sequence, combined with the install code,
            // forms the key, and KeyMembers reuses that same key.
            long id = ds.DataServiceSync.GetNextId("Groups", "Groups");
            grLocal.KeyGroup = Group.FormatKey(ds.CurrentUser.CodeInstall, id);
            grLocal.KeyMembers = grLocal.KeyGroup;
            // The owner is added already accepted and as admin and participant, with the same
            // member state "2" that Init uses for a creator.
            GroupMember gmOwner = new GroupMember
            {
                IsAdmin = true,
                Accepted = true,
                StateAccepted = "2",
                KeyUserProfile = ds.CurrentUserProfile.Key,
                TypeOperation = 1,
                IsInformed = false,
                IsParticipant = true
            };
            // SetKey ties the member to the group's KeyMembers and the current user, and Member
            // holds the full profile object.
            gmOwner.SetKey(grLocal.KeyMembers, ds.CurrentUser.KeyUser);
            gmOwner.Member = ds.CurrentUserProfile;
            List<GroupMember> list = new List<GroupMember>
            {
                gmOwner
            };
            string strReply = await GroupNewViewModel.CreateGroup(ds, grLocal, string.Empty, list, true, string.Empty, null, false, string.Empty);
            if (string.IsNullOrEmpty(strReply))
            {
                // Texts 2 to 5 are added in order under the USER_AUTOMATIC2 user.
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(2, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(3, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(4, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(5, AppResources.CultureTxt), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
            }
        }

        /// <summary>
        /// Number 1 gives the group name, and 2 to 5 give the message bodies. Spanish or French
        /// text is returned only when cultureTxt is exactly "es" or "fr"; every other culture gets
        /// English, and any other number returns an empty string.
        /// </summary>
        public static string GetMessageExample(int num, string cultureTxt)
        {
            switch (num)
            {
                case 1:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Grupo de demostración";
                        case "fr":
                            return "Groupe de démonstration";
                        default:
                            return "Demonstration group";
                    }
                case 2:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Hola, este es un Grupo de prueba donde tu eres el administrador, puedes modificarlo y utilizarlo o simplemente eliminarlo.";
                        case "fr":
                            return "Bonjour, il s'agit d'un groupe test dont vous êtes l'administrateur, vous pouvez le modifier et l'utiliser ou simplement le supprimer.";
                        default:
                            return "Hello, this is a test group where you are the administrator, you can modify it and use it or simply delete it.";
                    }
                case 3:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Los grupos se utilizan para compartir información con sus miembros por medio de un chat o con carpetas donde los datos están más ordenados.";
                        case "fr":
                            return "Les groupes sont utilisés pour partager des informations avec leurs membres via le chat ou avec des dossiers où les données sont plus organisées.";
                        default:
                            return "Groups are used to share information with their members through a chat or with folders where the data is more ordered.";
                    }
                case 4:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "En la primera página encuentras el chat, en la segunda la información del grupo, la tercera sus miembros y la cuarta sus carpetas.";
                        case "fr":
                            return "Sur la première page, vous trouverez le chat, sur la deuxième page les informations sur le groupe, sur la troisième page les membres et sur la quatrième page les dossiers.";
                        default:
                            return "On the first page you find the chat, on the second page the group information, on the third page the members and on the fourth page the folders.";
                    }
                case 5:
                    switch (cultureTxt)
                    {
                        case "es":
                            return "Los '...' que están arriba y a la derecha en la segunda página, son para acceder al menú de diferentes acciones que puedes tomar.";
                        case "fr":
                            return "Le '...' en haut à droite de la deuxième page permet d'accéder au menu des différentes actions possibles.";
                        default:
                            return "The '...' at the top right of the second page is to access the menu of different actions you can take.";
                    }
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Builds the creation line for History. Without CreatedBy it uses the group's admin
        /// profile. Otherwise it uses the creator's member profile, or the stored profile whose key
        /// is CreatedBy plus "_1". With no profile found, History becomes empty.
        /// </summary>
        private void LoadHistory()
        {
            string strReturn = string.Empty;
            if(Params.Group != null)
            {
                UserProfile up = null;
                if (string.IsNullOrEmpty(Params.Group.CreatedBy))
                {
                    up = _dataService.GetAdminUserProfile(Params.Group.KeyMembers);
                }
                else
                {
                    up = _dataService.GetMemberUserProfile(Params.Group.KeyMembers , Params.Group.CreatedBy);
                    if (up == null)
                    {
                        up = _dataService.DataServiceUserProfile.GetUserProfile(Params.Group.CreatedBy + "_1");
                    }
                }
                if (up != null)
                {
                    if (!Params.Group.WhenCreated.HasValue || Params.Group.WhenCreated == null)
                    {
                        // Without a creation date, the date argument is empty and the formatted
                        // text is trimmed of its last three characters.
                        strReturn = string.Format(AppResources.TaskHistory1, up.Nickname, string.Empty);
                        strReturn = strReturn.Substring(0 , strReturn.Length - 3);
                    } else
                    {
                        strReturn = string.Format(AppResources.TaskHistory1 , up.Nickname, DateText.ToTextDateTimeComplete(Params.Group.WhenCreated.Value));
                    }
                }
            }
            History = strReturn;
        }
    }

}
