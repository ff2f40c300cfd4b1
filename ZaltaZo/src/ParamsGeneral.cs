/*
 * Holds the state shared by a group's detail pages: the admin profile, the profile chosen for the
 * current user, the member list with two preview photos, and the group's personal topics. Init
 * must run first, because it stores the data services and the group key, sets the admin and
 * read-only flags, and builds every command. SubcribedEvents and UnsubcribedEvents add and remove
 * MessagingCenter handlers, and those handlers update the same UserProfile objects in place. A new
 * member list goes through UpdateMembers, then SetUserProfileDefault picks a profile, and
 * SetMembers refreshes the photos and the count. The commands put their parameters into
 * AppShellViewModel statics before they navigate with Shell.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public class ParamsGeneral : ObservableObject
    {
        /// <summary>
		/// Interfases of dataService with database and Rest
		/// </summary>
		protected IDataService _dataService;
        /// <summary>
        /// Set by Init or InitServicies; every handler below calls through these two service
        /// fields, so a handler that fires before either call has no service to use.
        /// </summary>
        protected IDataREST _dataRest;
        private string _imageGroup = String.Empty;
        protected Command _openProfilePageCommand;
        protected Command _openMembersPageCommand;
        protected Command _contactCommand;
        private int _countMembers;
        public event EventHandler TabChangedEvent;  // to call to change of tab. 1 data, 2 members, 3 messages
        public String ImageGroup
        {
            get { return _imageGroup; }
            set { this.SetPropertyInterface(ref _imageGroup, value, nameof(ImageGroup)); }
        }
        public Boolean IsReadOnly { get; set; }
        public UserProfile ProfileAdmin { get; set; }
        public Boolean IsAdmin { get; set; }
        public ICommand OpenProfilePageCommand
        {
            get
            {
                return _openProfilePageCommand;
            }
        }
        public ICommand OpenMembersPageCommand
        {
            get
            {
                return _openMembersPageCommand;
            }
        }
        public ICommand ContactCommand
        {
            get
            {
                return _contactCommand;
            }
        }
        public int CountMembers
        {
            get { return _countMembers; }
            set { this.SetPropertyInterface(ref _countMembers, value, nameof(CountMembers)); }
        }
        /// <summary>
        /// This object is never replaced, because the property is get-only; every later change
        /// copies data into it.
        /// </summary>
        public UserProfile UserProfileSelected { get; } = new UserProfile();
        public UserProfile UserProfileAssignedSelected { get; set; } = new UserProfile();
        public Boolean IsProfileVisible { get; set; } = true;
        public Boolean IsMembersVisible { get; set; } = true;
        public List<GroupMember> Members { get; set; } = new List<GroupMember>();
        protected OperationType _type;
        private string _photo2 = String.Empty;
        private string _photo3 = String.Empty;
        public String Photo2
        {
            get { return _photo2; }
            // Null or empty input is stored as an empty string, and any other value is trimmed, so
            // " a.png " becomes "a.png".
            set { this.SetPropertyInterface(ref _photo2, String.IsNullOrEmpty(value) ? string.Empty : value.Trim(), nameof(Photo2)); }
        }
        public String Photo3
        {
            get { return _photo3; }
            set { this.SetPropertyInterface(ref _photo3, String.IsNullOrEmpty(value) ? string.Empty : value.Trim(), nameof(Photo3)); }
        }
        /// <summary>
        /// Cleared by Init only in Creation mode; while it stays true, UpdateMembers ignores
        /// incoming member lists.
        /// </summary>
        public Boolean IsFirstTime { get; set; } = true;
        public Boolean HasChangesMembers { get; set; } = false;
        protected Command _tappedTopicPersonalCommand;
        public ICommand TappedTopicPersonalCommand
        {
            get { return _tappedTopicPersonalCommand; }
        }

        /// <summary>
        /// The group with general info
        /// </summary>
        public IGroup IGroupGeneral { get; set; } // Mandatory. To assign

        /// <summary>
        /// Initializes services, admin profile, read-only state and commands
        /// </summary>
        public virtual void Init(IDataService ds, IDataREST dataRest, String idTypeGroup, String subType, string keyMembers, OperationType type)
        {
            // Init sets up everything the other members rely on, so it has to run before
            // SubcribedEvents and before any command is bound.
            _type = type;
            _dataService = ds;
            _dataRest = dataRest;
            _idTypeGroup = idTypeGroup;
            _keyMembers = keyMembers;
            // When there is no members key, or no admin profile is found for it, the current user
            // is treated as admin.
            if (!String.IsNullOrEmpty(_keyMembers))
            {
                ProfileAdmin = _dataService.GetAdminUserProfile(keyMembers);
                if (ProfileAdmin != null)
                {
                    ProfileAdmin.AssignPhotoUserLocal(false);
                    ProfileAdmin.IsSelected = "2";
                    IsAdmin = (_dataService.CurrentUser.KeyUser == ProfileAdmin.KeyUser);
                }
                else
                {
                    IsAdmin = true;
                }
            }
            else
            {
                IsAdmin = true;
            }
            // EditionAnnexe has no case, so in that mode IsReadOnly and IsFirstTime keep whatever
            // values they already had.
            switch (_type)
            {
                case OperationType.Creation:
                    IsReadOnly = false;
                    IsFirstTime = false;
                    break;
                case OperationType.Edition:
                    IsReadOnly = false;
                    break;
                case OperationType.Visual:
                    IsReadOnly = true;
                    break;
                case OperationType.Invitation:
                    IsReadOnly = true;
                    break;
            }
            // Written to the backing field directly, so ImageGroup raises no property-change
            // notification from here.
            _imageGroup = TypeGroupViewModel.GetImageDefault(_idTypeGroup, subType);
            // Commands are built here and not in a constructor, so the command properties return
            // null until Init has run.
            _openProfilePageCommand = new Command(async () => await OpenProfilePage());
            _openMembersPageCommand = new Command(async () => await OpenMembersPage());
            _contactCommand = new Command(async () => await ViewContact());
            _tappedTopicPersonalCommand = new Command(async () => await ChooseTopic());
        }
        /// <summary>
        /// Replaces only the two services; the flags, keys and commands set by Init stay as they
        /// are.
        /// </summary>
        public void InitServicies(IDataService ds, IDataREST dataRest)
        {
            _dataService = ds;
            _dataRest = dataRest;
        }
        public virtual void SubcribedEvents()
        {
            // Each subscription depends on the visibility flags and on IGroupGeneral.
            // UnsubcribedEvents checks the same conditions, so those values must not change
            // between the two calls, or a handler stays registered.
            if (IsProfileVisible)
            {
                MessagingCenter.Subscribe<Object, UserProfile>(this, "UpdateUserProfileSelected", UpdateUserProfileSelected);
            }
            if (IsMembersVisible)
            {
                MessagingCenter.Subscribe<Object, List<GroupMember>>(this, "SEND_UpdateMembers", UpdateMembers);
                MessagingCenter.Subscribe<Object, (String key, String KeyUser, String KeyUserProfile)>(this, "SEND_ChangeProfile", ChangeProfile);
            }
            MessagingCenter.Subscribe<Object, (String key, ProfileTypeOperation operation)>(this, "SEND_OperationProfileObjKey", OperationProfileObj);
            // Topic messages are subscribed only when a group is assigned and its type is not the
            // folder type.
            if (IGroupGeneral != null && IGroupGeneral.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
            {
                // For group, not for personal page
                MessagingCenter.Subscribe<TopicsViewModel, (Boolean result, String actives, String texts)>(this, "TOPICS_SEND_CHANGED", TopicsChanged);
                MessagingCenter.Subscribe<TopicViewModel, (String key, TopicOperationEnum operation)>(this, "TOPIC_SEND_OPERATION", OperationTopic);
            }
        }

        public virtual void UnsubcribedEvents()
        {
            if (IsProfileVisible)
            {
                MessagingCenter.Unsubscribe<Object, UserProfile>(this, "UpdateUserProfileSelected");
            }
            if (IsMembersVisible)
            {
                MessagingCenter.Unsubscribe<Object, List<GroupMember>>(this, "SEND_UpdateMembers");
                MessagingCenter.Unsubscribe<Object, (String key, String KeyUser, String KeyUserProfile)>(this, "SEND_ChangeProfile");
            }
            MessagingCenter.Unsubscribe<Object, (String key, ProfileTypeOperation operation)>(this, "SEND_OperationProfileObjKey");
            if (IGroupGeneral != null && IGroupGeneral.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
            {
                // For group, not for personal page
                MessagingCenter.Unsubscribe<TopicsViewModel, (Boolean result, String actives, String texts)>(this, "TOPICS_SEND_CHANGED");
                MessagingCenter.Unsubscribe<TopicViewModel, (String key, TopicOperationEnum operation)>(this, "TOPIC_SEND_OPERATION");
            }
        }

        private async Task OpenProfilePage()
        {
            // The SetWithCheck flag is set before navigating and reset only after GoToAsync
            // completes.
            AppShellViewModel.SetWithCheck(true);
            await Shell.Current.GoToAsync("ProfilesSelectPage");
            AppShellViewModel.SetWithCheck(false);
        }
        private void UpdateUserProfileSelected(Object obj, UserProfile userProfileNew)
        {
            // Runs only when the incoming profile has a different Key. It sets
            // _profileDefaultChanged, so later calls to SetUserProfileDefault leave this manual
            // choice in place.
            if (UserProfileSelected.Key != userProfileNew.Key)
            {
                // Key is blanked before CopyData whenever a holder takes on a profile with a
                // different key. OperationProfileObj skips this step because the keys already
                // match there.
                UserProfileSelected.Key = string.Empty;
                UserProfileSelected.CopyData(userProfileNew);
                _profileDefaultChanged = true;
            }
        }
        /// <summary>
        /// Handles only Update operations. It refreshes every held copy whose Key equals the
        /// updated profile, including the two preview members at indexes 1 and 2.
        /// </summary>
        private void OperationProfileObj(Object obj, (String key, ProfileTypeOperation operation) userProfileNew)
        {
            UserProfile user = _dataService.DataServiceUserProfile.GetUserProfile(userProfileNew.key);
            if (user != null && userProfileNew.operation == ProfileTypeOperation.Update)
            {
                if (ProfileAdmin != null && ProfileAdmin.Key == user.Key)
                {
                    ProfileAdmin.CopyData(user);
                }
                if (UserProfileAssignedSelected != null && UserProfileAssignedSelected.Key == user.Key)
                {
                    UserProfileAssignedSelected.CopyData(user);
                }
                if (UserProfileSelected != null && UserProfileSelected.Key == user.Key)
                {
                    UserProfileSelected.CopyData(user);
                }
                if (Members.Count > 1 && Members[1].Member.Key == user.Key)
                {
                    Members[1].Member.CopyData(user);
                }
                if (Members.Count > 2 && Members[2].Member.Key == user.Key)
                {
                    Members[2].Member.CopyData(user);
                }
            }
        }
        private async Task OpenMembersPage()
        {
            // In read-only mode, no page is opened. TabChangedEvent is raised with 2 as the
            // sender, which is the members tab in the event's own numbering.
            if (IsReadOnly)
            {
                TabChangedEvent?.Invoke(2, null); // Go to memebers
            }
            else
            {
                // The group type and the live Members list are placed in AppShellViewModel before
                // navigating to the members page.
                AppShellViewModel.SetGroup(_idTypeGroup, string.Empty, string.Empty);
                AppShellViewModel.SetParameterObject(Members);
                await Shell.Current.GoToAsync("GroupMembersPage");
            }
        }
        protected String _idTypeGroup = string.Empty;
        protected String _keyMembers = string.Empty;
        private void UpdateMembers(Object objSend, List<GroupMember> members)
        {
            // The list is replaced in place and not reassigned, so anything holding a reference to
            // Members sees the new content. The default profile and previews are then recomputed,
            // and the change is flagged.
            if (!IsFirstTime)
            {
                Members.Clear();
                foreach (GroupMember member in members)
                {
                    Members.Add(member);
                }
                SetUserProfileDefault();
                SetMembers();
                HasChangesMembers = true;
            }
        }
        private Boolean _profileDefaultChanged = false;
        /// <summary>
        /// The default is chosen in three steps. First, another member whose default profile has
        /// IdProfile "1" wins at once. Otherwise, the code walks each member's ordered list rank by
        /// rank and takes the first profile that every other member with a list also has. If none
        /// is found, it falls back to the current user's profile.
        /// </summary>
        public void SetUserProfileDefault()
        {
            if (_profileDefaultChanged) return; // If user select profiles page 
            UserProfile userProfileDefault = null;
            // Get default profiles of members in group
            // Generate dictionary with list UserProfileUser
            Dictionary<String, List<UserProfileUser>> dictProfiles = new Dictionary<string, List<UserProfileUser>>();
            Int32 longestListProfiles = 0;
            foreach (GroupMember member in Members)
            {
                // The current user is skipped here and in every later loop, so only the other
                // members decide the shared profile.
                if (member.Member != null && member.Member.KeyUser != _dataService.CurrentUser.KeyUser)
                {
                    // member.Member is UserProfile
                    UserProfile userProfileDefaultMember = ProfileViewModel.SelectUserProfileDefault(_dataService, member.Member);
                    if (userProfileDefaultMember != null && userProfileDefaultMember.IdProfile == "1")
                    {
                        userProfileDefault = userProfileDefaultMember;
                        break;
                    }
                    else
                    {
                        // Order UserProfileUser in list, to put Default in first
                        List<UserProfileUser> profilesMember = _dataService.DataServiceUserProfile.GetMyProfilesWhoUse(member.Member.KeyUser, _dataService.CurrentUserProfile.Key);
                        // Moves the member's default profile to the front of the list: the
                        // existing entry is removed and a new entry is inserted at index 0. The
                        // default is then tried first in the rank-0 round.
                        if (profilesMember != null && profilesMember.Count > 0 && userProfileDefaultMember != null && profilesMember[0].KeyUserProfile != userProfileDefaultMember.Key)
                        {
                            foreach (UserProfileUser user in profilesMember)
                            {
                                if (user.KeyUserProfile == userProfileDefaultMember.Key)
                                {
                                    profilesMember.Remove(user);
                                    break;
                                }
                            }
                            profilesMember.Insert(0, new UserProfileUser() { Key = userProfileDefaultMember.Key + "_" + member.Member.KeyUser, KeyUserProfile = userProfileDefaultMember.Key, KeyUser = member.Member.KeyUser });
                        }
                        if (profilesMember != null && profilesMember.Count > 0)
                        {
                            dictProfiles.Add(member.Member.KeyUser, profilesMember);
                            if (profilesMember.Count > longestListProfiles) longestListProfiles = profilesMember.Count;
                        }
                    }
                }
            }

            // Search profile default equals in all members
            if (userProfileDefault == null)
            {
                UserProfile userProfile = null;
                // Example: B has [p1, p2] and C has [p2]. In round 0, B's p1 fails because C lacks
                // it, and C's p2 passes because B has it, so p2 is chosen. Members with no list in
                // dictProfiles are not checked.
                for (int i = 0; i < longestListProfiles; i++)
                {
                    foreach (GroupMember member in Members)
                    {
                        if (member.Member != null && member.Member.KeyUser != _dataService.CurrentUser.KeyUser)
                        {
                            dictProfiles.TryGetValue(member.Member.KeyUser, out List<UserProfileUser> profilesMember);
                            if (profilesMember != null && profilesMember.Count > i)
                            {
                                userProfile = _dataService.DataServiceUserProfile.GetUserProfile(profilesMember[i].KeyUserProfile);
                                if (userProfile != null)
                                {
                                    // Check if this profile is definitive, contains for all members
                                    Boolean allMembersContainsProfile = true;
                                    foreach (GroupMember m2 in Members)
                                    {
                                        if (m2.Member != null && m2.Member.KeyUser != _dataService.CurrentUser.KeyUser && m2.Member.KeyUser != member.Member.KeyUser)
                                        {
                                            dictProfiles.TryGetValue(m2.Member.KeyUser, out List<UserProfileUser> profilesM2);
                                            if (profilesM2 != null)
                                            {
                                                UserProfileUser userProfileSearched = profilesM2.FirstOrDefault(x => x.KeyUserProfile == userProfile.Key);
                                                if (userProfileSearched == null)
                                                {
                                                    allMembersContainsProfile = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (allMembersContainsProfile)
                                    {
                                        userProfileDefault = userProfile;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // The inner break only leaves the member loop; this check stops the rank loop
                    // as well.
                    if (userProfileDefault != null) break;
                }
            }
            // If don't exists in all members, get current profile
            if (userProfileDefault == null)
            {
                userProfileDefault = _dataService.CurrentUserProfile;
            }
            // The comparison uses IdProfile, not Key, so a profile with the same IdProfile as the
            // current selection changes nothing here.
            if (userProfileDefault.IdProfile != UserProfileSelected.IdProfile)
            {
                UserProfileSelected.Key = string.Empty;
                UserProfileSelected.CopyData(userProfileDefault);
                // Assign profile to current user in members
                foreach (GroupMember member in Members)
                {
                    // Only the first member with the selected KeyUser and a different IdProfile is
                    // rewritten.
                    if (member.Member != null && member.Member.KeyUser == UserProfileSelected.KeyUser && member.Member.IdProfile != UserProfileSelected.IdProfile)
                    {
                        member.Member.Key = string.Empty;
                        member.Member.CopyData(UserProfileSelected);
                        break;
                    }
                }
                if (UserProfileAssignedSelected.KeyUser == UserProfileSelected.KeyUser)
                {
                    UserProfileAssignedSelected.Key = string.Empty;
                    UserProfileAssignedSelected.CopyData(userProfileDefault);
                }
            }
        }
        /// <summary>
        /// Index 0 is not shown as a preview; only Members[1] and Members[2] give Photo2 and
        /// Photo3. A member whose Member is not loaded is fetched by KeyUserProfile and given its
        /// local photo.
        /// </summary>
        public void SetMembers()
        {
            // Assign photos default of users members
            if (Members.Count > 1)
            {
                if (Members[1].Member == null)
                {
                    Members[1].Member = _dataService.DataServiceUserProfile.GetUserProfile(Members[1].KeyUserProfile);
                    if (Members[1].Member != null) Members[1].Member.AssignPhotoUserLocal(false);
                }
                Photo2 = Members[1].Member != null ? Members[1].Member.PhotoUserLocal : string.Empty;
            }
            else
            {
                // With one member or none, both photos are cleared. Example: Count 1 gives empty
                // Photo2 and Photo3, and CountMembers is 1.
                Photo2 = string.Empty;
                Photo3 = string.Empty;
            }
            if (Members.Count > 2)
            {
                if (Members[2].Member == null)
                {
                    Members[2].Member = _dataService.DataServiceUserProfile.GetUserProfile(Members[2].KeyUserProfile);
                    if (Members[2].Member != null) Members[2].Member.AssignPhotoUserLocal(false);
                }
                Photo3 = Members[2].Member != null ? Members[2].Member.PhotoUserLocal : String.Empty;
            }
            else
            {
                Photo3 = string.Empty;
            }
            CountMembers = Members.Count;
        }
        /// <summary>
        /// Reacts when a user in this group switches profile. Held copies are matched by KeyUser,
        /// not Key, because the user's new profile has a different key.
        /// </summary>
        private void ChangeProfile(Object objDb, (String KeyMembers, String KeyUser, String KeyUserProfile) profileNew)
        {
            // Send profile change of user, looking for this user, and change it, with the profile now

            if (profileNew.KeyMembers != _keyMembers) return; // Not this group
            // The group check runs first, and then any empty part of the message stops the
            // handler, so a message with an empty group key is dropped even when _keyMembers is
            // empty too.
            if (String.IsNullOrEmpty(profileNew.KeyMembers) || String.IsNullOrEmpty(profileNew.KeyUser) || String.IsNullOrEmpty(profileNew.KeyUserProfile)) return;

            UserProfile user = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.KeyUserProfile);
            // Change in ParamsGeneral
            if (ProfileAdmin != null && ProfileAdmin.KeyUser == profileNew.KeyUser)
            {
                ProfileAdmin.Key = string.Empty;
                ProfileAdmin.CopyData(user);
            }
            if (UserProfileAssignedSelected != null && UserProfileAssignedSelected.KeyUser == profileNew.KeyUser)
            {
                UserProfileAssignedSelected.Key = string.Empty;
                UserProfileAssignedSelected.CopyData(user);
            }
            if (UserProfileSelected != null && UserProfileSelected.KeyUser == profileNew.KeyUser)
            {
                UserProfileSelected.Key = string.Empty;
                UserProfileSelected.CopyData(user);
            }
            // Members[1] and Members[2] are skipped when their Member is not loaded. SetMembers fills them.
            if (Members.Count > 1 && Members[1].Member != null && Members[1].Member.KeyUser == profileNew.KeyUser)
            {
                Members[1].Member.Key = string.Empty;
                Members[1].Member.CopyData(user);
            }
            if (Members.Count > 2 && Members[2].Member != null && Members[2].Member.KeyUser == profileNew.KeyUser)
            {
                Members[2].Member.Key = string.Empty;
                Members[2].Member.CopyData(user);
            }
        }
        /// <summary>
        /// Passes the admin profile key and opens the profile page. Any exception raised while
        /// doing so is caught, and the command then does nothing.
        /// </summary>
        private async Task ViewContact()
        {
            try
            {
                AppShellViewModel.SetKeyObject(ProfileAdmin.Key);
                await Shell.Current.GoToAsync("ProfilePage");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Choose the personal topics
        /// </summary>
        private async Task ChooseTopic()
        {
            // Passes the group's current topic ids as a text parameter. The result comes back
            // through the TOPICS_SEND_CHANGED message, which TopicsChanged handles.
            AppShellViewModel.SetParameterTxt(IGroupGeneral.TopicPersonalIds);
            await Shell.Current.GoToAsync("TopicsSelectPage");
        }
        /// <summary>
        /// Close topics modal page
        /// </summary>
        /// <param name="topics"></param>
        /// <param name="result"></param>
        private void TopicsChanged(TopicsViewModel topics, (Boolean result, String actives, String texts) result)
        {
            if (result.result)
            {
                if (IGroupGeneral != null && IGroupGeneral.TopicPersonalIds != result.actives)
                {
                    // In read-only mode, the change is saved through the topics service at once
                    // and the group is refreshed. If saving fails, a message is shown and the
                    // group keeps its old ids. In editable mode, only the in-memory group is
                    // changed.
                    if (IsReadOnly)
                    {
                        if (!_dataService.DataServiceTopics.UpdateTopic(IGroupGeneral.IdTypeGroup, IGroupGeneral.KeyGroup, "TopicPersonalIds", IGroupGeneral.TopicPersonalIds, result.actives, true))
                        {
                            DialogService.MessageSimple(IGroupGeneral.Name, AppResources.TopicNotChanged);
                            return;
                        }
                        else
                        {
                            GroupNewViewModel.UpdateGroupObj(this, IGroupGeneral.IdTypeGroup, IGroupGeneral.KeyGroup);
                        }
                    }
                    IGroupGeneral.TopicPersonalIds = result.actives;
                    IGroupGeneral.TopicPersonalText = result.texts;
                }
            }
        }
        /// <summary>
		/// Update Topic, to change the names of big category
		/// </summary>
		/// <param name="keyTopic"></param>
		private void UpdateTopic(String keyTopic)
        {
            if (IGroupGeneral != null && TopicObj.ContainsTopic(keyTopic, IGroupGeneral.TopicPersonalIds))
            {
                IGroupGeneral.TopicPersonalText = TopicsViewModel.GetTexts(IGroupGeneral.TopicPersonalIds);
            }
        }
        /// <summary>
		/// Delete topic
		/// </summary>
		/// <param name="keyTopic"></param>
		private void DeleteTopic(String keyTopic)
        {
            if (IGroupGeneral != null && TopicObj.ContainsTopic(keyTopic, IGroupGeneral.TopicPersonalIds))
            {
                IGroup groupDB = _dataService.DataServiceGroups.GetIGroup(IGroupGeneral.IdTypeGroup, IGroupGeneral.KeyGroup);
                if (groupDB != null)
                {
                    IGroupGeneral.TopicPersonalIds = groupDB.TopicPersonalIds;
                    IGroupGeneral.TopicPersonalText = TopicsViewModel.GetTexts(IGroupGeneral.TopicPersonalIds);
                }
            }
        }
        /// <summary>
		/// Operation in topic
		/// </summary>
		/// <param name="topicViewModel"></param>
		/// <param name="keyTopic"></param>
		private void OperationTopic(TopicViewModel topicViewModel, (String keyTopic, TopicOperationEnum operation) keyTopic)
        {
            switch (keyTopic.operation)
            {
                case TopicOperationEnum.Update:
                    UpdateTopic(keyTopic.keyTopic);
                    break;
                case TopicOperationEnum.Delete:
                    DeleteTopic(keyTopic.keyTopic);
                    break;
            }
        }
        /// <summary>
        /// Sends the current user's membership row in this group to the back end as read. If the
        /// row is missing, nothing is sent, and any exception ends the call silently.
        /// </summary>
        public async Task SendInvitationRead(String keyMembers)
        {
            try
            {
                List<IRead> reads = new List<IRead>();
                GroupMember membersDB = _dataService.DataServiceGroups.GetGroupMember(keyMembers, _dataService.CurrentUser.KeyUser);
                if (membersDB != null)
                {
                    reads.Add(membersDB);
                    // The registers that don't are registered, create new registers for they in back end
                    String ret = await _dataRest.RegisterRead(reads);
                    if (!String.IsNullOrEmpty(ret)) return;
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// The numbers are set explicitly; Init branches on the first four values.
        /// </summary>
        public enum OperationType
        {
            Creation = 1,       // New Group, Creation is visible
            Edition = 2,        // Group selected, Creation is visible
            Visual = 3,         // New group is not visible
            Invitation = 4,      // New Group is not visible
            EditionAnnexe = 5       // Annexe editing
        }
    }
}
