/*
 * Drives the tabbed page for one meeting. The constructor looks up the meeting from the shell's
 * current group key, builds a child view model for each tab and picks the starting tab. ChangeView
 * sets IsVisibleViewModel to true on one tab's view model and false on the others. It also records
 * the tab name in AppShellRoutes.PageTabNow and raises TabChangedEvent with the tab index as
 * sender. EditGroup reads PositionNow to decide which editing page the edit command opens, so it
 * depends on ChangeView having stored the current tab. UnsubcribedEvents forwards to each child
 * view model that exists.
 */
using System;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;
namespace ZaltaZo
{
    /// <summary>
    /// Meeting ViewModel.
    /// </summary>
    public class MeetingViewModel : BaseViewModel
    {        
        /// <summary>
        /// Gets the tab selected command.
        /// </summary>
        /// <value>The tab selected command.</value> 
        public ICommand TabSelectedCommand
        {
            // Assigned in the constructor only after the meeting is found; if GetMeeting returns
            // null it stays unset.
            get { return _tabSelectedCommand; }
        }        
        /// <summary>
        /// Gets a value indicating whether this <see cref="T:ZaltaZo.MeetingViewModel"/> can edit.
        /// </summary>
        /// <value><c>true</c> if can edit; otherwise, <c>false</c>.</value>
        public bool CanEdit
        {
            // Set by CanEditEvaluate; keeps its default false when the constructor returns early
            // for a missing meeting.
            get;
            set;
        }
        /// <summary>
        /// Gets the edit group command.
        /// </summary>
        /// <value>The edit group command.</value>
        public ICommand EditGroupCommand 
        {
            get { return _editGroupCommand; }
        }
        /// <summary>
        /// Gets the position now.
        /// </summary>
        /// <value>The position now.</value>
        public int PositionNow
        { 
            // -1 means no tab is chosen yet. The constructor replaces it with 0 or 1, and
            // ChangeView overwrites it with any int it receives, including values outside 0 to 3.
            get;
            private set;
        } = -1;
                        
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ZaltaZo.MeetingViewModel"/> class.
        /// </summary>
        public MeetingViewModel()
        {
            (string IdTypeGroup, string KeyGroup, string KeyMessage) gr = AppShellViewModel.GetGroup();            
            // Only the KeyGroup element of the shell's group tuple is used to find the meeting.
            Meeting = _dataService.DataServiceGroups.GetMeeting(gr.KeyGroup);
            // On a missing meeting the constructor stops here, leaving Messages, MeetingInfo, both
            // member models, Folders and both commands unset.
            if (Meeting == null) return;
            Meeting.AssignPhotoGroupLocal(false);
            Title = Meeting.Name;
            Messages = new GroupMessagesViewModel(Meeting);
            MeetingInfo = new MeetingEditionViewModel(Meeting, true);            
            // One members view model is built for each of the two meeting types. For any other
            // TypeGroup value both stay null, which is why ChangeView null-checks them.
            if (Meeting.TypeGroup == (int)TypeGroupEnum.Meeting_subscription)
            {
                MembersSubscription = new SubscriptionMembersViewModel(Meeting);
                MembersGroup = null;
            }
            else if (Meeting.TypeGroup == (int)TypeGroupEnum.Meeting)
            {
                MembersGroup = new GroupMembersViewModel(Meeting, true);
                MembersSubscription = null;
            }
            Folders = new GroupFoldersViewModel(Meeting);
            // Needs Meeting, so it runs after the lookup; the flag reflects membership at
            // construction time unless called again.
            CanEditEvaluate();
            _tabSelectedCommand = new Command<string>(
                (string p) =>
                {
                    // The command parameter is a tab index as text, e.g. "2" becomes 2 and selects
                    // the members tab; a non-numeric string makes Convert.ToInt16 throw.
                    ChangeView(System.Convert.ToInt16(p));
                });
            _editGroupCommand = new Command(async () => await EditGroup());
            // In a new instance PositionNow is -1 here. Unread messages pick the messages tab,
            // e.g. CountMessagesNew 3 gives 0; none gives the info tab 1.
            if (PositionNow == -1)
            {
                if (Meeting.CountMessagesNew > 0)
                {
                    PositionNow = 0;
                }
                else
                {
                    PositionNow = 1;
                }
            }
            // Applies visibility for the starting tab and raises TabChangedEvent during
            // construction, before code holding the instance can attach a handler.
            ChangeView(PositionNow);
        }
        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public GroupMessagesViewModel Messages
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the meeting info.
        /// </summary>
        /// <value>The meeting info.</value>
        public MeetingEditionViewModel MeetingInfo
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the members group.
        /// </summary>
        /// <value>The members group.</value>
        public GroupMembersViewModel MembersGroup
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the members subscription.
        /// </summary>
        /// <value>The members subscription.</value>
        public SubscriptionMembersViewModel MembersSubscription
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the folders.
        /// </summary>
        /// <value>The folders.</value>
        public GroupFoldersViewModel Folders
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the meeting.
        /// </summary>
        /// <value>The meeting.</value>
        public Meeting Meeting
        {
            get;
            private set;
        }
        /// <summary>
        /// Cans the edit evaluate.
        /// </summary>
        public void CanEditEvaluate()
        {
            // A meeting deleted on the server is never editable, whatever the user's membership.
            if (Meeting.IsDeletedFromServer)
            {
                CanEdit = false;
                return;
            }
            // Looks up the current user's record in the meeting's member list; editing follows
            // that record's IsAdmin flag.
            var gmr = _dataService.DataServiceGroups.GetGroupMember(Meeting.KeyMembers, _dataService.CurrentUser.KeyUser);
            CanEdit = gmr.IsAdmin;
        }
        /// <summary>
        /// Unsubcribeds the events.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            // Each child is guarded because only one members model exists and the others stay
            // unset when the meeting was not found.
            Messages?.UnsubcribedEvents();
            MeetingInfo?.UnsubcribedEvents();
            if (MembersGroup != null) MembersGroup.UnsubcribedEvents();
            if (MembersSubscription != null) MembersSubscription.UnsubcribedEvents();
            Folders?.UnsubcribedEvents();
            // Drops the "GMChangeAdmin" subscription registered with this instance as subscriber.
            MessagingCenter.Unsubscribe<object, (string IdTypeGroup, string KeyGroup, string KeyMessage)>(this, "GMChangeAdmin");
        }
        /// <summary>
        /// Changes the view.
        /// </summary>
        /// <param name="position">Position.</param>
        public void ChangeView(int position)
        {
            // The index is stored before the switch, so an unknown value such as 5 still updates
            // PositionNow but leaves visibility, PageTabNow and the event untouched.
            PositionNow = position;
            switch (PositionNow)
            {
                // Each case shows one tab's view model and hides the rest. It then names the tab
                // in PageTabNow and raises TabChangedEvent with the boxed index as sender and null
                // arguments.
                case 0:
                    Messages.IsVisibleViewModel = true;
                    MeetingInfo.IsVisibleViewModel = false;
                    if (MembersGroup != null) MembersGroup.IsVisibleViewModel = false;
                    if (MembersSubscription != null) MembersSubscription.IsVisibleViewModel = false;
                    Folders.IsVisibleViewModel = false;
                    AppShellRoutes.PageTabNow = "Messages";
                    TabChangedEvent?.Invoke(0, null);
                    break;
                case 1:
                    MeetingInfo.IsVisibleViewModel = true;
                    Messages.IsVisibleViewModel = false;
                    if (MembersGroup != null) MembersGroup.IsVisibleViewModel = false;
                    if (MembersSubscription != null) MembersSubscription.IsVisibleViewModel = false;
                    Folders.IsVisibleViewModel = false;
                    AppShellRoutes.PageTabNow = "MeetingInfo";
                    TabChangedEvent?.Invoke(1, null);
                    break;
                // Both member view models are set visible, but only the one built for this meeting
                // type exists.
                case 2:
                    if (MembersGroup != null) MembersGroup.IsVisibleViewModel = true;
                    if (MembersSubscription != null) MembersSubscription.IsVisibleViewModel = true;
                    Messages.IsVisibleViewModel = false;
                    MeetingInfo.IsVisibleViewModel = false;
                    Folders.IsVisibleViewModel = false;
                    AppShellRoutes.PageTabNow = "Members";
                    TabChangedEvent?.Invoke(2, null);
                    break;
                case 3:
                    Folders.IsVisibleViewModel = true;
                    Messages.IsVisibleViewModel = false;
                    MeetingInfo.IsVisibleViewModel = false;
                    if (MembersGroup != null) MembersGroup.IsVisibleViewModel = false;
                    if (MembersSubscription != null) MembersSubscription.IsVisibleViewModel = false;
                    AppShellRoutes.PageTabNow = "Folders";
                    TabChangedEvent?.Invoke(3, null);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Occurs when tab changed event.
        /// </summary>
        public event EventHandler TabChangedEvent;
        /// <summary>
        /// Assigned once in the constructor; exposed through the ICommand getters.
        /// </summary>
        private Command _tabSelectedCommand;
        private Command _editGroupCommand;
        private async System.Threading.Tasks.Task EditGroup()
        {
            // Admin status here compares the group's admin key user with the current user,
            // computed separately from CanEdit.
            var isAdmin = _dataService.DataServiceGroups.GetAdminKeyUser(Meeting.KeyMembers) == _dataService.CurrentUser.KeyUser;
            // The action depends on the visible tab. On tab 1 only the admin opens the edit page
            // matching the meeting type, and no branch handles tab 0.
            if (PositionNow == 1 && isAdmin)
            {
                // Stores the meeting's type id and key in the shell before navigating, the same
                // shared state the constructor reads through GetGroup.
                AppShellViewModel.SetGroup(Meeting.IdTypeGroup, Meeting.KeyGroup);
                AppShellViewModel.SetCountClose(1);
                if (Meeting.TypeGroup == (int)TypeGroupEnum.Meeting)
                {
                    await Shell.Current.GoToAsync("MeetingEditionPage");
                }
                else if (Meeting.TypeGroup == (int)TypeGroupEnum.Meeting_subscription)
                {
                    await Shell.Current.GoToAsync("SubscriptionMeetingEditionPage");
                }                
            }            
            else if (PositionNow == 2 && isAdmin)
            {
                AppShellViewModel.SetGroup(Meeting.IdTypeGroup, Meeting.KeyGroup);
                AppShellViewModel.SetParameterObject(null);
                await Shell.Current.GoToAsync("GroupMembersPage");
            }
            else if (PositionNow == 3)
            {
                // Folders can be added on a meeting not deleted from the server. This requires
                // either admin rights, or a public member list where writing is not limited to the
                // admin.
                var editFolder = false;
                if (!Meeting.IsDeletedFromServer)
                {
                    if (isAdmin)
                    {
                        editFolder = true;
                    }
                    else if (!Meeting.MembershipListIsPrivate)
                    {
                        if (!Meeting.OnlyAdminCanWrite)
                        {
                            editFolder = true;
                        }
                    }
                }
                if (editFolder)
                {                    
                    // Caps folders at 20. With 20 existing folders Count > 19 holds and the
                    // message is shown instead; with 19 the folder page opens.
                    if (Folders != null && Folders.Folders != null && Folders.Folders.Count > 19)
                    {
                        DialogService.MessageSimple(Title, AppResources.GroupCountFolders);
                        return;
                    }
                    AppShellViewModel.SetGroup("4");
                    // The meeting object itself is handed to the folder page as the shared
                    // parameter object.
                    AppShellViewModel.SetParameterObject(Meeting);
                    await Shell.Current.GoToAsync("FolderEditionPubPage");
                }                
            } 
        }        
    }                
}
