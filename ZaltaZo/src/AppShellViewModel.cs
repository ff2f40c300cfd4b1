/*
 * Builds the app-wide services at startup, chooses the first screen, and passes values between
 * pages through the shell. InitializeAsync acts only when the database file exists: it builds the
 * services, runs the version check, then calls InitServices. InitServices rebuilds the services,
 * sets the flyout visibility flags, and routes by login step. For a logged-in user it opens the
 * main page, connects, and starts a recurring timer. The static Set/Get pairs reach the
 * AppShellViewModel that is Shell.Current's binding context. Most Get methods reset their slot
 * after reading, so one page can hand a value to the next exactly once.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using ZaltaZo.Resx;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class AppShellViewModel : ObservableObject
    {
        public const string NAME_BLOB_GROUPS = "meetingsgroups";
        public const string NAME_BLOB_USER = "meetings";
        public const string NAME_BLOB_SUPPORT = "meetingssupport";
        public const string NAME_BLOB_MESSAGES = "meetingsmessages";
        public const string USER_ADMIN = "u5";



        /// <summary>
        /// Unlike most slots here, GetWithCheck does not reset this value after reading it.
        /// </summary>
        bool _withCheck = false;

        public static bool IsBackup { get; set; } = false;

        public static string IPSIGNALR = "app-service.example";
        public static bool IPSIGNALRSECURE = true;
        public static string URL = "https://app-service.example/";

        /// <summary>
        /// These stay null until InitDB runs. Each InitDB call replaces all three with new
        /// instances.
        /// </summary>
        public static GlobalService? GlobalServiceInstance { get; private set; } = null;
        public static IDataService? DatabaseInstance { get; private set; } = null;
        public static IDataREST? ServicesRESTInstance { get; private set; } = null;

        /// <summary>
        /// Each parameter slot is read once: its Get method returns the value and resets the slot
        /// to null, false or empty.
        /// </summary>
        object? _parameterObjectShell { get; set; } = null;
        object? _parameterObjectShell2 { get; set; } = null;

        object? _parameterParentPageShell { get; set; } = null;

        public string _parameterShell { get; set; } = string.Empty;
        public string _parameterShell2 { get; set; } = string.Empty;
        bool _parameterBoolShell { get; set; } = false;
        bool _parameterBoolShell2 { get; set; } = false;

        DateTime? _parameterDateTime { get; set; } = null;

        /// <summary>
        /// There are two copies of the group: this set, which GetGroup consumes, and the peek set
        /// below, which stays until the next SetGroup call.
        /// </summary>
        string _keyGroup = string.Empty;
        string _idTypeGroup { get; set; } = string.Empty;
        string _idSubType { get; set; } = string.Empty;

        string _peekKeyGroup = string.Empty;
        string _peekIdTypeGroup { get; set; } = string.Empty;
        string _peekIdSubType { get; set; } = string.Empty;

        string _keyObject = string.Empty;
        /// <summary>
        /// The default is 1, and GetCountClose resets it to 1 after each read.
        /// </summary>
        int _countClose = 1;

        /// <summary>
        /// Keeps a reference to the alarms timer. A System.Threading.Timer that nothing references
        /// can be garbage collected and stop firing.
        /// </summary>
        Timer? _alarmsTimer;

        public MainViewModel? MainVM { get; set; }

        /// <summary>
        /// These defaults apply whenever the stored PageExtra setting matches neither the topics id
        /// nor the news id.
        /// </summary>
        public bool IsVisibleTopics { get; private set; } = true;
        public bool IsVisibleNews { get; private set; } = false;

        public AppShellViewModel()
        {
        }

        /// <summary>
        /// The data service is created first because both the REST service and GlobalService are
        /// built on it. Both services are registered as DependencyService singletons so other code
        /// resolves these same instances.
        /// </summary>
        public static void InitDB()
        {
            DatabaseInstance = new DataService();
            ServicesRESTInstance = new DataREST(URL, DatabaseInstance);

            DependencyService.RegisterSingleton<IDataService>(DatabaseInstance);
            DependencyService.RegisterSingleton<IDataREST>(ServicesRESTInstance);

            GlobalServiceInstance = new GlobalService(ServicesRESTInstance, DatabaseInstance);
        }

        /// <summary>
        /// Runs after InitializeAsync's version check. Its order is: services, flyout visibility,
        /// then navigation according to where the user stands in the login flow.
        /// </summary>
        public async Task InitServices()
        {
            InitDB();

            // When the extra page is the topics id, the Topics item is hidden and News is shown.
            // The news id does the reverse.
            if (DatabaseInstance.Settings.PageExtra == PageEnum.GetTopicsId())
            {
                IsVisibleTopics = false;
                IsVisibleNews = true;
            }
            else if (DatabaseInstance.Settings.PageExtra == PageEnum.GetNewsId())
            {
                IsVisibleTopics = true;
                IsVisibleNews = false;
            }
            // The flyout binds both, so it is told of the choice.
            NotifyPropertyChanged(nameof(IsVisibleTopics));
            NotifyPropertyChanged(nameof(IsVisibleNews));

            // A user who is not yet valid is sent back to the login screen for their step. Steps 4
            // and 5 both go to LoginCodes1, and any step not listed goes to LoginInit.
            User? user = DatabaseInstance.GetUserNotValid();

            if (user is not null)
            {
                if (user.IsLoginStep == 2)
                {
                    await Shell.Current.GoToAsync("//LoginAccounts1");
                }
                else if (user.IsLoginStep == 3)
                {
                    await Shell.Current.GoToAsync("//LoginProfiles2");
                }
                else if (user.IsLoginStep == 4)
                {
                    await Shell.Current.GoToAsync("//LoginCodes1");
                }
                else if (user.IsLoginStep == 5)
                {
                    await Shell.Current.GoToAsync("//LoginCodes1");
                }
                else if (user.IsLoginStep == 9)
                {
                    await Shell.Current.GoToAsync("//LoginAccounts3");
                }
                else if (user.IsLoginStep == 10)
                {
                    await Shell.Current.GoToAsync("//LoginAccounts4");
                }
                else
                {
                    await Shell.Current.GoToAsync("//LoginInit");
                }
            }
            else
            {
                // With no pending user, the decision rests on the current user: none leads to
                // LoginInit, step 6 leads to LoginCodes2, and any other step reaches the main
                // page.
                if (DatabaseInstance.CurrentUser == null)
                {
                    await Shell.Current.GoToAsync("//LoginInit");
                }
                else if (DatabaseInstance.CurrentUser.IsLoginStep == 6)
                {
                    await Shell.Current.GoToAsync("//LoginCodes2");
                }
                else
                {
                    await Shell.Current.GoToAsync("//MainPage");
                    // The connection is made only after navigating to the main page. The alarm
                    // timer starts only in this branch, so users still in the login flow get no
                    // periodic processing.
                    await GlobalServiceInstance.Connect();

                    ProcessControl();
                }
            }

        }

        /// <summary>
        /// Runs ProcessAlarmsAndStates first 2 minutes after the call and then every 5 minutes. The
        /// callback runs on a thread-pool thread, not the UI thread.
        /// </summary>
        void ProcessControl()
        {
            // Set the interval duration (5 minutes)
            TimeSpan intervalDuration = TimeSpan.FromMinutes(5);
            // Waits 2 minutes before the first run.
            TimeSpan dueTime = TimeSpan.FromMinutes(2);

            // Define the callback method that will be invoked when the timer elapses
            TimerCallback timerCallback = async (state) =>
            {
                await ServicesRESTInstance.ProcessAlarmsAndStates();
            };

            // Create a timer object with the callback method and interval duration
            _alarmsTimer = new Timer(timerCallback, null, dueTime, intervalDuration);
        }


        /// <summary>
        /// Does nothing when no database file exists. A failure inside the version check or
        /// InitServices stores its message with SetParameterTxt and opens ErrorPage, which can read
        /// it. Any other failure, including navigating to ErrorPage, shows a dialog with error code
        /// "2".
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                if (File.Exists(DataService.GetDBPath()))
                {
                    try
                    {
                        VersionsService versionsService = new VersionsService();

                        // The migrations that ask the server (step 27) need the services;
                        // InitServices makes them again on the migrated database.
                        InitDB();
                        await versionsService.IsVersionOK();

                        await InitServices();
                    }
                    catch (Exception ex1)
                    {
                        SetParameterTxt(ex1.Message);
                        await Shell.Current.GoToAsync("//ErrorPage");
                    }
                }
            }
            catch (Exception ex)
            {
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "2"));
            }
        }

        /// <summary>
        /// Every accessor here casts the shell's BindingContext. A null context makes Set a no-op
        /// and Get return the default, while a context of another type makes the cast throw.
        /// </summary>
        public static void SetParameterObject(object obj)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._parameterObjectShell = obj;
            }
        }

        /// <summary>
        /// Read-once: after SetParameterObject(x), the first call returns x and the next returns
        /// null.
        /// </summary>
        public static object? GetParameterObject()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                object? result = shell._parameterObjectShell;
                shell._parameterObjectShell = null;

                return result;
            }

            return null;
        }

        /// <summary>
        /// A second object slot, separate from the first, so a page can receive two objects at
        /// once.
        /// </summary>
        public static void SetParameterObject2(object? obj)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._parameterObjectShell2 = obj;
            }
        }

        /// <summary>
        /// Read-once, like GetParameterObject.
        /// </summary>
        public static object? GetParameterObject2()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                object? result = shell._parameterObjectShell2;
                shell._parameterObjectShell2 = null;
                return result;
            }

            return null;
        }


        /// <summary>
        /// Stores the parent-page object until the next GetParameterParentPage call.
        /// </summary>
        public static void SetParameterParentPage(object? obj)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._parameterParentPageShell = obj;
            }
        }

        /// <summary>
        /// Returns the parent page once, then clears the slot to null.
        /// </summary>
        public static object? GetParameterParentPage()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                object? result = shell._parameterParentPageShell;
                shell._parameterParentPageShell = null;
                return result;
            }

            return null;
        }


        #region SaveParameter

        /// <summary>
        /// Stores the flag until GetParameterBool reads it.
        /// </summary>
        public static void SetParameterBool(bool b)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._parameterBoolShell = b;
            }
        }

        /// <summary>
        /// Resets to false after reading, so "never set", "set to false" and "already read" all
        /// return false.
        /// </summary>
        public static bool GetParameterBool()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                bool result = shell._parameterBoolShell;
                shell._parameterBoolShell = false;

                return result;
            }

            return false;
        }



        /// <summary>
        /// A second flag slot, independent of the first.
        /// </summary>
        public static void SetParameterBool2(bool b)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._parameterBoolShell2 = b;
            }
        }
        /// <summary>
        /// Read-once; returns false when the slot is unset or was already read.
        /// </summary>
        public static bool GetParameterBool2()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                bool result = shell._parameterBoolShell2;
                shell._parameterBoolShell2 = false;
                return result;
            }

            return false;
        }

        /// <summary>
        /// InitializeAsync uses this slot to pass an exception message to ErrorPage.
        /// </summary>
        public static void SetParameterTxt(string txt)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._parameterShell = txt;
            }
        }

        /// <summary>
        /// Resets to the empty string after reading.
        /// </summary>
        public static string GetParameterTxt()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                string? result = shell._parameterShell;
                shell._parameterShell = string.Empty;

                return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// A second text slot, independent of the first.
        /// </summary>
        public static void SetParameterTxt2(string txt)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._parameterShell2 = txt;
            }
        }

        /// <summary>
        /// Read-once; returns an empty string when the slot is unset or was already read.
        /// </summary>
        public static string GetParameterTxt2()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                string? result = shell._parameterShell2;
                shell._parameterShell2 = string.Empty;

                return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// Stores the date, or null, until GetParameterDateTime reads it.
        /// </summary>
        public static void SetParameterDateTime(DateTime? dateTime)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._parameterDateTime = dateTime;
            }
        }

        /// <summary>
        /// Resets to null after reading, so a stored null and "nothing stored" look the same.
        /// </summary>
        public static DateTime? GetParameterDateTime()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                DateTime? result = shell._parameterDateTime;
                shell._parameterDateTime = null;

                return result;
            }

            return null;
        }

        /// <summary>
        /// Writes the group to both sets. GetGroup consumes the first set, and the second set
        /// remains for PeekGroup.
        /// </summary>
        public static void SetGroup(string idTypeGroup, string keyGroup = "", string idSubType = "")
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._idTypeGroup = idTypeGroup;
                shell._keyGroup = keyGroup;
                shell._idSubType = idSubType;

                // The peek copy is what IsMessagesOpen compares, through PeekGroup's second item
                // (the key), so it still works after a page has consumed the group with GetGroup.
                shell._peekIdTypeGroup = idTypeGroup;
                shell._peekKeyGroup = keyGroup;
                shell._peekIdSubType = idSubType;
            }
        }

        /// <summary>
        /// The first call after SetGroup returns the three values and clears them, and a second
        /// call returns three empty strings. The peek set is left unchanged.
        /// </summary>
        public static (string idTypeGroup, string keyGroup, string idSubType) GetGroup()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                string result1 = shell._idTypeGroup;
                string result2 = shell._keyGroup;
                string result3 = shell._idSubType;

                shell._idTypeGroup = string.Empty;
                shell._keyGroup = string.Empty;
                shell._idSubType = string.Empty;

                return (result1, result2, result3);
            }

            return (string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Reads the peek set without clearing it.
        /// </summary>
        static (string, string, string) PeekGroup()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                return (shell._peekIdTypeGroup, shell._peekKeyGroup, shell._peekIdSubType);
            }

            return (string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Stores the key until GetKeyObject reads it.
        /// </summary>
        public static void SetKeyObject(string key)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._keyObject = key;
            }
        }

        /// <summary>
        /// Returns the stored key once, then resets it to the empty string.
        /// </summary>
        public static string GetKeyObject()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                string result = shell._keyObject;
                shell._keyObject = string.Empty;
                return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// Window size as stored by the setters below. The height already has the platform margin
        /// subtracted.
        /// </summary>
        private double _heightWindow = 0;
        private double _widthWindow = 0;

        /// <summary>
        /// The setter subtracts 100 on iOS and 20 on other platforms, and the getter returns that
        /// adjusted value. For example, setting 800 on Android makes HeightWindow return 780.
        /// Without a shell, a set is ignored and a get returns 0.
        /// </summary>
        public static double HeightWindow
        {
            get
            {
                AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

                if (shell is not null)
                {
                    return shell._heightWindow;
                }

                return 0;
            }

            set
            {
                AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

                if (shell is not null)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        shell._heightWindow = value - 100;
                    }
                    else
                    {
                        shell._heightWindow = value - 20;
                    }
                }
            }
        }

        /// <summary>
        /// The width is stored unchanged, with no platform margin.
        /// </summary>
        public static double WidthWindow
        {
            get
            {
                AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

                if (shell is not null)
                {
                    return shell._widthWindow;
                }

                return 0;
            }

            set
            {
                AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

                if (shell is not null)
                {
                    shell._widthWindow = value;
                }
            }
        }

        /// <summary>
        /// Two thirds of the height left after taking 85 away. With HeightWindow 780: (780 - 85) *
        /// 2 / 3 = 463.33.
        /// </summary>
        public static double HeightImageFolder
        {
            get
            {
                double height = (HeightWindow - 85) * 2 / 3;

                return height;
            }
        }

        /// <summary>
        /// The other third, so that HeightImageFolder and HeightImageText together equal
        /// HeightWindow - 85. With 780: 695 / 3 = 231.67.
        /// </summary>
        public static double HeightImageText
        {
            get
            {
                double height = (HeightWindow - 85) / 3;

                return height;
            }
        }

        #endregion

        /// <summary>
        /// Does nothing before InitDB has created GlobalServiceInstance.
        /// </summary>
        public static async Task Connect()
        {
            if (GlobalServiceInstance is not null)
            {
                await GlobalServiceInstance.Connect();
            }
        }

        #region Messages

        /// <summary>
        /// Returns true only when one of the group, meeting, task or GroupDialog2 pages shows its
        /// Messages tab, or FolderCommentsPage is open whatever the tab, and the peeked group key
        /// equals keyGroup. For example, GroupPage with tab "Messages", peeked key "g1" and
        /// keyGroup "g1" gives true, while the same case with tab "Members" gives false.
        /// </summary>
        public static bool IsMessagesOpen(string keyGroup)
        {
            string pageType = AppShellRoutes.GetPageNow();

            if (string.IsNullOrEmpty(pageType) == false)
            {
                if (((pageType == AppShellRoutes.GroupPage) && (AppShellRoutes.PageTabNow == AppShellRoutes.MessagesTab))
                    || ((pageType == AppShellRoutes.MeetingPage) && (AppShellRoutes.PageTabNow == AppShellRoutes.MessagesTab))
                    || ((pageType == AppShellRoutes.TaskPage) && (AppShellRoutes.PageTabNow == AppShellRoutes.MessagesTab))
                    || ((pageType == AppShellRoutes.GroupDialog2Page) && (AppShellRoutes.PageTabNow == AppShellRoutes.MessagesTab))
                    || (pageType == AppShellRoutes.FolderCommentsPage))
                {
                    if (PeekGroup().Item2 == keyGroup)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Does not contact the server itself. It inserts a "REGISTER_TOKEN" POST operation, keyed
        /// under "GENERAL", into the local database. Before InitDB it does nothing, and any
        /// exception is stored under code "69" instead of being thrown.
        /// </summary>
        public static void RegisterToken()
        {
            try
            {
                if (ServicesRESTInstance is not null)
                {
                    if (DatabaseInstance is not null)
                    {
                        OperationToSend op = new OperationToSend();
                        op.ObjectName = "REGISTER_TOKEN";
                        op.TypeOperation = "POST";
                        op.SetKey("GENERAL", DatabaseInstance);

                        DatabaseInstance.Insert(op);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DatabaseInstance is not null)
                {
                    DatabaseInstance.AddException("69", ex.Message);
                }
            }
        }

        /// <summary>
        /// Stores a count that GetCountClose returns once.
        /// </summary>
        public static void SetCountClose(int count)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._countClose = count;
            }
        }

        /// <summary>
        /// The default and the value after reading are both 1, so a missing shell and an unset
        /// count look the same.
        /// </summary>
        public static int GetCountClose()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                int result = shell._countClose;
                shell._countClose = 1;

                return result;
            }

            return 1;
        }


        /// <summary>
        /// Keeps the main view model on the shell. Unlike the parameter slots, reading it does not
        /// clear it.
        /// </summary>
        public static void SetMainVM(MainViewModel main)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell.MainVM = main;
            }
        }

        /// <summary>
        /// Returns null when there is no shell or when SetMainVM has not been called yet.
        /// </summary>
        public static MainViewModel? GetMainVM()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                return shell.MainVM;
            }

            return null;
        }

        /// <summary>
        /// Stores the check flag on the shell.
        /// </summary>
        public static void SetWithCheck(bool with)
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                shell._withCheck = with;
            }
        }

        /// <summary>
        /// Not reset after reading, so the flag stays until the next SetWithCheck call.
        /// </summary>
        public static bool GetWithCheck()
        {
            AppShellViewModel? shell = (AppShellViewModel?)Shell.Current.BindingContext;

            if (shell is not null)
            {
                return shell._withCheck;
            }

            return false;
        }
    }
}
