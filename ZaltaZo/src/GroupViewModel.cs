/*
 * Shows one group as four tabs. The constructor reads the group key from the shared
 * AppShellViewModel state, loads the group and builds one child view model per tab, each given the
 * same Group instance. ChangeView then sets IsVisibleViewModel so only the selected tab's child is
 * visible, records the tab name in AppShellRoutes.PageTabNow and raises TabChangedEvent. Each
 * command first stages its parameters on AppShellViewModel and then navigates with
 * Shell.GoToAsync. UnsubcribedEvents passes the call on to every child that exists.
 */
using ZaltaZo.Resx;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Tabbed view of one group: messages, info, members and folders, selected by positions 0 to 3.
    /// </summary>
    public class GroupViewModel : BaseViewModel
    {
        public GroupMessagesViewModel Messages { get; private set; }
        public GroupEditionViewModel GroupInfo { get; private set; }
        public GroupMembersViewModel MembersGroup { get; private set; }
        public SubscriptionMembersViewModel MembersSubscription { get; private set; }
        public GroupFoldersViewModel Folders { get; private set; }


        /// <summary>
        /// Starts at -1 so that no tab counts as current. The constructor sets it to 0, but if the
        /// group cannot be loaded it stays at -1.
        /// </summary>
        public int PositionNow { get; private set; } = -1;


        /// <summary>
        /// The command parameter is the tab position as text, converted with Convert.ToInt32; for
        /// example "3" selects the folders tab.
        /// </summary>
        private Command _tabSelectedCommand;

        /// <summary>
        /// Raised with the new position, boxed as an int, as the sender and null event args.
        /// Listeners must read the tab from the sender.
        /// </summary>
        public event EventHandler TabChangedEvent;

        public ICommand TabSelectedCommand
        {
            get { return _tabSelectedCommand; }
        }
        public Group Group { get; private set; }
        /// <summary>
        /// Set once by CanEditEvaluate in the constructor and not refreshed afterwards. ViewEvents
        /// and ViewPub hand it to their pages through SetParameterBool.
        /// </summary>
        public bool CanEdit { get; set; }

        private Command _editGroupCommand;
        private Command _viewEventsCommand;
        private Command _viewPubCommand;

        public ICommand EditGroupCommand
        {
            get { return _editGroupCommand; }
        }
        public ICommand ViewEventsCommand
        {
            get { return _viewEventsCommand; }
        }
        public ICommand ViewPubCommand
        {
            get { return _viewPubCommand; }
        }

        public GroupViewModel()
        {
            // The key comes from shared navigation state, not from a constructor argument, so it
            // must be set before this view model is created.
            var ch = AppShellViewModel.GetGroup();
            this.Group = _dataService.DataServiceGroups.GetGroup(ch.keyGroup);
            // If the stored group is missing, every child view model and command stays null.
            if (this.Group == null)
                return;
            this.Group.AssignPhotoGroupLocal(false);
            SetTitle();

            
            // The messages view model is always created; its second argument is passed as null
            // here.
            Messages = new GroupMessagesViewModel(Group, null);
            
            GroupInfo = new GroupEditionViewModel(Group);
            // TypeGroup 2 uses the subscription members list; every other type uses the group
            // members list. Exactly one of the two is non-null.
            if (Group.TypeGroup == 2)
            {
                MembersSubscription = new SubscriptionMembersViewModel(Group);
                MembersGroup = null;
            }
            else
            {
                MembersGroup = new GroupMembersViewModel(Group, true);
                MembersSubscription = null;
            }
            Folders = new GroupFoldersViewModel(Group);
            
            // Must run after Group is loaded, because it reads Group.KeyMembers and the current
            // user's member entry.
            CanEditEvaluate();


            _tabSelectedCommand = new Command<string>((string p) => ChangeView(Convert.ToInt32(p)));
            
            
            _editGroupCommand = new Command(async () => await EditGroup());
            _viewEventsCommand = new Command(async () => await ViewEvents());
            _viewPubCommand = new Command(async () => await ViewPub());

            // Position 0 (messages) is shown first, after all child view models exist, because
            // ChangeView touches each of them.
            this.PositionNow = 0;
            ChangeView(PositionNow);
        }

        /// <summary>
        /// A group deleted on the server can never be edited. Otherwise the current user's member
        /// entry must be admin.
        /// </summary>
        public void CanEditEvaluate()
        {
            // Deleted groups return before the member lookup, so no member entry is read for them.
            if (this.Group.IsDeletedFromServer)
            {
                CanEdit = false;
                return;
            }
            // Checks the current user's own member entry. EditGroup does not read CanEdit; it
            // compares against GetAdminKeyUser instead, so the two admin checks can disagree.
            var adm = _dataService.DataServiceGroups.GetGroupMember(this.Group.KeyMembers, _dataService.CurrentUser.KeyUser);
            CanEdit = adm.IsAdmin;
        }
        public void SetTitle()
        {
            // With StateGroup 1 and the name "Team", the title becomes the Archive3 text followed
            // by ": Team". Any other state shows the plain name.
            if (this.Group.StateGroup == 1)
                Title = AppResources.Archive3 + ": " + this.Group.Name;
            else
                Title = this.Group.Name;
        }

        public override void UnsubcribedEvents()
        {
            // Null checks are needed because the constructor can return before any child exists,
            // and only one of the two members view models is ever created.
            Messages?.UnsubcribedEvents();
            GroupInfo?.UnsubcribedEvents();
            if (MembersGroup != null)
                MembersGroup.UnsubcribedEvents();
            if (MembersSubscription != null)
                MembersSubscription.UnsubcribedEvents();
            Folders?.UnsubcribedEvents();

            // Unsubscribes "GMChangeAdmin", although this constructor never subscribes to it.
            MessagingCenter.Unsubscribe<object, (string objDb, string objId, string op)>(this, "GMChangeAdmin");
        }

        public void ChangeView(int position)
        {
            // If the constructor returned early, the child view models are null and the resulting
            // exception is swallowed here. PositionNow keeps the new value but nothing becomes
            // visible.
            try
            {
                // PositionNow is stored even for positions outside 0 to 3, which show no tab.
                // AppShellRoutes.PageTabNow keeps the last valid tab name.
                PositionNow = position;
                switch (PositionNow)
                {
                    case 0:
                        AppShellRoutes.PageTabNow = "Messages";

                        // Each case makes exactly one child visible and hides the rest. That way
                        // only one tab's content is active at a time.
                        Messages.IsVisibleViewModel = true;
                        GroupInfo.IsVisibleViewModel = false;
                        if (MembersGroup != null)
                            MembersGroup.IsVisibleViewModel = false;
                        if (MembersSubscription != null)
                            MembersSubscription.IsVisibleViewModel = false;
                        Folders.IsVisibleViewModel = false;
                        TabChangedEvent?.Invoke(0, null);
                        break;
                    case 1:
                        AppShellRoutes.PageTabNow = "GroupInfo";

                        GroupInfo.IsVisibleViewModel = true;
                        Messages.IsVisibleViewModel = false;
                        if (MembersGroup != null)
                            MembersGroup.IsVisibleViewModel = false;
                        if (MembersSubscription != null)
                            MembersSubscription.IsVisibleViewModel = false;
                        Folders.IsVisibleViewModel = false;
                        TabChangedEvent?.Invoke(1, null);
                        break;
                    case 2:
                        AppShellRoutes.PageTabNow = "Members";

                        // On the members tab, whichever members view model was created is the one
                        // shown.
                        if (MembersGroup != null)
                            MembersGroup.IsVisibleViewModel = true;
                        if (MembersSubscription != null)
                            MembersSubscription.IsVisibleViewModel = true;
                        Messages.IsVisibleViewModel = false;
                        GroupInfo.IsVisibleViewModel = false;
                        Folders.IsVisibleViewModel = false;
                        TabChangedEvent?.Invoke(2, null);
                        break;
                    case 3:
                        AppShellRoutes.PageTabNow = "Folders";

                        Folders.IsVisibleViewModel = true;
                        Messages.IsVisibleViewModel = false;
                        GroupInfo.IsVisibleViewModel = false;
                        if (MembersGroup != null)
                            MembersGroup.IsVisibleViewModel = false;
                        if (MembersSubscription != null)
                            MembersSubscription.IsVisibleViewModel = false;
                        TabChangedEvent?.Invoke(3, null);
                        break;
                    // An out-of-range position changes no visibility flag, so the previously
                    // visible tab stays on screen.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            { }
        }


        /// <summary>
        /// The edit button's action depends on the current tab: info (1) edits the group and
        /// members (2) manages members, both only for the admin from GetAdminKeyUser. Folders (3)
        /// creates a folder. Position 0 does nothing.
        /// </summary>
        async Task EditGroup()
        {
            // True only when the group's single admin key from GetAdminKeyUser equals the current
            // user's key.
            bool isAdmin = _dataService.DataServiceGroups.GetAdminKeyUser(this.Group.KeyMembers) == _dataService.CurrentUser.KeyUser;
            if ((PositionNow == 1) && isAdmin)
            {
                AppShellViewModel.SetGroup(this.Group.IdTypeGroup, this.Group.KeyGroup, string.Empty);
                AppShellViewModel.SetCountClose(1);
                // For a TypeGroup other than 1 or 2, SetGroup and SetCountClose still run but no
                // page is opened.
                if (this.Group.TypeGroup == 1)
                    await Shell.Current.GoToAsync(nameof(GroupEditionPage));
                else if (this.Group.TypeGroup == 2)
                    await Shell.Current.GoToAsync(nameof(SubscriptionEditionPage));
            }
            else if ((PositionNow == 2) && isAdmin)
            {
                AppShellViewModel.SetGroup(this.Group.IdTypeGroup, this.Group.KeyGroup, string.Empty);
                // Stages null as the shared object parameter, replacing any object left there by
                // earlier navigation.
                AppShellViewModel.SetParameterObject(null);
                await Shell.Current.GoToAsync(nameof(GroupMembersPage));
            }
            else if (PositionNow == 3)
            {
                bool canNew = false;
                // Non-admins can create folders only when the member list is public and writing is
                // not restricted to admins. Deleted groups allow nobody.
                if (!this.Group.IsDeletedFromServer)
                {
                    if (isAdmin)
                        canNew = true;
                    else if (!this.Group.MembershipListIsPrivate && !this.Group.OnlyAdminCanWrite)
                        canNew = true;
                }

                if (canNew)
                {
                    // The limit is 20 folders: creation is refused when 20 or more already exist.
                    if (Folders != null && Folders.Folders != null && Folders.Folders.Count > 19)
                    {
                        DialogService.MessageSimple(Title, AppResources.GroupCountFolders);
                    }
                    else
                    {
                        // Stages "4" as the group type for FolderEditionPubPage, together with
                        // this group as the object. GroupParams.NewEventPublish opens the same
                        // page with "Pub" and uses SetParameterObject2 instead.
                        AppShellViewModel.SetGroup("4", string.Empty, string.Empty);
                        AppShellViewModel.SetParameterObject(this.Group);
                        await Shell.Current.GoToAsync(nameof(FolderEditionPubPage));
                    }
                }
            }
        }

        async Task ViewEvents()
        {
            try
            {
                // The events page receives this group's type and key, plus CanEdit as its bool
                // parameter. Navigation errors are swallowed.
                AppShellViewModel.SetGroup(this.Group.IdTypeGroup, this.Group.KeyGroup, string.Empty);
                AppShellViewModel.SetParameterBool(this.CanEdit);
                await Shell.Current.GoToAsync(nameof(MeetingsOfGroupPage));
            }
            catch (Exception ex)
            {
            }
        }
        async Task ViewPub()
        {
            try
            {
                // Follows the same steps as ViewEvents but opens the news page.
                AppShellViewModel.SetGroup(this.Group.IdTypeGroup, this.Group.KeyGroup, string.Empty);
                AppShellViewModel.SetParameterBool(this.CanEdit);
                await Shell.Current.GoToAsync(nameof(NewsOfGroupPage));
            }
            catch (Exception ex)
            {
            }
        }
    }
}
