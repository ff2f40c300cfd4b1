/*
 * Keeps the page, tab and theme names used by the app shell, and tracks which theme is active. The
 * page names are compared with the class name of the shell's current page, so the code can tell
 * which screen is open. ThemeNow records the last theme applied, so each Set...Theme method writes
 * the "AccentColor" application resource only when the theme actually changes. SetThisTheme
 * restores a theme from its stored name by calling the matching setter. CreateDirectory is a
 * separate file-system helper that makes sure a directory exists at a path.
 */
using System.IO;
using Xamarin.Forms;

namespace ZaltaZo
{
    public static class AppShellRoutes
    {
        // Constants for all existing routes

        public const string GeneralTheme = "GeneralTheme";
        public const string MeetingTheme = "MeetingTheme";
        public const string TaskTheme = "TaskTheme";
        public const string TaskReminderTheme = "TaskReminderTheme";
        public const string TaskAppointmentTheme = "TaskAppointmentTheme";
        public const string GroupTheme = "GroupTheme";
        public const string GroupDialog2Theme = "GroupDialog2Theme";
        public const string ChannelTheme = "ChannelTheme";

        /// <summary>
        /// GetPageNow returns the current page's class name. A comparison such as the one in
        /// IsMessagesOpen therefore matches only while a constant's value is exactly the name of
        /// the page class.
        /// </summary>
        public const string MainPage = "MainPage";

        public const string NewsPage = "NewsPage";
        public const string NewsMyPage = "NewsMyPage";
        public const string NewsOfGroupPage = "NewsOfGroupPage";

        public const string ContactsPage = "ContactsPage";
        public const string ContactsSelectPage = "ContactsSelectPage";
        public const string ContactAddPage = "ContactAddPage";
        public const string ContactSelectPage = "ContactSelectPage";

        public const string ProfilesPage = "ProfilesPage";
        public const string ProfilePage = "ProfilePage";
        public const string ProfileEditionPage = "ProfileEditionPage";
        public const string ProfileEditionContactPage = "ProfileEditionContactPage";
        public const string ProfilesSelectPage = "ProfilesSelectPage";
        public const string ProfileChangePage = "ProfileChangePage";
        public const string ProfileChangeMeetingPage = "ProfileChangeMeetingPage";
        public const string ProfileMembersPage = "ProfileMembersPage";

        public const string GroupPage = "GroupPage";
        public const string GroupEditionPage = "GroupEditionPage";
        public const string GroupMembersPage = "GroupMembersPage";
        public const string GroupInvitationPage = "GroupInvitationPage";
        public const string GroupMembersSelectPage = "GroupMembersSelectPage";

        public const string GroupDialog2EditionPage = "GroupDialog2EditionPage";
        public const string GroupDialog2Page = "GroupDialog2Page";
        public const string GroupDialog2InvitationPage = "GroupDialog2InvitationPage";

        public const string MeetingPage = "MeetingPage";
        public const string MeetingEditionPage = "MeetingEditionPage";
        public const string MeetingInvitationPage = "MeetingInvitationPage";
        public const string MeetingsOfGroupPage = "MeetingsOfGroupPage";

        public const string FolderPubPage = "FolderPubPage";
        public const string FolderItemTextPage = "FolderItemTextPage";
        public const string FolderCommentsPage = "FolderCommentsPage";
        public const string FolderEditionPubPage = "FolderEditionPubPage";

        public const string TaskEditionPage = "TaskEditionPage";
        public const string TaskPage = "TaskPage";
        public const string TaskInvitationPage = "TaskInvitationPage";

        /// <summary>
        /// InitServices navigates to these login routes using literal "//..." strings, so changing
        /// a value here does not change that navigation.
        /// </summary>
        public const string LoginInit = "LoginInit";
        public const string LoginAccounts1 = "LoginAccounts1";
        public const string LoginAccounts3 = "LoginAccounts3";
        public const string LoginAccounts4 = "LoginAccounts4";
        public const string LoginCodes1 = "LoginCodes1";
        public const string LoginCodes2 = "LoginCodes2";
        public const string Login = "Login";
        public const string LoginProfiles2 = "LoginProfiles2";

        public const string UserHelpPage = "UserHelpPage";
        public const string UserEditionPage = "UserEditionPage";
        public const string ErrorPage = "ErrorPage";
        public const string UserContratPage = "UserContratPage";

        public const string ImagePage = "ImagePage";
        public const string AudioPage = "AudioPage";
        public const string DocumentPage = "DocumentPage";
        public const string MapPage = "MapPage";
        public const string LibraryPage = "LibraryPage";
        public const string LibraryImagePelicanPage = "LibraryImagePelicanPage";
        public const string NewGroupPage = "NewGroupPage";
        public const string SyncPage = "SyncPage";

        /// <summary>
        /// The tab constants have values that differ from their names, such as "Messages".
        /// PageTabNow is compared against these values, so whatever code sets PageTabNow has to use
        /// them.
        /// </summary>
        public const string MessagesTab = "Messages";
        public const string GroupInfoTab = "GroupInfo";
        public const string MembersTab = "Members";
        public const string FoldersTab = "Folders";
        public const string MeetingInfoTab = "MeetingInfo";

        public const string MessagesMainTab = "MessagesMainTab";
        public const string GroupsMainTab = "GroupsMainTab";
        public const string MeetingsMainTab = "MeetingsMainTab";
        public const string TopicsMainTab = "TopicsMainTab";
        public const string NewsMainTab = "NewsMainTab";

        public const string AlarmsPage = "AlarmsPage";
        public const string AboutPage = "AboutPage";
        public const string PelicanHelpPage = "PelicanHelpPage";
        public const string UserPage = "UserPage";
        public const string SettingPage = "SettingPage";
        public const string SettingTokenPage = "SettingTokenPage";
        public const string LocationsPage = "LocationsPage";
        public const string CalendarPage = "CalendarPage";
        public const string ArchivePage = "ArchivePage";
        public const string FinishedPage = "FinishedPage";
        public const string Finished2Page = "Finished2Page";
        public const string PriorityPage = "PriorityPage";

        public const string IGroupSelectPage = "IGroupSelectPage";
        public const string IGroupSelectFiltersPage = "IGroupSelectFiltersPage";
        public const string IGroupsProfilePage = "IGroupsProfilePage";
        public const string UsersProfilePage = "UsersProfilePage";
        public const string RepetitionPage = "RepetitionPage";
        public const string PromptPage = "PromptPage";

        public const string TopicsPage = "TopicsPage";
        public const string TopicPage = "TopicPage";
        public const string TopicsSelectPage = "TopicsSelectPage";
        public const string TopicsMenuPage = "TopicsMenuPage";
        public const string TopicDashboardPage = "TopicDashboardPage";
        public const string TopicsPastPage = "TopicsPastPage";

        public const string RecordAudioPage = "RecordAudioPage";

        public const string SubscriptionsPage = "SubscriptionsPage";
        public const string SubscriptionEditionPage = "SubscriptionEditionPage";
        public const string SubscriptionInvitationPage = "SubscriptionInvitationPage";
        public const string SubscriptionPage = "SubscriptionPage";
        public const string SubscriptionJoinPage = "SubscriptionJoinPage";
        public const string SubscriptionMeetingEditionPage = "SubscriptionMeetingEditionPage";
        public const string SubscriptionMeetingPage = "SubscriptionMeetingPage";
        public const string SubscriptionMeetingInvitationPage = "SubscriptionMeetingInvitationPage";
        public const string SubscriptionPublicViewPage = "SubscriptionPublicViewPage";

        public const string AdminPage = "AdminPage";

        // get the page now name by Shell

        public static string GetPageNow() => Shell.Current is not null && Shell.Current.CurrentPage is not null ? Shell.Current.CurrentPage.GetType().Name : string.Empty;

        /// <summary>
        /// Casts the current page's BindingContext directly. A null context gives null, but a
        /// context that does not implement IPageViewModel throws InvalidCastException.
        /// </summary>
        public static IPageViewModel? GetPageNowBindingContext() => Shell.Current.CurrentPage is not null ? (IPageViewModel?)Shell.Current.CurrentPage.BindingContext : null;

        /// <summary>
        /// Plain static storage with no change notification, so bindings are not updated when the
        /// tab changes. Its only consumer shown here is IsMessagesOpen.
        /// </summary>
        private static string _pageTabNow = string.Empty;
        public static string PageTabNow
        {
            get => _pageTabNow;
            set { _pageTabNow = value; }
        }

        /// <summary>
        /// Starts at GeneralTheme. Because of that, the first SetGeneralTheme call writes nothing,
        /// and the general accent colour has to come from the resources the app starts with.
        /// </summary>
        public static string ThemeNow { get; set; } = GeneralTheme;

        /// <summary>
        /// Every Set...Theme method follows the same steps: compare with ThemeNow, copy the named
        /// colour into the application-wide "AccentColor" resource, then record the new theme.
        /// Skipping the write when the theme is already applied avoids replacing the resource
        /// again. The "!" operator only silences the nullable warning, so Application.Current must
        /// exist.
        /// </summary>
        public static void SetGroupTheme()
        {
            if (ThemeNow.Equals(GroupTheme) == false)
            {
                Application.Current!.Resources["AccentColor"] = ResourceHelper.FindResource<Color>("ColorGroup");
                ThemeNow = GroupTheme;
            }
        }

        /// <summary>
        /// Same compare-write-record steps, using the "ColorChannel" colour.
        /// </summary>
        public static void SetChannelTheme()
        {
            if (ThemeNow.Equals(ChannelTheme) == false)
            {
                Application.Current!.Resources["AccentColor"] = ResourceHelper.FindResource<Color>("ColorChannel");
                ThemeNow = ChannelTheme;
            }
        }

        /// <summary>
        /// Same steps, using the "ColorGroupDialog2" colour.
        /// </summary>
        public static void SetGroupDialog2Theme()
        {
            if (ThemeNow.Equals(GroupDialog2Theme) == false)
            {
                Application.Current!.Resources["AccentColor"] = ResourceHelper.FindResource<Color>("ColorGroupDialog2");
                ThemeNow = GroupDialog2Theme;
            }
        }

        /// <summary>
        /// Same steps, using the "ColorMeeting" colour.
        /// </summary>
        public static void SetMeetingTheme()
        {
            if (ThemeNow.Equals(MeetingTheme) == false)
            {
                Application.Current!.Resources["AccentColor"] = ResourceHelper.FindResource<Color>("ColorMeeting");
                ThemeNow = MeetingTheme;
            }
        }

        /// <summary>
        /// Each of the three workflow types has its own theme name and colour key, so switching
        /// between an appointment and a reminder rewrites the accent colour. An enum value that is
        /// not listed leaves both ThemeNow and the resource unchanged.
        /// </summary>
        public static void SetTaskTheme(TaskTypeWFEnum typeWF)
        {
            switch (typeWF)
            {
                case TaskTypeWFEnum.Appointment:
                    if (ThemeNow.Equals(TaskAppointmentTheme) == false)
                    {
                        Application.Current!.Resources["AccentColor"] = ResourceHelper.FindResource<Color>("ColorTaskAppointment");
                        ThemeNow = TaskAppointmentTheme;
                    }
                    break;
                case TaskTypeWFEnum.SimpleTask:
                    if (ThemeNow.Equals(TaskTheme) == false)
                    {
                        Application.Current!.Resources["AccentColor"] = ResourceHelper.FindResource<Color>("ColorTask");
                        ThemeNow = TaskTheme;
                    }
                    break;
                case TaskTypeWFEnum.Reminder:
                    if (ThemeNow.Equals(TaskReminderTheme) == false)
                    {
                        Application.Current!.Resources["AccentColor"] = ResourceHelper.FindResource<Color>("ColorTaskReminder");
                        ThemeNow = TaskReminderTheme;
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns the accent to "ColorGeneral" after any other theme has been applied.
        /// </summary>
        public static void SetGeneralTheme()
        {
            if (ThemeNow.Equals(GeneralTheme) == false)
            {
                Application.Current!.Resources["AccentColor"] = ResourceHelper.FindResource<Color>("ColorGeneral");
                ThemeNow = GeneralTheme;
            }
        }

        /// <summary>
        /// Maps a stored theme name back to its setter. The task names are converted back to the
        /// enum so SetTaskTheme picks the colour. For example, "TaskReminderTheme" leads to
        /// SetTaskTheme(Reminder), which writes "ColorTaskReminder". An empty or unknown string
        /// matches no branch and changes nothing.
        /// </summary>
        public static void SetThisTheme(string theme)
        {
            if (theme == GeneralTheme)
            {
                SetGeneralTheme();
            }
            else if (theme == GroupTheme)
            {
                SetGroupTheme();
            }
            else if (theme == GroupDialog2Theme)
            {
                SetGroupDialog2Theme();
            }
            else if (theme == MeetingTheme)
            {
                SetMeetingTheme();
            }
            else if (theme == TaskAppointmentTheme)
            {
                SetTaskTheme(TaskTypeWFEnum.Appointment);
            }
            else if (theme == TaskReminderTheme)
            {
                SetTaskTheme(TaskTypeWFEnum.Reminder);
            }
            else if (theme == TaskTheme)
            {
                SetTaskTheme(TaskTypeWFEnum.SimpleTask);
            }
            else if (theme == ChannelTheme)
            {
                SetChannelTheme();
            }
        }

        /// <summary>
        /// Leaves an existing directory untouched. If a plain file occupies the path, that file is
        /// deleted first, because Directory.CreateDirectory throws IOException when a file already
        /// has that name. Missing parent directories are created by Directory.CreateDirectory
        /// itself.
        /// </summary>
        public static void CreateDirectory(string directoryPath)
        {
            // Check if the path exists as a directory
            if (!Directory.Exists(directoryPath))
            {
                // Check if the path exists as a file
                if (File.Exists(directoryPath))
                {
                    // Delete the existing file
                    File.Delete(directoryPath);
                }

                // Create the directory
                Directory.CreateDirectory(directoryPath);
            }
        }

    }
}
