/*
 * Hosts the app's Shell navigation: the constructor creates the view model, makes it the binding
 * context and registers named routes so that GoToAsync with a route string can create the matching
 * page type. On the first navigation event the view model's asynchronous initialization runs once,
 * guarded by IsFirstTime, and any exception from that step is shown in a dialog instead of
 * escaping. The settings handler closes the flyout and then navigates through one of the
 * registered routes.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace ZaltaZo
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Created once in the constructor and used both as the binding context and as the target
        /// of the one-time initialization in OnNavigated.
        /// </summary>
        private AppShellViewModel _vm;

        /// <summary>
        /// Starts true and is public and settable, so setting it back to true from outside makes
        /// the next navigation run InitializeAsync again.
        /// </summary>
        public bool IsFirstTime { get; set; } = true;

        public AppShell()
        {
            // Builds the XAML-defined shell content first, then the view model is attached so the
            // XAML bindings resolve against it.
            InitializeComponent();
            _vm = new AppShellViewModel();
            BindingContext = _vm;

            // les pages ne sont pas la racine, il faut enregitrer la route pour les chercher
            Routing.RegisterRoute("SettingPage", typeof(SettingPage));
            Routing.RegisterRoute("SettingTokenPage", typeof(SettingTokenPage));
            Routing.RegisterRoute("GroupPage", typeof(GroupPage));
            Routing.RegisterRoute("ProfilePage", typeof(ProfilePage));
            Routing.RegisterRoute("ProfileEditionPage", typeof(ProfileEditionPage));
            Routing.RegisterRoute("ProfileEditionContactPage", typeof(ProfileEditionContactPage));
            // The route name differs from the page class here: callers must navigate with
            // "ProfilesSelectPage" to get a ProfilesPage, not with the class name.
            Routing.RegisterRoute("ProfilesSelectPage", typeof(ProfilesPage));
            Routing.RegisterRoute("ProfileChangePage", typeof(ProfileChangePage));
            Routing.RegisterRoute("ProfileChangeMeetingPage", typeof(ProfileChangeMeetingPage));
            Routing.RegisterRoute("ProfileMembersPage", typeof(ProfileMembersPage));
            Routing.RegisterRoute("ContactAddPage", typeof(ContactAddPage));
            // Same pattern: the route "ContactsSelectPage" creates a ContactsPage, while
            // "ContactSelectPage" on the next line is a separate page type.
            Routing.RegisterRoute("ContactsSelectPage", typeof(ContactsPage));
            Routing.RegisterRoute("ContactSelectPage", typeof(ContactSelectPage));
            Routing.RegisterRoute("ImagePage", typeof(ImagePage));
            Routing.RegisterRoute("AudioPage", typeof(AudioPage));
            Routing.RegisterRoute("DocumentPage", typeof(DocumentPage));
            Routing.RegisterRoute("MapPage", typeof(MapPage));
            Routing.RegisterRoute("GroupEditionPage", typeof(GroupEditionPage));
            Routing.RegisterRoute("GroupMembersPage", typeof(GroupMembersPage));
            Routing.RegisterRoute("GroupMembersSelectPage", typeof(GroupMembersSelectPage));
            Routing.RegisterRoute("GroupInvitationPage", typeof(GroupInvitationPage));
            Routing.RegisterRoute("GroupDialog2EditionPage", typeof(GroupDialog2EditionPage));
            Routing.RegisterRoute("GroupDialog2InvitationPage", typeof(GroupDialog2InvitationPage));
            Routing.RegisterRoute("GroupDialog2Page", typeof(GroupDialog2Page));
            Routing.RegisterRoute("MeetingEditionPage", typeof(MeetingEditionPage));
            Routing.RegisterRoute("MeetingPage", typeof(MeetingPage));
            Routing.RegisterRoute("MeetingInvitationPage", typeof(MeetingInvitationPage));
            Routing.RegisterRoute("FolderPubPage", typeof(FolderPubPage));
            Routing.RegisterRoute("FolderItemTextPage", typeof(FolderItemTextPage));
            Routing.RegisterRoute("FolderCommentsPage", typeof(FolderCommentsPage));
            Routing.RegisterRoute("FolderEditionPubPage", typeof(FolderEditionPubPage));
            Routing.RegisterRoute("SyncPage", typeof(SyncPage));
            Routing.RegisterRoute("TaskEditionPage", typeof(TaskEditionPage));
            Routing.RegisterRoute("TaskInvitationPage", typeof(TaskInvitationPage));
            Routing.RegisterRoute("TaskPage", typeof(TaskPage));
            Routing.RegisterRoute("AlarmsPage", typeof(AlarmsPage));
            Routing.RegisterRoute("CalendarPage", typeof(CalendarPage));
            Routing.RegisterRoute("IGroupSelectPage", typeof(IGroupSelectPage));
            Routing.RegisterRoute("IGroupSelectFiltersPage", typeof(IGroupSelectFiltersPage));
            Routing.RegisterRoute("IGroupsProfilePage", typeof(IGroupsProfilePage));
            Routing.RegisterRoute("UsersProfilePage", typeof(UsersProfilePage));
            Routing.RegisterRoute("NewGroupPage", typeof(NewGroupPage));
            Routing.RegisterRoute("RepetitionPage", typeof(RepetitionPage));
            Routing.RegisterRoute("PromptPage", typeof(PromptPage));
            Routing.RegisterRoute("TopicsSelectPage", typeof(TopicsSelectPage));
            Routing.RegisterRoute("TopicPage", typeof(TopicPage));
            Routing.RegisterRoute("TopicDashboardPage", typeof(TopicDashboardPage));
            Routing.RegisterRoute("UserContratPage", typeof(UserContratPage));

            Routing.RegisterRoute("RecordAudioPage", typeof(RecordAudioPage));

            Routing.RegisterRoute("SubscriptionEditionPage", typeof(SubscriptionEditionPage));
            Routing.RegisterRoute("SubscriptionInvitationPage", typeof(SubscriptionInvitationPage));
            Routing.RegisterRoute("SubscriptionPage", typeof(SubscriptionPage));
            Routing.RegisterRoute("SubscriptionJoinPage", typeof(SubscriptionJoinPage));
            Routing.RegisterRoute("SubscriptionMeetingEditionPage", typeof(SubscriptionMeetingEditionPage));
            Routing.RegisterRoute("SubscriptionMeetingPage", typeof(SubscriptionMeetingPage));
            Routing.RegisterRoute("SubscriptionMeetingInvitationPage", typeof(SubscriptionMeetingInvitationPage));
            Routing.RegisterRoute("AdminPage", typeof(AdminPage));
            Routing.RegisterRoute("UserHelpPage", typeof(UserHelpPage));

            Routing.RegisterRoute("UserEditionPage", typeof(UserEditionPage));
            Routing.RegisterRoute("SubscriptionPublicViewPage", typeof(SubscriptionPublicViewPage));
            Routing.RegisterRoute("LibraryPage", typeof(LibraryPage));
            Routing.RegisterRoute("LibraryImagePelicanPage", typeof(LibraryImagePelicanPage));
            Routing.RegisterRoute("MeetingsOfGroupPage", typeof(MeetingsOfGroupPage));
            Routing.RegisterRoute("NewsOfGroupPage", typeof(NewsOfGroupPage));
        }
        /// <summary>
        /// Because this override is async void, an exception after the await cannot be observed by
        /// the caller, so the try/catch below is the only place where failures from base navigation
        /// or initialization are handled.
        /// </summary>
        protected override async void OnNavigated(ShellNavigatedEventArgs args)
        {
            try
            {
                base.OnNavigated(args);

                if (IsFirstTime)
                {
                    // The flag is cleared before awaiting, so a second navigation event raised
                    // while InitializeAsync is still running does not start another
                    // initialization; it also means a failed initialization is not retried on
                    // later navigations.
                    IsFirstTime = false;
                    await _vm.InitializeAsync();
                }
            }
            catch (Exception ex)
            {
                // Shows the raw exception message under the localized error title and lets the app
                // continue on the page it reached.
                DialogService.MessageSimple(AppResources.ErrorTitle, ex.Message);
            }
        }

        private async void Setting_Clicked(object sender, EventArgs e)
        {
            // Closes the flyout before navigating so the menu does not stay open over the settings
            // page being pushed.
            Shell.Current.FlyoutIsPresented = false;
            // A relative route like this is pushed onto the current navigation stack, and it
            // resolves only because "SettingPage" was registered in the constructor.
            await Shell.Current.GoToAsync("SettingPage"); 
        }
    }
}
