/*
 * Connects the local database to the REST server for login, registration, device-token
 * registration, profile and group lookups, and two-way sync. Changes made on the device are queued
 * as OperationToSend rows, which SyncAllLocalAsync posts one at a time. SyncAllAsync then fetches
 * server operations and applies them in three phases through four sync helpers that share the same
 * database: phase 1 prepares (it may fetch profiles), phase 2 writes inside a transaction, and
 * phase 3 reports whether the screen needs a refresh. The IsBusy flag is shared by every sync
 * entry point: callers poll it once a second, set it, and clear it in finally blocks so that runs
 * do not overlap. ProcessAlarms turns stored alarms and daily checks into automatic messages in
 * two steps.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using Plugin.FirebasePushNotification;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Derives from ObservableObject so that changes to IsBusy raise property-change notifications.
    /// Most server calls go through the shared HttpClientService and turn error codes into
    /// localized text with ServerErrors.GetTextError.
    /// </summary>
    public class DataREST : ObservableObject, IDataREST
    {
        /// <summary>
        /// Message name published through MessagingCenter by RegisterPhoneAsync once the server has
        /// accepted a new platform and token. Subscribers must use this exact string.
        /// </summary>
        public const string SEND_NEW_TOKEN = "SEND_NEW_TOKEN";

        private HttpClientService _httpClient;
        /// <summary>
        /// A plain flag, not a lock. Sync entry points poll it with Task.Delay loops and set it
        /// themselves. Code that already holds it must pass mainThread true to SyncAllLocalAsync so
        /// that it does not wait on its own flag.
        /// </summary>
        private bool _isBusy;
        private IDataService _database;
        private ServerErrors _serverErrors;
        /// <summary>
        /// The four helpers are built over the same database. Before each batch of server
        /// operations, InitProcess is called on all four. ProcessOperation1Async, 2Async and 3Async
        /// then dispatch to them by the operation's ObjectName.
        /// </summary>
        private DataRESTSyncGroup _syncGroup;
        private DataRESTSyncGroupMember _syncGroupMember;
        private DataRESTSyncMessage _syncMessage;
        private DataRESTSyncUserProfile _syncUserProfile;

        /// <summary>
        /// SetPropertyInterface stores the value and raises the change notification for IsBusy.
        /// </summary>
        public bool IsBusy { get => _isBusy; set => SetPropertyInterface(ref _isBusy, value, nameof(IsBusy)); }

        /// <summary>
        /// True only when Xamarin.Essentials reports NetworkAccess.Internet. Local-only,
        /// constrained or unknown access counts as no internet, and the sync methods return early
        /// in that case.
        /// </summary>
        public static bool InternetAvailable { get => Connectivity.NetworkAccess == NetworkAccess.Internet; }

        /// <summary>
        /// Exposes the same HttpClientService instance this class uses, so other callers share its
        /// base URL and database.
        /// </summary>
        public HttpClientService HttpClient { get => _httpClient; }

        /// <summary>
        /// The HTTP client gets the same database as this class. The error texts must be filled
        /// before any request is answered. The sync helpers must exist before ProcessAlarms runs,
        /// since nothing else sets them.
        /// </summary>
        public DataREST(string urlServiceREST, IDataService db)
        {
            _httpClient = new HttpClientService(urlServiceREST, db);
            _database = db;
            InitServerErrors();
            _syncGroup = new DataRESTSyncGroup(_database);
            _syncGroupMember = new DataRESTSyncGroupMember(_database);
            _syncMessage = new DataRESTSyncMessage(_database);
            _syncUserProfile = new DataRESTSyncUserProfile(_database);
            // firstTime true: alarms and daily checks still create messages with AddMessageStep1
            // and still update the database, but AddMessageStep2 is skipped, so this constructor
            // call returns false and triggers no refresh.
            ProcessAlarms(true);
        }

        /// <summary>
        /// Copies every localized server-error text from the resources into a new ServerErrors.
        /// GetTextError later uses these texts when it turns a code from the server or the HTTP
        /// layer into a message. ServerInfoIcompleteText is also returned directly by
        /// SendUserDataAsync.
        /// </summary>
        private void InitServerErrors()
        {
            _serverErrors = new ServerErrors();
            _serverErrors.ServerCodeNotValidText = Resx.AppResources.ServerCodeNotValid;
            _serverErrors.ServerExceptionText = Resx.AppResources.ServerException;
            _serverErrors.ServerIncompleteInstallationText = Resx.AppResources.ServerIncompleteInstallation;
            _serverErrors.ServerInvalidUserText = Resx.AppResources.ServerInvalidUser;
            _serverErrors.ServerVersionInvalideText = Resx.AppResources.ServerVersionInvalide;
            _serverErrors.ServerRepeatEmailText = Resx.AppResources.ServerEmailAlreadyRegistred;
            _serverErrors.ServerRepeatUserText = Resx.AppResources.ServerUserNameAlreadyRegistred;
            _serverErrors.ServerInfoIcompleteText = Resx.AppResources.ServerInfoIcomplete;
            _serverErrors.ServerUserNotFoundText = Resx.AppResources.ServerUserNotFound;
            _serverErrors.ServerUpdateObjectMetFaildText = Resx.AppResources.ServerUpdateObjectMetFaild;
            _serverErrors.UserNotConnectedText = Resx.AppResources.ServerUserNotConnected;
            _serverErrors.ServerUserEmailNotAuthoText = Resx.AppResources.ServerUserEmailNotAutho;
            _serverErrors.ServerCodeNotValid_NewCodeText = Resx.AppResources.ServerCodeNotValid_NewCode;
        }

        /// <summary>
        /// Background refresh of group states, alarms and screens. It does nothing without a
        /// current user whose code is valid, at login step 6, or during a backup. A user that
        /// RegisterCodeAsync moves to step 6 is therefore skipped here. Errors are logged under
        /// "ProcessAlarmsAndStates" and never reach the caller.
        /// </summary>
        public async Task ProcessAlarmsAndStates()
        {
            if (_database.CurrentUser == null || !_database.CurrentUser.IsValidCode || _database.CurrentUser.IsLoginStep == 6 || AppShellViewModel.IsBackup)
            {
                return;
            }
            try
            {
                // No timeout: the method waits as long as another sync keeps IsBusy set, checking
                // once a second.
                while (IsBusy)
                {
                    await Task.Delay(1000);
                }
                IsBusy = true;
                // Pending local operations are pushed only when UpdateGroupsState reports a
                // change.
                if (await _syncGroup.UpdateGroupsState())
                {
                    // Passes true because this method already holds IsBusy. With false,
                    // SyncAllLocalAsync would wait for the flag that this method itself set.
                    await SyncAllLocalAsync(true);
                }
                //Controlar alarmas de reuniones y tareas si han pasado generar mensaje (alerta)
                bool updateList = ProcessAlarms(false);

                // GetMainVM can return null before the main screen exists. The alarm messages are
                // still written to the database, but no list is refreshed.
                MainViewModel main = AppShellViewModel.GetMainVM();
                if (main != null)
                {
                    main.Inbox.UpdateList();
                    main.MeetingsTasks.UpdateLists();
                    // The archive view models are loaded only on demand, so either one may be null
                    // and is then skipped.
                    if (main.ArchiveEventsLoaded != null)
                    {
                        main.ArchiveEventsLoaded.UpdateEventsLists();
                    }
                    if (main.ArchiveTasksLoaded != null)
                    {
                        main.ArchiveTasksLoaded.UpdateTasksLists();
                    }
                    // A full RefreshMain happens only when ProcessAlarms reached AddMessageStep2
                    // for at least one message. The inbox and meeting lists above are updated in
                    // every case.
                    if (updateList)
                    {
                        main.RefreshMain(false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                _database.AddException("ProcessAlarmsAndStates", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Writes automatic messages in two steps. AddMessageStep1 is called for each alarm or
        /// pending item, and its (string, bool) result is kept in listKeys. Only after all database
        /// updates are done is AddMessageStep2 called for each entry, and only when firstTime is
        /// false. The return value says whether any step-2 call happened. Any exception is
        /// swallowed, and the value of updateList at that moment is returned.
        /// </summary>
        public bool ProcessAlarms(bool firstTime)
        {
            bool updateList = false;
            try
            {
                // Each stored alarm becomes a type "1" message authored by USER_AUTOMATIC in the
                // alarm's own group. DeleteAlarm returns the ids to cancel, which are gathered
                // across all alarms.
                List<AlarmStandBy> alarms = _database.DataServiceGroups.GetAlarms();
                List<(string, bool)> listKeys = new List<(string, bool)>();
                List<int> idsAlarms = new List<int>();
                foreach (AlarmStandBy alarm in alarms)
                {
                    (string, bool) messageAddOk = _database.AddMessageStep1(alarm.IdTypeGroup, alarm.KeyGroup,
                    alarm.Message, string.Empty, true, "1", DataServiceUserProfile.USER_AUTOMATIC);
                    listKeys.Add(messageAddOk);
                    foreach (int idDel in AlarmsViewModel.DeleteAlarm(_database, alarm))
                    {
                        idsAlarms.Add(idDel);
                    }
                }
                // All phone-side alarms are cancelled in one call, even when the array is empty.
                AlarmsViewModel.DeleteAlarmFromPhone(idsAlarms.ToArray());

                // The daily block needs a current user and the user's own group. It runs when
                // DateControlAlarms is null or before DateTime.Today. For example, if it was set
                // yesterday, the block runs. SetDateControlAlarmToday at the end then skips it for
                // the rest of today. If an exception stops the block first, the date is not set
                // and the block runs again on the next call.
                if (_database.CurrentUser != null && _database.GroupMySelf != null
                 && (_database.CurrentUser.DateControlAlarms == null || _database.CurrentUser.DateControlAlarms < DateTime.Today))
                {
                    // Each group still waiting for acceptance produces a type "2" message by
                    // USER_AUTOMATIC2 in the user's own group. Its payload is
                    // "IdTypeGroup:KeyGroup". SetAcceptedDateAlert then marks the row in the named
                    // table, so the same alert is not produced again by the query.
                    List<Group> listAccept = _database.DataServiceGroups.GetPendingAcceptGroups();
                    foreach (Group group in listAccept)
                    {
                        (string, bool) messageAddOk = _database.AddMessageStep1(_database.GroupMySelf.IdTypeGroup, _database.GroupMySelf.KeyGroup,
                       TypeGroupViewModel.GetAlertAcceptText(group.IdTypeGroup, string.Empty, group.Name), group.IdTypeGroup + ":" + group.KeyGroup, true, "2", DataServiceUserProfile.USER_AUTOMATIC2);
                        listKeys.Add(messageAddOk);
                        _database.DataServiceGroups.SetAcceptedDateAlert("Groups", group.KeyGroup);
                    }

                    // Same pattern for the GroupDialog2s table, using the same payload format and
                    // author as for groups.
                    List<GroupDialog2> listAccept2 = _database.DataServiceGroups.GetPendingAcceptGroupDialog2s();
                    foreach (GroupDialog2 group in listAccept2)
                    {
                        (string, bool) messageAddOk = _database.AddMessageStep1(_database.GroupMySelf.IdTypeGroup, _database.GroupMySelf.KeyGroup,
                       TypeGroupViewModel.GetAlertAcceptText(group.IdTypeGroup, string.Empty, group.Name), group.IdTypeGroup + ":" + group.KeyGroup, true, "2", DataServiceUserProfile.USER_AUTOMATIC2);
                        listKeys.Add(messageAddOk);
                        _database.DataServiceGroups.SetAcceptedDateAlert("GroupDialog2s", group.KeyGroup);
                    }

                    // Same pattern for meetings that are still pending acceptance, marked in the
                    // Meetings table.
                    List<Meeting> listAcceptMeeting = _database.DataServiceGroups.GetPendingAcceptMeetings();
                    foreach (Meeting meeting in listAcceptMeeting)
                    {
                        (string, bool) messageAddOk = _database.AddMessageStep1(_database.GroupMySelf.IdTypeGroup, _database.GroupMySelf.KeyGroup,
                       TypeGroupViewModel.GetAlertAcceptText(meeting.IdTypeGroup, string.Empty, meeting.Name), meeting.IdTypeGroup + ":" + meeting.KeyGroup, true, "2", DataServiceUserProfile.USER_AUTOMATIC2);
                        listKeys.Add(messageAddOk);
                        _database.DataServiceGroups.SetAcceptedDateAlert("Meetings", meeting.KeyGroup);
                    }

                    // For tasks, TypeWF is passed to GetAlertAcceptText and added as a third part
                    // of the payload, for example "IdTypeGroup:KeyGroup:TypeWF", so the receiver
                    // can tell the workflow type.
                    List<TaskObj> listAcceptTask = _database.DataServiceGroups.GetPendingAcceptTaskObjs();
                    foreach (TaskObj task in listAcceptTask)
                    {
                        (string, bool) messageAddOk = _database.AddMessageStep1(_database.GroupMySelf.IdTypeGroup, _database.GroupMySelf.KeyGroup,
                       TypeGroupViewModel.GetAlertAcceptText(task.IdTypeGroup, task.TypeWF.ToString(), task.Name), task.IdTypeGroup + ":" + task.KeyGroup + ":" + task.TypeWF.ToString(), true, "2", DataServiceUserProfile.USER_AUTOMATIC2);
                        listKeys.Add(messageAddOk);
                        _database.DataServiceGroups.SetAcceptedDateAlert("TaskObjs", task.KeyGroup);
                    }

                    // Expired tasks of the current user get a TaskExpiredMessage in the task's own
                    // group, not in the user's group. The payload is empty and the author is
                    // USER_AUTOMATIC.
                    List<TaskObj> tasksExpired = _database.DataServiceGroups.GetTaskObjsExpireds(_database.CurrentUser.KeyUser);
                    foreach (TaskObj task in tasksExpired)
                    {
                        (string, bool) messageAddOk = _database.AddMessageStep1(task.IdTypeGroup, task.KeyGroup, string.Format(Resx.AppResources.TaskExpiredMessage, task.Name), string.Empty, true, "2", DataServiceUserProfile.USER_AUTOMATIC);
                        listKeys.Add(messageAddOk);
                        _database.DataServiceGroups.SetAcceptedDateAlert("TaskObjs", task.KeyGroup);
                    }

                    // Tasks to control get a TaskControlMessage in the task's own group, authored
                    // by USER_AUTOMATIC2. Like the other lists, each one is marked in TaskObjs
                    // afterwards.
                    List<TaskObj> tasksControl = _database.DataServiceGroups.GetTaskObjsControl(_database.CurrentUser.KeyUser);
                    foreach (TaskObj task in tasksControl)
                    {
                        (string, bool) messageAddOk = _database.AddMessageStep1(task.IdTypeGroup, task.KeyGroup, string.Format(Resx.AppResources.TaskControlMessage, task.Name), string.Empty, true, "2", DataServiceUserProfile.USER_AUTOMATIC2);
                        listKeys.Add(messageAddOk);
                        _database.DataServiceGroups.SetAcceptedDateAlert("TaskObjs", task.KeyGroup);
                    }

                    // Runs only after every list above has been handled without an exception.
                    _database.SetDateControlAlarmToday();
                }

                // When firstTime is true, the collected keys are dropped, so updateList stays
                // false.
                if (!firstTime)
                {
                    //Despues de actualizar la base de datos se crean los mensajes de aviso (menos en la primera vez).
                    foreach ((string, bool) addOk in listKeys)
                    {
                        // Any single step-2 call is enough to make the method return true.
                        _database.AddMessageStep2(addOk.Item1, addOk.Item2);
                        updateList = true;
                    }
                }
                return updateList;
            }
            catch (Exception)
            {
                //Si hay un error, lo dejo pasar
            }
            // Reached only when an exception was caught above.
            return updateList;
        }

        /// <summary>
        /// Builds a fresh shared-library User with the email in lower case, the app version and
        /// localized texts, then posts it to "user/isauthorised". The result is true only when
        /// there is no transport error and CodeReply is exactly "1". Any error text is thrown away,
        /// so callers only see false. userNew.Email must not be null because ToLower is called on
        /// it.
        /// </summary>
        public async Task<bool> IsAuthorisedAsync(User userNew)
        {
            ZaltaZo.Common.User user = new ZaltaZo.Common.User()
            {
                KeyUser = userNew.KeyUser,
                Identifier = userNew.Identifier,
                Email = userNew.Email.ToLower(),
                CodeInstall = userNew.CodeInstall,
                Version = DataService.GetVersion(),
                CultureTxt = Resx.AppResources.CultureTxt,
                TextCodeValidation = Resx.AppResources.ServerCodeValidation,
                Name1 = userNew.Name1,
                Name2 = userNew.Name2,
                Country = userNew.Country,
                PhoneNumber1 = userNew.PhoneNumber1,
                Comments = userNew.Comments
            };

            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(user, "user/isauthorised", false);

            // A transport or HTTP error becomes plain false, with no message for the caller.
            if (!string.IsNullOrEmpty(errorTxt))
            {
                return false;
            }
            if (result != null && result.CodeReply == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same payload as IsAuthorisedAsync, posted to "user/registerauthorization". It returns an
        /// empty string on success, and otherwise a localized error text, or "Error" when the reply
        /// had no body.
        /// </summary>
        public async Task<string> RegisterAuthorizationAsync(User userNew)
        {
            ZaltaZo.Common.User user = new ZaltaZo.Common.User()
            {
                KeyUser = userNew.KeyUser,
                Identifier = userNew.Identifier,
                Email = userNew.Email.ToLower(),
                CodeInstall = userNew.CodeInstall,
                Version = DataService.GetVersion(),
                CultureTxt = Resx.AppResources.CultureTxt,
                TextCodeValidation = Resx.AppResources.ServerCodeValidation,
                Name1 = userNew.Name1,
                Name2 = userNew.Name2,
                Country = userNew.Country,
                PhoneNumber1 = userNew.PhoneNumber1,
                Comments = userNew.Comments
            };

            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(user, "user/registerauthorization", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return _serverErrors.GetTextError(errorTxt);
            }
            // An empty CodeReply means the server accepted the request. The local user moves to
            // login step 10 and is saved before the empty string is returned.
            if (result != null && string.IsNullOrEmpty(result.CodeReply))
            {
                userNew.IsLoginStep = 10;
                _database.UpdateUser(userNew);
                return string.Empty;
            }
            if (result != null)
            {
                return _serverErrors.GetTextError(result.CodeReply);
            }
            return "Error";
        }

        /// <summary>
        /// Registers a new account. The payload adds the password, tags, birthday, the runtime
        /// platform, and the token stored under "FirebaseToken" in Preferences (empty if none is
        /// stored). The second value returned is 0 on success, 2 when MessageError is "7", and 1
        /// for every other failure, so the caller can react to that one code.
        /// </summary>
        public async Task<(string, int)> RegisterUserAsync(User userNew)
        {
            ZaltaZo.Common.User user = new ZaltaZo.Common.User()
            {
                KeyUser = userNew.KeyUser,
                Identifier = userNew.Identifier,
                Email = userNew.Email.ToLower(),
                Password = userNew.Password,
                CodeInstall = userNew.CodeInstall,
                Version = DataService.GetVersion(),
                Tags = userNew.Tags,
                CultureTxt = Resx.AppResources.CultureTxt,
                TextCodeValidation = Resx.AppResources.ServerCodeValidation,
                Name1 = userNew.Name1,
                Name2 = userNew.Name2,
                Country = userNew.Country,
                PhoneNumber1 = userNew.PhoneNumber1,
                Platform = Device.RuntimePlatform,
                Token = Preferences.Get("FirebaseToken", string.Empty),
                BirthdayDate = userNew.BirthdayDate
            };
            // IsProduction is set after the initializer and is sent with every registration. The
            // third argument of PostAsyncObj is true here, as in LoginUserAsync and
            // SendUserDataAsync, while most other calls pass false.
            user.IsProduction = true;
            (ZaltaZo.Common.User result, string errorTxt) = await _httpClient.PostAsyncObj<ZaltaZo.Common.User>(user, "user", true);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (_serverErrors.GetTextError(errorTxt), 1);
            }
            if (result != null)
            {
                // MessageError "12" is also treated as success. On success the server's
                // MessageError is returned as the first value with 0, so a caller sees ("12", 0)
                // and can tell it apart from ("", 0).
                if (string.IsNullOrEmpty(result.MessageError) || result.MessageError == "12")
                {
                    userNew.KeyUser = result.KeyUser;
                    userNew.CodeInstall = result.CodeInstall;
                    userNew.Platform = result.Platform;
                    userNew.Token = result.Token;
                    userNew.Tags = result.Tags;
                    userNew.IsValidCode = false;
                    userNew.PhotoUser = result.PhotoUser;
                    userNew.Name1 = result.Name1;
                    userNew.Identifier = result.Identifier;
                    userNew.Code = result.Code;
                    // The code "12" leads to login step 9 and a plain success leads to step 3. In
                    // both cases IsValidCode is reset to false until RegisterCodeAsync validates
                    // the code.
                    if (result.MessageError == "12")
                    {
                        userNew.IsLoginStep = 9;
                    }
                    else
                    {
                        userNew.IsLoginStep = 3;
                    }
                    _database.InsertOrReplaceUser(userNew);
                    return (result.MessageError, 0);
                }
            }
            // With no reply body, the text is empty and the second value is 1. For example,
            // MessageError "7" gives GetTextError("7") and 2, while any other code gives its text
            // and 1.
            string txtErrorLogin = result != null ? _serverErrors.GetTextError(result.MessageError) : string.Empty;
            int errorLogin = result != null && result.MessageError == "7" ? 2 : 1;
            return (txtErrorLogin, errorLogin);
        }

        /// <summary>
        /// Logs in with an identifier and password. On success it stores a new local User built
        /// from the server reply and returns ("", user). On failure it returns an error text and a
        /// null user, or ("Error", null) when the reply had no body.
        /// </summary>
        public async Task<(string, User)> LoginUserAsync(string identifier, string password, bool changePassword)
        {
            ZaltaZo.Common.User user = new ZaltaZo.Common.User() { Identifier = identifier, Password = password, Version = DataService.GetVersion(), TextCodeValidation = Resx.AppResources.ServerCodeValidation, CultureTxt = Resx.AppResources.CultureTxt, Platform = Device.RuntimePlatform, Token = Preferences.Get("FirebaseToken", string.Empty) };
            // The install code comes from the current user when there is one, otherwise from the
            // stored user whose code is not yet valid. If neither exists, CodeInstall stays unset.
            if (_database.CurrentUser == null)
            {
                User userNotValid = _database.GetUserNotValid();
                if (userNotValid != null)
                {
                    user.CodeInstall = userNotValid.CodeInstall;
                }
            }
            else
            {
                user.CodeInstall = _database.CurrentUser.CodeInstall;
            }
            user.IsProduction = true;
            (ZaltaZo.Common.User result, string errorTxt) = await _httpClient.PostAsyncObj<ZaltaZo.Common.User>(user, "user/Login", true);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (_serverErrors.GetTextError(errorTxt), null);
            }
            // The reply's Email must not be null, since ToLower is called on it. The password
            // comes from the parameter, not from the reply.
            if (result != null && string.IsNullOrEmpty(result.MessageError))
            {
                User userTemp = new User();
                userTemp.CodeInstall = result.CodeInstall;
                userTemp.Email = result.Email.ToLower();
                userTemp.Identifier = result.Identifier;
                userTemp.IsValidCode = false;
                userTemp.KeyUser = result.KeyUser;
                userTemp.Password = password;
                userTemp.Platform = result.Platform;
                userTemp.Token = result.Token;
                userTemp.Tags = result.Tags;
                userTemp.Password = password;
                userTemp.IsLoginStep = 5;
                userTemp.Name1 = result.Name1;
                userTemp.PhotoUser = result.PhotoUser;
                userTemp.Country = result.Country;
                userTemp.PhoneNumber1 = result.PhoneNumber1;
                userTemp.BirthdayDate = result.BirthdayDate;
                userTemp.ChangePassword = changePassword;
                userTemp.Code = result.Code;
                // The new user is at login step 5 with IsValidCode false. RegisterCodeAsync later
                // moves step 5 to step 7.
                _database.InsertOrReplace(userTemp);
                return (string.Empty, userTemp);
            }
            else if (result != null)
            {
                return (_serverErrors.GetTextError(result.MessageError), null);
            }
            return ("Error", null);
        }

        /// <summary>
        /// Registers this device's platform and Firebase token for the current user. It is called
        /// from the queue with the OperationToSend, or directly with null. It returns (true, "")
        /// when the work is done or is not needed. On success it also deletes the queued operation
        /// so that SyncAllLocalAsync can move past it.
        /// </summary>
        public async Task<(bool, string)> RegisterPhoneAsync(OperationToSend opeToSend)
        {
            // With no current user, the queued operation is dropped and success is reported, so it
            // does not hold up the rest of the queue.
            if (_database.CurrentUser == null)
            {
                if (opeToSend != null)
                {
                    _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                }
                return (true, string.Empty);
            }
            string platform = Device.RuntimePlatform;
            string token = Preferences.Get("FirebaseToken", string.Empty);
            // An empty token fails without deleting the queued operation, so the next local sync
            // tries again.
            if (string.IsNullOrEmpty(token))
            {
                return (false, "Token empty");
            }
            // When the stored platform and token already match, nothing is posted. This shortcut
            // applies only to queued calls; with a null operation the request is always sent.
            if (opeToSend != null && _database.CurrentUser.Platform == platform && _database.CurrentUser.Token == token)
            {
                if (opeToSend != null)
                {
                    _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                }
                return (true, string.Empty);
            }
            // The request carries the stored password and install code of the current user along
            // with the new platform and token.
            ZaltaZo.Common.User userServer = new ZaltaZo.Common.User() { KeyUser = _database.CurrentUser.KeyUser, Password = _database.CurrentUser.Password, CodeInstall = _database.CurrentUser.CodeInstall, Platform = platform, Token = token, CultureTxt = Resx.AppResources.CultureTxt, Version = DataService.GetVersion() };
            userServer.IsProduction = true;
            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(userServer, "user/registerphone", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            if (result != null)
            {
                // CodeReply empty or "0" counts as accepted. The new values are saved on
                // CurrentUser before the operation is deleted and SEND_NEW_TOKEN is published.
                if (string.IsNullOrEmpty(result.CodeReply) || result.CodeReply == "0")
                {
                    _database.CurrentUser.Platform = userServer.Platform;
                    _database.CurrentUser.Token = userServer.Token;
                    _database.UpdateUser(_database.CurrentUser);
                    if (opeToSend != null)
                    {
                        _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                    }
                    MessagingCenter.Send(this, SEND_NEW_TOKEN);
                    return (true, string.Empty);
                }
                else
                {
                    return (false, _serverErrors.GetTextError(result.CodeReply));
                }
            }
            // A reply with no body and no transport error fails with an empty text.
            return (false, string.Empty);
        }

        /// <summary>
        /// Asks the server to send account data by email. If both values are given, the identifier
        /// wins. The TextCodeValidation text depends on which one was used: UserPassword when an
        /// identifier is sent, UserName when an email is sent.
        /// </summary>
        public async Task<string> SendUserDataAsync(string identifier, string email)
        {
            ZaltaZo.Common.User user = new ZaltaZo.Common.User() { Version = DataService.GetVersion() };
            if (!string.IsNullOrEmpty(identifier))
            {
                user.Identifier = identifier;
                user.TextCodeValidation = Resx.AppResources.UserPassword;
            }
            else if (!string.IsNullOrEmpty(email))
            {
                user.Email = email.ToLower();
                user.TextCodeValidation = Resx.AppResources.UserName;
            }
            else
            {
                // With neither value, no request is made and the incomplete-information text is
                // returned.
                return _serverErrors.ServerInfoIcompleteText;
            }
            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(user, "user/SendUserData", true);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return _serverErrors.GetTextError(errorTxt);
            }
            if (result != null && string.IsNullOrEmpty(result.CodeReply))
            {
                return string.Empty;
            }
            if (result != null)
            {
                return _serverErrors.GetTextError(result.CodeReply);
            }
            return "Error";
        }

        /// <summary>
        /// Posts the email, in lower case, for the logged-in user. On success it returns (true,
        /// result.Text); otherwise it returns false with a localized error text.
        /// </summary>
        public async Task<(bool, string)> ValidEmail(string email)
        {
            // TextCodeValidation joins five localized strings with commas, in the same order
            // RegisterCodeAsync uses.
            ZaltaZo.Common.ValidCode request = new ZaltaZo.Common.ValidCode()
            {
                Logged = _database.CurrentUserCommon,
                EmailUser = email.ToLower(),
                TextCodeValidation = Resx.AppResources.ServerCodeValidation + "," +
                Resx.AppResources.ProfilePublic + "," +
                Resx.AppResources.ProfileProfessional + "," +
                Resx.AppResources.ProfileFriends + "," +
                Resx.AppResources.ProfileFamily
            };

            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(request, "user/ValidEmail", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            if (string.IsNullOrEmpty(result.CodeReply))
            {
                return (true, result.Text);
            }
            return (false, _serverErrors.GetTextError(result.CodeReply));
        }

        /// <summary>
        /// Validates or re-sends the email code. GroupNewViewModel.CreateMyGroup runs first, even
        /// for a re-send, and its group and admin member are sent as JSON. The photo name has every
        /// "_1" removed before it is passed on, for example "abc_1.jpg" becomes "abc.jpg", while
        /// the request still carries the unchanged PhotoUser.
        /// </summary>
        public async Task<string> RegisterCodeAsync(User user, string code, bool reSend)
        {
            (Group myGroup, GroupMember myAdmin) = GroupNewViewModel.CreateMyGroup(_database, user.KeyUser, string.IsNullOrEmpty(user.PhotoUser) ? string.Empty : user.PhotoUser.Replace("_1", string.Empty));
            // Logged is built from the user passed in, not from CurrentUserCommon, because that
            // user may not yet be the stored current user.
            ZaltaZo.Common.ValidCode request = new ZaltaZo.Common.ValidCode()
            {
                Logged = new UserLogged() { AuthorCode = user.CodeInstall, KeyUser = user.KeyUser, Password = user.Password, Version = DataService.GetVersion() },
                Code = code,
                ReSendCode = reSend,
                KeyGroup = myGroup.KeyGroup,
                JsonMyGroup = JsonConvert.SerializeObject(myGroup),
                JsonGroupMember = JsonConvert.SerializeObject(myAdmin),
                PhotoUser = user.PhotoUser,
                TextCodeValidation = Resx.AppResources.ServerCodeValidation + "," +
                Resx.AppResources.ProfilePublic + "," +
                Resx.AppResources.ProfileProfessional + "," +
                Resx.AppResources.ProfileFriends + "," +
                Resx.AppResources.ProfileFamily,
                EmailUser = user.Email.ToLower()
            };

            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(request, "user/ValidCode", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return _serverErrors.GetTextError(errorTxt);
            }
            // A validated code marks the user valid. Login step 5, set by LoginUserAsync, moves to
            // 7; any other step, such as 3 or 9 from RegisterUserAsync, moves to 6.
            if (string.IsNullOrEmpty(result.CodeReply) && !reSend)
            {
                user.IsValidCode = true;
                if (user.IsLoginStep == 5)
                {
                    user.IsLoginStep = 7;
                }
                else
                {
                    user.IsLoginStep = 6;
                }
                _database.UpdateUser(user);
                return string.Empty;
            }
            else if (string.IsNullOrEmpty(result.CodeReply) && reSend)
            {
                // A successful re-send changes nothing locally.
                return string.Empty;
            }
            return _serverErrors.GetTextError(result.CodeReply);
        }

        /// <summary>
        /// Reports items as read. Only items with a non-empty KeyEntryServer are sent. When none
        /// qualify, no request is made and an empty string is returned.
        /// </summary>
        public async Task<string> RegisterRead(List<IRead> objectRead)
        {
            ZaltaZo.Common.OperationRead request = new ZaltaZo.Common.OperationRead()
            {
                Logged = _database.CurrentUserCommon,
                ListOperationsRead = new List<string>(),
            };
            foreach (IRead item in objectRead)
            {
                if (!string.IsNullOrEmpty(item.KeyEntryServer))
                {
                    request.ListOperationsRead.Add(item.KeyEntryServer);
                }
            }
            if (request.ListOperationsRead.Count > 0)
            {
                (ReplyObj result, string errorTxt2) = await _httpClient.PostAsyncObj<ReplyObj>(request, "user/ObjectRead", false);

                if (!string.IsNullOrEmpty(errorTxt2))
                {
                    return _serverErrors.GetTextError(errorTxt2);
                }
                if (string.IsNullOrEmpty(result.CodeReply))
                {
                    return string.Empty;
                }
                // A non-empty CodeReply returns the server's Text as it is, not a text from
                // GetTextError.
                return result.Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends the acceptance answers queued as a JSON list of GroupMember. Every exception,
        /// including a bad or empty list, is returned as its message, so SyncAllLocalAsync logs it
        /// and stops.
        /// </summary>
        public async Task<string> GroupAcceptanceAsync(OperationToSend operationToSend)
        {
            try
            {
                List<GroupMember> listGroupMember = JsonConvert.DeserializeObject<List<GroupMember>>(operationToSend.JsonOperation);
                // The KeyMembers of the first member is used for the whole request, so the list
                // must contain at least one member.
                ZaltaZo.Common.GroupAcceptanceSend groupAcceptance = new ZaltaZo.Common.GroupAcceptanceSend()
                {
                    KeyMembers = listGroupMember[0].KeyMembers,
                    Logged = _database.CurrentUserCommon,
                    Members = new List<GroupAcceptanceItem>(),
                    IdTypeGroup = operationToSend.IdTypeGroup,
                    KeyGroup = operationToSend.KeyGroup,
                    SyncAll = false
                };
                bool thereIsNew = false;
                // For a normal group that is not in the local database, SyncAll asks the server
                // for the full group.
                if (operationToSend.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    //Si no existe el grupo y lo acepta pido sincronización total
                    if (_database.DataServiceGroups.GetGroup(operationToSend.KeyGroup) == null)
                    {
                        groupAcceptance.SyncAll = true;
                    }
                }
                foreach (GroupMember member in listGroupMember)
                {
                    GroupAcceptanceItem itemGroupAcceptance = new GroupAcceptanceItem() { JsonOperation = JsonConvert.SerializeObject(member), KeyUser = member.KeyUser, KeyUserProfileAfter = member.KeyUserProfile, Accepted = member.Accepted };
                    // Mapping from TypeOperation to Operation: 1 with Accepted gives 1; 1 without
                    // Accepted gives 2 and sets thereIsNew; 2 gives 2; 3 gives 3; any other value
                    // gives 2 and sets thereIsNew.
                    if (member.TypeOperation == 1)
                    {
                        if (member.Accepted)
                        {
                            itemGroupAcceptance.Operation = 1;
                        }
                        else
                        {
                            itemGroupAcceptance.Operation = 2;
                            thereIsNew = true;
                        }
                    }
                    else if (member.TypeOperation == 2)
                    {
                        itemGroupAcceptance.Operation = 2;
                    }
                    else if (member.TypeOperation == 3)
                    {
                        itemGroupAcceptance.Operation = 3;
                    }
                    else
                    {
                        itemGroupAcceptance.Operation = 2;
                        thereIsNew = true;
                    }
                    groupAcceptance.Members.Add(itemGroupAcceptance);
                }

                (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(groupAcceptance, "user/groupacceptance", false);

                if (!string.IsNullOrEmpty(errorTxt))
                {
                    return _serverErrors.GetTextError(errorTxt);
                }
                // Deleting the queued operation and marking the members Sent happen in one
                // transaction, so either both are saved or neither is.
                if (result != null && string.IsNullOrEmpty(result.CodeReply))
                {
                    try
                    {
                        await _database.TransactionInit();
                        _database.DataServiceSync.DeleteOperationToSend(operationToSend.Key);
                        _database.DataServiceGroups.SetStateGroupMembers(listGroupMember[0].KeyMembers, (int)MessageStates.Sent);
                        _database.TransactionCommit();
                        // The member objects on screen are refreshed only after the commit, and
                        // only for other users when an entry set thereIsNew.
                        if (thereIsNew)
                        {
                            foreach (GroupAcceptanceItem item in groupAcceptance.Members)
                            {
                                if (item.KeyUser != _database.CurrentUser.KeyUser)
                                {
                                    GroupNewViewModel.UpdateStateGroupMemberObj(this, groupAcceptance.KeyMembers, item.KeyUser);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _database.TransactionRollback();
                        throw e;
                    }
                    return string.Empty;
                }
                return _serverErrors.GetTextError(result.CodeReply);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Sends an admin handover queued as the new admin's GroupMember JSON. Any exception is
        /// returned as its message.
        /// </summary>
        public async Task<string> ChangeAdminAsync(OperationToSend operationToSend)
        {
            try
            {
                GroupMember newAdmin = JsonConvert.DeserializeObject<GroupMember>(operationToSend.JsonOperation);
                newAdmin.IsAdmin = true;
                // The old admin's member key is KeyMembers, an underscore and KeyAdminOld. For
                // example, "M1" and "U7" give "M1_U7".
                GroupMember oldAdmin = _database.DataServiceGroups.GetGroupMemberByKey(newAdmin.KeyMembers + "_" + newAdmin.KeyAdminOld);
                // A missing old admin member is treated as done: the queued operation is deleted
                // and an empty string is returned.
                if (oldAdmin == null)
                {
                    //Si el usuario se salió y reingreso
                    _database.DataServiceSync.DeleteOperationToSend(operationToSend.Key);
                    return string.Empty;
                }
                // IsAdmin is changed only on the objects serialized into the request; this method
                // stores neither member locally.
                oldAdmin.IsAdmin = false;

                ZaltaZo.Common.GroupChangeAdmin request = new ZaltaZo.Common.GroupChangeAdmin()
                {
                    JsonNewAdmin = JsonConvert.SerializeObject(newAdmin),
                    JsonOldAdmin = JsonConvert.SerializeObject(oldAdmin),
                    IdTypeGroup = operationToSend.IdTypeGroup,
                    KeyGroup = operationToSend.KeyGroup,
                    KeyMembers = newAdmin.KeyMembers,
                    KeyUserNewAdmin = newAdmin.KeyUser,
                    KeyUserOldAdmin = oldAdmin.KeyUser,
                    Logged = _database.CurrentUserCommon,
                };

                (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(request, "user/ChangeAdmin", false);

                if (!string.IsNullOrEmpty(errorTxt))
                {
                    return _serverErrors.GetTextError(errorTxt);
                }
                // Only an empty CodeReply removes the queued operation; otherwise it stays for the
                // next local sync.
                if (result != null && string.IsNullOrEmpty(result.CodeReply))
                {
                    _database.DataServiceSync.DeleteOperationToSend(operationToSend.Key);
                    return string.Empty;
                }
                return _serverErrors.GetTextError(result.CodeReply);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Sends a member's profile change. Once there is no transport error, the queued operation
        /// is deleted whether or not a reply body came back, and CodeReply is not read.
        /// </summary>
        public async Task<string> ChangeProfileAsync(OperationToSend operationToSend)
        {
            try
            {
                GroupMember member = JsonConvert.DeserializeObject<GroupMember>(operationToSend.JsonOperation);

                ZaltaZo.Common.GroupChangeProfile request = new ZaltaZo.Common.GroupChangeProfile()
                {
                    IdTypeGroup = operationToSend.IdTypeGroup,
                    KeyGroup = operationToSend.KeyGroup,
                    JsonMember = JsonConvert.SerializeObject(member),
                    KeyMembers = member.KeyMembers,
                    KeyUser = member.KeyUser,
                    KeyUserProfileNew = member.KeyUserProfile,
                    Logged = _database.CurrentUserCommon,
                };

                (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(request, "user/ChangeProfile", false);

                if (!string.IsNullOrEmpty(errorTxt))
                {
                    return _serverErrors.GetTextError(errorTxt);
                }
                if (result != null)
                {
                    _database.DataServiceSync.DeleteOperationToSend(operationToSend.Key);
                    return string.Empty;
                }
                _database.DataServiceSync.DeleteOperationToSend(operationToSend.Key);
                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns (ok, profile) for a profile key and prefers the local copy. With no own group it
        /// returns (true, null) without a request. A server profile with an empty KeyUserProfile
        /// counts as not found.
        /// </summary>
        public async Task<(bool, UserProfile)> GetUserProfileAsync(string keyProfile)
        {
            if (_database.GroupMySelf == null)
            {
                return (true, null);
            }
            UserProfile local = _database.DataServiceUserProfile.GetUserProfile(keyProfile);
            if (local != null)
            {
                return (true, local);
            }
            // The user's default profile key is the user key plus "_1". For example, if GetKeyUser
            // returns "U7", the default is "U7_1". For a non-default profile, that default is
            // fetched and stored first, and a failure there ends the call with (false, null).
            string keyUser = UserProfile.GetKeyUser(keyProfile);
            if (UserProfile.GetIdProfile(keyProfile) != "1"
             && _database.DataServiceUserProfile.GetUserProfile(keyUser + "_1") == null)
            {
                ZaltaZo.Common.UserProfile requestDefault = new ZaltaZo.Common.UserProfile() { Logged = _database.CurrentUserCommon, KeyUserProfile = keyUser + "_1" };
                (ZaltaZo.Common.UserProfile resultDefault, string errorDefault) = await _httpClient.PostAsyncObj<ZaltaZo.Common.UserProfile>(requestDefault, "user/getuserprofile", false);
                if (!string.IsNullOrEmpty(errorDefault))
                {
                    return (false, null);
                }
                // The photo is downloaded before the profile is stored, and the profile editor's
                // object is refreshed after the insert.
                if (resultDefault != null && !string.IsNullOrEmpty(resultDefault.KeyUserProfile))
                {
                    if (!string.IsNullOrEmpty(resultDefault.PhotoUser))
                    {
                        await UserPhotoViewModel.DownloadImageAsync(resultDefault.PhotoUser);
                    }
                    UserProfile userProfileDefault = UserProfile.GetUserProfileLocalFromServer(resultDefault);
                    _database.DataServiceUserProfile.InsertOrUpdateProfile(userProfileDefault);
                    ProfileEditionViewModel.UpdateProfileObj(this, userProfileDefault.Key);
                }
                else
                {
                    return (false, null);
                }
            }
            // The requested profile itself is then fetched, stored and announced in the same way.
            ZaltaZo.Common.UserProfile request = new ZaltaZo.Common.UserProfile() { Logged = _database.CurrentUserCommon, KeyUserProfile = keyProfile };
            (ZaltaZo.Common.UserProfile result, string errorTxt) = await _httpClient.PostAsyncObj<ZaltaZo.Common.UserProfile>(request, "user/getuserprofile", false);
            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, null);
            }
            if (result != null && !string.IsNullOrEmpty(result.KeyUserProfile))
            {
                if (!string.IsNullOrEmpty(result.PhotoUser))
                {
                    await UserPhotoViewModel.DownloadImageAsync(result.PhotoUser);
                }
                UserProfile userProfile = UserProfile.GetUserProfileLocalFromServer(result);
                _database.DataServiceUserProfile.InsertOrUpdateProfile(userProfile);
                ProfileEditionViewModel.UpdateProfileObj(this, userProfile.Key);
                return (true, userProfile);
            }
            return (false, null);
        }

        /// <summary>
        /// Uploads the images of a folder's items, read from its JsonItems. An item is uploaded
        /// only when it has file content, OperationToDo is "1" and ItemSource is set.
        /// </summary>
        private async Task UploadImagesFolder(Folder folder)
        {
            if (string.IsNullOrEmpty(folder.JsonItems))
            {
                return;
            }
            List<FolderItem> items = JsonConvert.DeserializeObject<List<FolderItem>>(folder.JsonItems);
            foreach (FolderItem item in items)
            {
                if (item.HasFileContent() && item.OperationToDo == "1" && !string.IsNullOrEmpty(item.ItemSource))
                {
                    await GroupNewViewModel.UploadImageFolderAsync(folder.KeyGroup, item.ItemSource);
                }
            }
        }

        /// <summary>
        /// For folders, the photo field is a comma-separated list of images. Empty entries are
        /// skipped, so "a.jpg,,b.jpg" uploads two images under keyFolder.
        /// </summary>
        private async Task UploadImagesFolder(string keyFolder, string images)
        {
            if (string.IsNullOrEmpty(images))
            {
                return;
            }
            string[] imagenes = images.Split(',');
            foreach (string image in imagenes)
            {
                if (!string.IsNullOrEmpty(image))
                {
                    await GroupNewViewModel.UploadImageFolderAsync(keyFolder, image);
                }
            }
        }

        /// <summary>
        /// Sends a new group created on the device. Its images are uploaded before the group is
        /// posted to "user/newGroup". On success it returns (true, KeyGroup) from the reply.
        /// </summary>
        private async Task<(bool, string)> RegisterGroupAsync(OperationToSend operationToSend)
        {
            ZaltaZo.Common.Group groupToSend = JsonConvert.DeserializeObject<ZaltaZo.Common.Group>(operationToSend.JsonOperation);
            // The current user is set as MainAdmin. Null member and annex lists become empty lists
            // before serialization.
            groupToSend.MainAdmin = _database.CurrentUserCommon;
            if (groupToSend.Members == null)
            {
                groupToSend.Members = new List<ZaltaZo.Common.Member>();
            }
            if (groupToSend.Annexeds == null)
            {
                groupToSend.Annexeds = new List<ZaltaZo.Common.GroupAnnexed>();
            }
            if (!string.IsNullOrEmpty(groupToSend.PhotoGroup))
            {
                if (groupToSend.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    await UploadImagesFolder(groupToSend.KeyGroup, groupToSend.PhotoGroup);
                }
                else
                {
                    await GroupNewViewModel.UploadImageAsync(groupToSend.PhotoGroup);
                }
            }
            (GroupNew result, string errorTxt) = await _httpClient.PostAsyncObj<GroupNew>(groupToSend, "user/newGroup", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            // Success requires MessageError to be exactly the empty string; a null MessageError
            // falls through to the failure return.
            if (result != null && result.MessageError == string.Empty)
            {
                try
                {
                    await _database.TransactionInit();
                    _database.DataServiceSync.DeleteOperationToSend(operationToSend.Key);
                    _database.DataServiceGroups.SetStateGroupMembers(result.KeyMembers, (int)MessageStates.Sent);
                    _database.TransactionCommit();
                    // Other members' objects are refreshed only after the commit, using the
                    // KeyMembers returned by the server.
                    foreach (ZaltaZo.Common.Member member in groupToSend.Members)
                    {
                        if (member.KeyUser != _database.CurrentUser.KeyUser)
                        {
                            GroupNewViewModel.UpdateStateGroupMemberObj(this, result.KeyMembers, member.KeyUser);
                        }
                    }
                }
                catch (Exception e)
                {
                    _database.TransactionRollback();
                    throw e;
                }
                return (true, result.KeyGroup);
            }
            // With no reply body, the fixed text "Sin respuesta." is returned.
            if (result == null)
            {
                return (false, "Sin respuesta.");
            }
            return (false, result.MessageError);
        }

        /// <summary>
        /// Posts a queued chat operation to "user/chatoperation". A POST of Messages is then marked
        /// Sent locally and announced to the screens.
        /// </summary>
        private async Task<(bool, string)> SendMessageAsync(OperationToSend opeToSend)
        {
            string photoToSend = string.Empty;
            bool hasNotification = true;
            if (!string.IsNullOrEmpty(opeToSend.ParametersToSend))
            {
                // ParametersToSend holds entries split by '#', and each entry's fields are split
                // by ';'. An entry starting with "1" carries a photo name in its second field,
                // which is uploaded first. An entry "2" turns off the notification. For example,
                // "1;pic.jpg#2" uploads pic.jpg and sends HasToSendNotification false.
                string[] sends = opeToSend.ParametersToSend.Split('#');
                foreach (string toSend in sends)
                {
                    string[] toSendObj = toSend.Split(';');
                    if (toSendObj.Length > 0)
                    {
                        if (toSendObj[0] == "1")
                        {
                            photoToSend = toSendObj[1];
                            await MessageActionsViewModel.UploadImageAsync(photoToSend, opeToSend.KeyGroup);
                        }
                        if (toSendObj[0] == "2")
                        {
                            hasNotification = false;
                        }
                    }
                }
            }
            ZaltaZo.Common.ChatItem chat = new ZaltaZo.Common.ChatItem() { JsonChat = opeToSend.JsonOperation, KeyMembers = opeToSend.KeyMembers, Logged = _database.CurrentUserCommon, ObjectName = opeToSend.ObjectName, TypeOperation = opeToSend.TypeOperation, KeyObject = opeToSend.KeyObject, KeyGroup = opeToSend.KeyGroup, HasToSendNotification = hasNotification, Photo = photoToSend };
            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(chat, "user/chatoperation", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            if (string.IsNullOrEmpty(result.CodeReply))
            {
                Message msg;
                // Only a POST of Messages with JSON is deserialized. Other chat operations just
                // leave the queue.
                if (opeToSend.ObjectName == "Messages" && !string.IsNullOrEmpty(opeToSend.JsonOperation) && opeToSend.TypeOperation == "POST")
                {
                    msg = JsonConvert.DeserializeObject<Message>(opeToSend.JsonOperation);
                }
                else
                {
                    msg = null;
                }
                try
                {
                    // The queued operation is deleted and the message set to Sent in one
                    // transaction. The table is chosen by GetNameTable from the group type.
                    await _database.TransactionInit();
                    _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                    if (msg != null)
                    {
                        msg.State = (int)MessageStates.Sent;
                        _database.DataServiceMessages.SetStateMessageGroup(TypeGroupViewModel.GetNameTable(opeToSend.IdTypeGroup), opeToSend.KeyGroup, opeToSend.KeyObject, msg.State);
                        // The stored state is read back after the update. If the message is not
                        // found, Sent is kept.
                        msg.State = _database.DataServiceMessages.GetMessage(opeToSend.KeyObject)?.State ?? msg.State;
                    }
                    _database.TransactionCommit();
                }
                catch (Exception e)
                {
                    _database.TransactionRollback();
                    throw e;
                }
                // "UpdateStateMessageObj" is published after the commit with the group key,
                // message key and state.
                if (opeToSend.ObjectName == "Messages" && msg != null)
                {
                    MessagingCenter.Send(this as object, "UpdateStateMessageObj", (msg.KeyGroup, msg.Key, msg.State));
                }
                return (true, string.Empty);
            }
            return (false, _serverErrors.GetTextError(result.CodeReply));
        }

        /// <summary>
        /// The queued JSON is already a complete GroupMembersChanged request; only Logged is
        /// replaced with the current user before it is posted.
        /// </summary>
        private async Task<(bool, string)> UpdateGroupMembersChanged(OperationToSend opeToSend)
        {
            ZaltaZo.Common.GroupMembersChanged requestObj = JsonConvert.DeserializeObject<ZaltaZo.Common.GroupMembersChanged>(opeToSend.JsonOperation);
            requestObj.Logged = _database.CurrentUserCommon;

            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(requestObj, "user/UpdateGroupMembers", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            if (string.IsNullOrEmpty(result.CodeReply))
            {
                _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                return (true, string.Empty);
            }
            return (false, _serverErrors.GetTextError(result.CodeReply));
        }

        /// <summary>
        /// Posts a queued update to "user/UpdateObjectMet". The photo argument is empty for PUT and
        /// PUTANNEXE, and is the object's photo for PUTIMAGE.
        /// </summary>
        private async Task<(bool, string)> UpdateObjectMetAsync(OperationToSend opeToSend, string photo)
        {
            // KeyGroup goes through TaskObjRepeat.GetKeyGroupOriginal, and ParametersToSend
            // travels as InfoExtra.
            ZaltaZo.Common.ChatItem chat = new ZaltaZo.Common.ChatItem()
            {
                JsonChat = opeToSend.JsonOperation,
                KeyMembers = opeToSend.KeyMembers,
                Logged = _database.CurrentUserCommon,
                ObjectName = opeToSend.ObjectName,
                TypeOperation = opeToSend.TypeOperation,
                KeyObject = opeToSend.KeyObject,
                Photo = photo,
                KeyGroup = TaskObjRepeat.GetKeyGroupOriginal(opeToSend.KeyGroup),
                HasToSendNotification = opeToSend.HasToSendNotification,
                InfoExtra = opeToSend.ParametersToSend
            };
            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(chat, "user/UpdateObjectMet", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            if (string.IsNullOrEmpty(result.CodeReply))
            {
                _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                return (true, string.Empty);
            }
            return (false, _serverErrors.GetTextError(result.CodeReply));
        }

        /// <summary>
        /// TypeOperation is passed through, so the server receives DELETE and DELETEFROMSERVER as
        /// different requests. The queued row is removed in a transaction only after an empty
        /// CodeReply.
        /// </summary>
        private async Task<(bool, string)> DeleteObjectMetAsync(OperationToSend opeToSend)
        {
            ZaltaZo.Common.Group groupObj = new ZaltaZo.Common.Group { IdTypeGroup = opeToSend.IdTypeGroup, JsonGroup = opeToSend.JsonOperation, KeyGroup = opeToSend.KeyGroup, KeyMembers = opeToSend.KeyMembers, MainAdmin = _database.CurrentUserCommon, TypeOperation = opeToSend.TypeOperation };
            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(groupObj, "user/DeleteObjectMet", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            if (string.IsNullOrEmpty(result.CodeReply))
            {
                try
                {
                    await _database.TransactionInit();
                    _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                    _database.TransactionCommit();
                }
                catch (Exception e)
                {
                    _database.TransactionRollback();
                    throw e;
                }
                return (true, string.Empty);
            }
            return (false, _serverErrors.GetTextError(result.CodeReply));
        }

        /// <summary>
        /// The queued KeyGroup identifies the annex. The request's KeyGroup is the original group
        /// key from GetKeyGroupOriginal, and the annex key travels in a single Annexeds entry with
        /// empty JSON.
        /// </summary>
        private async Task<(bool, string)> DeleteObjectMetAnnexeAsync(OperationToSend opeToSend)
        {
            ZaltaZo.Common.Group groupObj = new ZaltaZo.Common.Group
            {
                IdTypeGroup = opeToSend.IdTypeGroup,
                JsonGroup = opeToSend.JsonOperation,
                KeyGroup = TaskObjRepeat.GetKeyGroupOriginal(opeToSend.KeyGroup),
                KeyMembers = opeToSend.KeyMembers,
                MainAdmin = _database.CurrentUserCommon,
            };
            groupObj.Annexeds = new List<ZaltaZo.Common.GroupAnnexed>();
            ZaltaZo.Common.GroupAnnexed annexed = new ZaltaZo.Common.GroupAnnexed() { JsonGroup = string.Empty, KeyGroupAnnexed = opeToSend.KeyGroup };
            groupObj.Annexeds.Add(annexed);
            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(groupObj, "user/DeleteObjectMetAnnexe", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            if (string.IsNullOrEmpty(result.CodeReply))
            {
                try
                {
                    await _database.TransactionInit();
                    _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                    _database.TransactionCommit();
                }
                catch (Exception e)
                {
                    _database.TransactionRollback();
                    throw e;
                }
                return (true, string.Empty);
            }
            return (false, _serverErrors.GetTextError(result.CodeReply));
        }

        /// <summary>
        /// Blocks or unblocks a user profile, with the target user key stored as plain text in
        /// JsonOperation. Only a transport error counts as failure; the response itself is not
        /// inspected.
        /// </summary>
        public async Task<(bool, string)> BlockUnlockUserProfileAsync(OperationToSend opeToSend)
        {
            ZaltaZo.Common.UserBlockUnlock requestObj = new ZaltaZo.Common.UserBlockUnlock();
            requestObj.Logged = _database.CurrentUserCommon;
            requestObj.KeyUser = opeToSend.JsonOperation;
            // Any TypeOperation other than "BLOCK" or "UNLOCK" returns an error and leaves the row
            // queued, so SyncAllLocalAsync stops at it on every run.
            if (opeToSend.TypeOperation == "BLOCK")
            {
                requestObj.Blocked = true;
            }
            else if (opeToSend.TypeOperation == "UNLOCK")
            {
                requestObj.Blocked = false;
            }
            else
            {
                return (false, "Bad type operation");
            }

            (System.Net.Http.HttpResponseMessage result, string errorTxt) = await _httpClient.PostAsyncSimple(requestObj, "user/BlockUnlockUser", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
            return (true, string.Empty);
        }

        /// <summary>
        /// Reuses the block request type: KeyUser comes from JsonOperation and Blocked keeps its
        /// default. As with blocking, only a transport error keeps the row queued.
        /// </summary>
        public async Task<(bool, string)> SendPermisGroupAsync(OperationToSend opeToSend)
        {
            ZaltaZo.Common.UserBlockUnlock requestObj = new ZaltaZo.Common.UserBlockUnlock
            {
                Logged = _database.CurrentUserCommon,
                KeyUser = opeToSend.JsonOperation
            };
            (System.Net.Http.HttpResponseMessage result, string errorTxt) = await _httpClient.PostAsyncSimple(requestObj, "user/SendPermisGroup", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
            return (true, string.Empty);
        }

        /// <summary>
        /// Sends a queued profile change. The local profile is copied into the shared-library type,
        /// and the raw JSON is also sent in JsonUserProfile.
        /// </summary>
        public async Task<(bool, string)> RegisterUserProfileAsync(OperationToSend opeToSend)
        {
            UserProfile send = JsonConvert.DeserializeObject<UserProfile>(opeToSend.JsonOperation);
            ZaltaZo.Common.UserProfile userProfile = send.CopyDataCommon();
            userProfile.JsonUserProfile = opeToSend.JsonOperation;
            userProfile.Logged = _database.CurrentUserCommon;
            userProfile.ObjectName = opeToSend.ObjectName;
            // For POST the photo is uploaded before the profile update. DELETE sends no photo. Any
            // other TypeOperation fails and stays queued.
            if (opeToSend.TypeOperation == "POST")
            {
                if (!string.IsNullOrEmpty(send.PhotoUser))
                {
                    await UserPhotoViewModel.UploadImageAsync(send.PhotoUser);
                }
                (System.Net.Http.HttpResponseMessage result, string errorTxt) = await _httpClient.PostAsyncSimple(userProfile, "user/userprofileupdate", false);
                if (!string.IsNullOrEmpty(errorTxt))
                {
                    return (false, _serverErrors.GetTextError(errorTxt));
                }
                _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                return (true, string.Empty);
            }
            else if (opeToSend.TypeOperation == "DELETE")
            {
                (System.Net.Http.HttpResponseMessage result, string errorTxt) = await _httpClient.PostAsyncSimple(userProfile, "user/UserProfileDelete", false);
                if (!string.IsNullOrEmpty(errorTxt))
                {
                    return (false, _serverErrors.GetTextError(errorTxt));
                }
                _database.DataServiceSync.DeleteOperationToSend(opeToSend.Key);
                return (true, string.Empty);
            }
            return (false, "Bad type operation");
        }

        /// <summary>
        /// Not queued: the profile is copied, Logged is set on the copy, and it is sent together
        /// with fromKeyUser. Only a transport error is reported.
        /// </summary>
        public async Task<(bool, string)> DeleteProfileFromContact(UserProfile userProfileToDelte, string fromKeyUser)
        {
            ZaltaZo.Common.UserProfile2 send = new ZaltaZo.Common.UserProfile2
            {
                UserProfileObj = userProfileToDelte.CopyDataCommon(),
                KeyUser = fromKeyUser,
            };
            send.UserProfileObj.Logged = _database.CurrentUserCommon;
            (System.Net.Http.HttpResponseMessage result, string errorTxt) = await _httpClient.PostAsyncSimple(send, "user/UserProfileDeleteFromUser", false);
            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            return (true, string.Empty);
        }

        /// <summary>
        /// Searches contacts on the server and turns the results into local profiles through
        /// GetUserProfileFromServer. A reply with no body gives the general server-exception text.
        /// </summary>
        public async Task<(string, List<UserProfile>)> ContactSearchAsync(string identifier, string description)
        {
            ZaltaZo.Common.UserProfileRequest request = new ZaltaZo.Common.UserProfileRequest { Identifier = identifier, Description = description, Logged = _database.CurrentUserCommon };
            (ZaltaZo.Common.ListUserProfiles result, string errorTxt) = await _httpClient.PostAsyncObj<ZaltaZo.Common.ListUserProfiles>(request, "user/ContactSearch", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (_serverErrors.GetTextError(errorTxt), null);
            }
            if (result != null && string.IsNullOrEmpty(result.MessageError))
            {
                List<UserProfile> listData = await GetUserProfileFromServer(result.Users);
                return (string.Empty, listData);
            }
            else if (result != null)
            {
                return (_serverErrors.GetTextError(result.MessageError), null);
            }
            return (_serverErrors.ServerExceptionText, null);
        }

        /// <summary>
        /// Builds one local profile per server profile, keeping the order of the list. It prefers
        /// the stored profile, read without the cache. Otherwise it converts the server data,
        /// downloads the photo and copies Description into Nickname. Converted profiles are not
        /// saved here. The list must not be null.
        /// </summary>
        public async Task<List<UserProfile>> GetUserProfileFromServer(List<ZaltaZo.Common.UserProfile> listUsers)
        {
            List<UserProfile> listResult = new List<UserProfile>();
            foreach (var item in listUsers)
            {
                UserProfile local = _database.DataServiceUserProfile.GetUserProfileWithoutCache(item.KeyUserProfile);
                if (local != null)
                {
                    listResult.Add(local);
                }
                else
                {
                    local = UserProfile.GetUserProfileLocalFromServer(item);
                    if (!string.IsNullOrEmpty(local.PhotoUser))
                    {
                        await UserPhotoViewModel.DownloadImageAsync(local.PhotoUser);
                    }
                    local.Nickname = local.Description;
                    listResult.Add(local);
                }
            }
            return listResult;
        }

        /// <summary>
        /// Searches public groups on the server. It returns the groups that are not yet stored
        /// locally, each paired with its admin's profile.
        /// </summary>
        public async Task<(string, List<(Group, UserProfile)>)> GroupSearchAsync2(string keyGroup, string themes)
        {
            ZaltaZo.Common.UserProfileRequest request = new ZaltaZo.Common.UserProfileRequest { Identifier = keyGroup, Logged = _database.CurrentUserCommon, Description = themes };
            (List<ZaltaZo.Common.SubscriptionInfo> result, string errorTxt) = await _httpClient.PostAsyncObj<List<ZaltaZo.Common.SubscriptionInfo>>(request, "user/GroupSearch2", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (_serverErrors.GetTextError(errorTxt), null);
            }
            if (result != null)
            {
                // An empty list from the server is treated as a server error. A single entry with
                // no JSON means no matches and returns an empty list.
                if (result.Count == 0)
                {
                    return (_serverErrors.ServerExceptionText, null);
                }
                if (result.Count == 1 && string.IsNullOrEmpty(result[0].JsonSubscription))
                {
                    return (string.Empty, new List<(Group, UserProfile)>());
                }
                List<(Group, UserProfile)> listResult = new List<(Group, UserProfile)>();

                foreach (var itemResult in result)
                {
                    Group group = default;
                    UserProfile userProfile = default;
                    bool add = false;
                    // Groups already in the local database are skipped. For new groups, the photo
                    // is downloaded before the group is offered.
                    if (!string.IsNullOrEmpty(itemResult.JsonSubscription))
                    {
                        group = JsonConvert.DeserializeObject<Group>(itemResult.JsonSubscription);
                        if (_database.DataServiceGroups.GetGroup(group.KeyGroup) == null)
                        {
                            if (!string.IsNullOrEmpty(group.PhotoGroup))
                            {
                                await GroupNewViewModel.DownloadImageAsync(group.IdTypeGroup, group.KeyGroup, group.PhotoGroup, true, string.Empty);
                            }
                            add = true;
                        }
                    }
                    // The admin profile is looked up only for groups that are kept. A local copy
                    // is used when there is one; otherwise the server data is converted and its
                    // photo downloaded.
                    if (itemResult.ProfileAdmin != null && add)
                    {
                        userProfile = _database.DataServiceUserProfile.GetUserProfileWithoutCache(itemResult.ProfileAdmin.KeyUserProfile);
                        if (userProfile == null)
                        {
                            userProfile = UserProfile.GetUserProfileLocalFromServer(itemResult.ProfileAdmin);
                            if (!string.IsNullOrEmpty(userProfile.PhotoUser))
                            {
                                await UserPhotoViewModel.DownloadImageAsync(userProfile.PhotoUser);
                            }
                            userProfile.Nickname = userProfile.Description;
                        }
                    }

                    // An entry without a group or an admin profile is left out.
                    if (add && group != null && userProfile != null)
                    {
                        listResult.Add((group, userProfile));
                    }
                    group = default;
                    userProfile = default;
                }
                return (string.Empty, listResult);
            }
            return (_serverErrors.ServerExceptionText, null);
        }

        /// <summary>
        /// Applies one operation pushed to the device when it directly follows the last applied
        /// one. It falls back to a full SyncAllAsync when another sync is running or when
        /// operations are missing. Exceptions from the direct path reach the caller; IsBusy is
        /// cleared in the finally block.
        /// </summary>
        public async Task TryAddOperationAsync(Operation ope)
        {
            // SyncAllAsync waits for the running sync to clear IsBusy, so the pushed operation is
            // picked up by that later full sync instead of here.
            if (IsBusy)
            {
                (bool isOk, string errorTxt1) = await SyncAllAsync();
                if (!isOk)
                {
                    _database.AddException("TryAddOperation", errorTxt1);
                }
                return;
            }

            try
            {
                IsBusy = true;
                long nextOperacion = _database.DataServiceSync.GetNextOperation();
                // The stored value is the KeyOp of the last applied operation. For example, a
                // stored 41 and a KeyOp of 42 match, so the operation is applied here. A stored 39
                // against 42 means operations are missing, and a stored value of 42 or more means
                // it was already applied, so nothing is done.
                if (nextOperacion == (NumberText.ConvertToNum(ope.KeyOp) - 1))
                {
                    // The helpers are reset before the operation, as SyncAllAsync does before each
                    // batch.
                    _syncGroup.InitProcess();
                    _syncGroupMember.InitProcess();
                    _syncMessage.InitProcess();
                    _syncUserProfile.InitProcess();
                    await ProcessOperation1Async(ope, 0);
                    try
                    {
                        await _database.TransactionInit();
                        // Phase 2 and SetNext share one transaction, so the pointer moves only
                        // when the changes are committed. firstTime is false here, unlike
                        // SyncAllAsync before login step 8.
                        await ProcessOperation2Async(ope, 0, false);
                        _database.DataServiceSync.SetNext(ope.KeyOp);
                        _database.TransactionCommit();
                    }
                    catch (Exception e)
                    {
                        _database.TransactionRollback();
                        throw e;
                    }
                    // The server is told the new last operation after the commit. A failure
                    // throws, which skips phase 3 and the local sync.
                    string errorTxt = await SendOperationsOKAsync();
                    if (!string.IsNullOrEmpty(errorTxt))
                    {
                        throw new Exception(errorTxt);
                    }
                    if (ProcessOperation3Async(ope, 0))//Se usa para actualizar la pantalla de inbox
                    {
                        MainViewModel main = AppShellViewModel.GetMainVM();
                        if (main != null)
                        {
                            main.RefreshMain(false, true);
                        }
                    }

                    (bool result, string txtResult) = await SyncAllLocalAsync(true);
                    // A failed local sync shows a dialog and then throws, so the caller also sees
                    // the failure.
                    if (!result)
                    {
                        DialogService.MessageSimple("Sincronización Local", txtResult);
                        throw new Exception(txtResult);
                    }
                }
                else if (nextOperacion < (NumberText.ConvertToNum(ope.KeyOp) - 1))
                {
                    // The flag is cleared first because SyncAllAsync waits until IsBusy is false.
                    IsBusy = false;
                    (bool isOk, string errorTxt1) = await SyncAllAsync();
                    if (!isOk)
                    {
                        _database.AddException("TryAddOperation", errorTxt1);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Posts the queued local operations in queue order and stops at the first failure. That
        /// failure is logged and returned, and the remaining rows stay for the next run. Backup
        /// mode or missing internet returns at once without touching IsBusy. Exceptions become
        /// (false, message).
        /// </summary>
        public async Task<(bool, string)> SyncAllLocalAsync(bool mainThread)
        {
            if (AppShellViewModel.IsBackup)
            {
                return (false, "Backup");
            }
            if (!InternetAvailable)
            {
                return (false, "Not Internet");
            }
            try
            {
                // With mainThread false, the method waits for IsBusy and any backup to end, then
                // owns the flag and clears it in finally. With true, the caller already holds the
                // flag.
                if (!mainThread)
                {
                    while (IsBusy || AppShellViewModel.IsBackup)
                    {
                        await Task.Delay(1000);
                    }
                    IsBusy = true;
                }
                List<OperationToSend> opeToSends = _database.DataServiceSync.GetOperationsToSend(string.Empty);
                foreach (OperationToSend opToSend in opeToSends)
                {
                    // Dispatch uses ObjectName and TypeOperation; each handler deletes its row on
                    // success. Token registration failures are logged under "RegisterToken", all
                    // others under "SyncLocal". Pairs not listed are simply deleted.
                    if (opToSend.ObjectName == "Groups" && opToSend.TypeOperation == "POST")
                    {
                        (bool isOk, string errorTxt) = await RegisterGroupAsync(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (false, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "GroupMembers" && opToSend.TypeOperation == "ACCEPT")
                    {
                        string errorTxt = await GroupAcceptanceAsync(opToSend);
                        if (!string.IsNullOrEmpty(errorTxt))
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (false, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "GroupMembers" && opToSend.TypeOperation == "CHANGEADMIN")
                    {
                        string errorTxt = await ChangeAdminAsync(opToSend);
                        if (!string.IsNullOrEmpty(errorTxt))
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (false, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "GroupMembers" && opToSend.TypeOperation == "CHANGEPROFILE")
                    {
                        string errorTxt = await ChangeProfileAsync(opToSend);
                        if (!string.IsNullOrEmpty(errorTxt))
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (false, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "Groups" && (opToSend.TypeOperation == "PUT" || opToSend.TypeOperation == "PUTANNEXE"))
                    {
                        (bool isOk, string errorTxt) = await UpdateObjectMetAsync(opToSend, string.Empty);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "Groups" && opToSend.TypeOperation == "PUTIMAGE")
                    {
                        // The JSON type is chosen by IdTypeGroup. An unknown type throws, which
                        // the outer catch turns into (false, "Type not defined").
                        IGroup ig;
                        if (opToSend.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                        {
                            ig = JsonConvert.DeserializeObject<Group>(opToSend.JsonOperation);
                        }
                        else if (opToSend.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                        {
                            ig = JsonConvert.DeserializeObject<Meeting>(opToSend.JsonOperation);
                        }
                        else if (opToSend.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                        {
                            ig = JsonConvert.DeserializeObject<TaskObj>(opToSend.JsonOperation);
                        }
                        else if (opToSend.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                        {
                            ig = JsonConvert.DeserializeObject<Folder>(opToSend.JsonOperation);
                        }
                        else if (opToSend.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                        {
                            ig = JsonConvert.DeserializeObject<GroupDialog2>(opToSend.JsonOperation);
                        }
                        else
                        {
                            throw new Exception("Type not defined");
                        }
                        // Folders upload their item files through UploadImagesFolder(Folder),
                        // while other types upload PhotoGroup. PhotoGroup is then sent with the
                        // update in both cases.
                        if (ig.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                        {
                            await UploadImagesFolder(ig as Folder);
                        }
                        else if (!string.IsNullOrEmpty(ig.PhotoGroup))
                        {
                            await GroupNewViewModel.UploadImageAsync(ig.PhotoGroup);
                        }
                        (bool isOk, string errorTxt) = await UpdateObjectMetAsync(opToSend, ig.PhotoGroup);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "Groups" && (opToSend.TypeOperation == "DELETE" || opToSend.TypeOperation == "DELETEFROMSERVER"))
                    {
                        (bool isOk, string errorTxt) = await DeleteObjectMetAsync(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "Groups" && opToSend.TypeOperation == "DELETEANNEXE")
                    {
                        (bool isOk, string errorTxt) = await DeleteObjectMetAnnexeAsync(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "Messages")
                    {
                        (bool isOk, string errorTxt) = await SendMessageAsync(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "UserProfiles" && (opToSend.TypeOperation == "BLOCK" || opToSend.TypeOperation == "UNLOCK"))
                    {
                        (bool isOk, string errorTxt) = await BlockUnlockUserProfileAsync(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if ((opToSend.ObjectName == "UserProfiles" || opToSend.ObjectName == "Groups") && opToSend.TypeOperation == "SENDPERMISGROUP")
                    {
                        (bool isOk, string errorTxt) = await SendPermisGroupAsync(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "UserProfiles" && (opToSend.TypeOperation == "POST" || opToSend.TypeOperation == "DELETE"))
                    {
                        (bool isOk, string errorTxt) = await RegisterUserProfileAsync(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "GroupMembers" && opToSend.TypeOperation == "GROUPMEMBERLISTCHANGED")
                    {
                        (bool isOk, string errorTxt) = await UpdateGroupMembersChanged(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("SyncLocal", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else if (opToSend.ObjectName == "REGISTER_TOKEN" && opToSend.TypeOperation == "POST")
                    {
                        (bool isOk, string errorTxt) = await RegisterPhoneAsync(opToSend);
                        if (!isOk)
                        {
                            _database.AddException("RegisterToken", errorTxt);
                            return (isOk, errorTxt);
                        }
                    }
                    else
                    {
                        //Si es un tipo de operación distinto solo se elimina
                        _database.Delete(opToSend);
                    }
                }
                // Reached only when every queued row was handled or deleted.
                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
            finally
            {
                // The flag is released only when this call took it.
                if (!mainThread)
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Full two-way sync. It repeats rounds of pushing local changes, fetching server
        /// operations and applying them in batches until nothing is left, with a limit on the
        /// number of rounds. Errors return (false, text). After the first complete sync, acceptance
        /// states are corrected and the user moves to login step 8.
        /// </summary>
        public async Task<(bool, string)> SyncAllAsync()
        {
            bool messageNew = false;
            // Without internet, the loop body returns on the first check.
            while (!InternetAvailable)
            {
                return (false, "Not Internet");
            }
            // The wait happens before the try block, so a sync that never started does not clear
            // another caller's flag.
            while (IsBusy || AppShellViewModel.IsBackup)
            {
                await Task.Delay(1000);
            }
            try
            {
                IsBusy = true;
                // With no logged-in user there is nothing to sync, and success is returned.
                if (_database.CurrentUserCommon == null)
                {
                    return (true, string.Empty);
                }
                bool hayOperations = true;
                int countMax = 0;
                while (hayOperations)
                {
                    //Primero sincronizamos todas las operaciones posibles
                    (bool isOk, string errorTxt) = await SyncAllLocalAsync(true);
                    if (!isOk)
                    {
                        DialogService.MessageSimple("Sincronización Local", errorTxt);
                        return (false, errorTxt);
                    }
                    // The request sends the last applied operation together with the processed and
                    // read entries that the server may now delete. Those entries are marked as
                    // sent only after the reply came back without errors.
                    ZaltaZo.Common.SendNextOperations requestObj = new ZaltaZo.Common.SendNextOperations
                    {
                        Logged = _database.CurrentUserCommon,
                        NextOperation = _database.DataServiceSync.GetNextOperation(),
                        OperationsProcessedToDelete = _database.DataServiceSync.GetOperationsProcessedToDelete(_database.CurrentUser.CodeInstall),
                        OperationsReadToDelete = _database.DataServiceSync.GetOperationsReadToDelete(_database.CurrentUser.CodeInstall)
                    };

                    (ZaltaZo.Common.ListOperations result, string errorTxt2) = await _httpClient.PostAsyncObj<ZaltaZo.Common.ListOperations>(requestObj, "user/operations", false);

                    if (!string.IsNullOrEmpty(errorTxt2))
                    {
                        return (false, _serverErrors.GetTextError(errorTxt2));
                    }
                    // MessageError is compared with the empty string, so a null MessageError is
                    // also reported as an error.
                    if (result.MessageError != string.Empty)
                    {
                        return (false, _serverErrors.GetTextError(result.MessageError));
                    }
                    _database.DataServiceSync.OperationsProcessedToDeleteSent(requestObj.OperationsProcessedToDelete);
                    _database.DataServiceSync.OperationsReadToDeleteSent(requestObj.OperationsReadToDelete);
                    // A reply with more than one operation asks for another round. The loop
                    // condition below can also continue it.
                    hayOperations = result.Operations.Count > 1;
                    int indInit = 0;
                    // Operations are applied in batches of consecutive entries that share a KeyOp.
                    // For example, KeyOps A, A, B form one batch for indexes 0 and 1, then a
                    // second batch for index 2.
                    while (indInit < result.Operations.Count)
                    {
                        _syncGroup.InitProcess();
                        _syncGroupMember.InitProcess();
                        _syncMessage.InitProcess();
                        _syncUserProfile.InitProcess();
                        //Antes de realizar todas las operaciones debo buscar las fotos de los usuarios
                        int indEnd = indInit;
                        // Phase 1 runs for the whole batch before the transaction opens, because
                        // it may fetch user profiles over the network.
                        string opNow = result.Operations[indEnd].KeyOp;
                        while (indEnd < result.Operations.Count)
                        {
                            await ProcessOperation1Async(result.Operations[indEnd], indEnd);
                            indEnd++;
                            if (indEnd >= result.Operations.Count || opNow != result.Operations[indEnd].KeyOp)
                            {
                                break;
                            }
                        }
                        int countOKs = 0;
                        // Phase 3 runs only when the transaction succeeded.
                        bool transOK = true;
                        try
                        {
                            //Recorro la lista
                            if (result.Operations.Count > 0)
                            {
                                await _database.TransactionInit();
                                for (int i = indInit; i < indEnd; i++)
                                {
                                    // firstTime stays true until the user reaches login step 8,
                                    // which happens only at the end of the first complete sync.
                                    await ProcessOperation2Async(result.Operations[i], i, !(_database.CurrentUser.IsLoginStep == 8));
                                    countOKs++;
                                }
                                // SetNext stores the last KeyOp of the batch inside the same
                                // transaction as the changes.
                                _database.DataServiceSync.SetNext(result.Operations[indEnd - 1].KeyOp);
                                _database.TransactionCommit();
                            }
                        }
                        catch (Exception e)
                        {
                            _database.TransactionRollback();
                            transOK = false;
                            // After a rollback, the pointer is still moved past the batch outside
                            // the transaction, so a failed batch is logged and not fetched again.
                            _database.DataServiceSync.SetNext(result.Operations[indEnd - 1].KeyOp);
                            _database.AddException("Sync", e.Message);
                        }
                        // The server is told the new position after every batch. A failure here
                        // ends the sync with its text.
                        if (result.Operations.Count > 0)
                        {
                            string errorTxtOK = await SendOperationsOKAsync();
                            if (!string.IsNullOrEmpty(errorTxtOK))
                            {
                                return (false, errorTxtOK);
                            }
                        }
                        // messageNew collects whether any phase-3 call asked for a screen refresh.
                        for (int j = indInit; j < indEnd; j++)
                        {
                            bool messageAdd = false;
                            if (transOK) //Se usa para actualizar la pantalla de inbox
                            {
                                messageAdd = ProcessOperation3Async(result.Operations[j], j);
                            }
                            messageNew |= messageAdd;
                        }

                        // The next batch starts where this one ended, so every index is handled
                        // exactly once.
                        indInit = indEnd;
                    }
                    // Delivery and read states reported by the server are applied after all
                    // operations of this round.
                    if (result.OperationsProcessedAndRead.Count > 0)
                    {
                        ProcessReceived(result.OperationsProcessedAndRead);
                    }
                    //Si no quedan operaciones para todos los socios, se procesan los cambios locales si los hubiera.                    
                    //Si hubo cambios se revuelve el loco
                    //Si no hubo cambios y no hubo nuevos grupos, si se actualizaron los datos de un grupo, también se revuelve el loco.
                    hayOperations = (hayOperations || await _syncGroup.UpdateGroupsState() || _database.DataServiceSync.GetOperationsToSendCount() > 0) && countMax < 50;
                    countMax++;
                }
                // Se actualizan los grupos. Cuando respondo que la entrada es válida, no se actualiza el estado de aceptación local.

                if (_database.CurrentUser.IsLoginStep != 8)
                {
                    // Runs once, on the first complete sync, then the user is saved at step 8.
                    CorrectAcceptedGroup(_database.CurrentUser.KeyUser);
                    _database.CurrentUser.IsLoginStep = 8;
                    _database.UpdateUser(_database.CurrentUser);
                }

                // The main screen is refreshed at most once, at the end.
                if (messageNew)
                {
                    MainViewModel main = AppShellViewModel.GetMainVM();
                    if (main != null)
                    {
                        main.RefreshMain(false, true);
                    }
                }
                return (true, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Applies the delivery and read states the server reports for objects sent from this
        /// device. Every item is recorded with InsertOperationProcessRead so its entry can later be
        /// sent back for deletion by SyncAllAsync. A transaction failure is rethrown.
        /// </summary>
        public void ProcessReceived(List<ZaltaZo.Common.OperationProcessRead> operationOKs)
        {
            // El estado de los eventos que son válidos cuando se responde que son válidos en cuanto a la acción.
            foreach (ZaltaZo.Common.OperationProcessRead item in operationOKs)
            {
                // For messages, the state is written to the table of the message's group type and
                // then published as "UpdateStateMessageObj".
                if (item.ObjectName == "Messages")
                {
                    // Se busca el mensaje a actualizar
                    Message msg = _database.DataServiceMessages.GetMessage(item.KeyObject);
                    if (msg != null)
                    {
                        msg.State = item.State;
                        try
                        {
                            _database.TransactionInit();
                            _database.DataServiceMessages.SetStateMessageGroup(TypeGroupViewModel.GetNameTable(msg.IdTypeGroup), msg.KeyGroup, msg.Key, msg.State);
                            _database.TransactionCommit();
                        }
                        catch (Exception e)
                        {
                            _database.TransactionRollback();
                            throw e;
                        }
                        // Solo se actualiza la entidad de mensaje
                        MessagingCenter.Send(this as object, "UpdateStateMessageObj", (msg.KeyGroup, msg.Key, msg.State));
                    }
                }
                else if (item.ObjectName == "GroupMembers" || item.ObjectName == "Groups" || item.ObjectName == "Personal")
                {
                    // Se busca el miembro del grupo a actualizar
                    try
                    {
                        // KeyObject holds the member-list key and the user key separated by ';'. A
                        // malformed key throws inside the try block and is ignored, but the item
                        // is still recorded below.
                        string[] keys = item.KeyObject.Split(';');
                        _database.DataServiceGroups.SetStateGroupMember(keys[0], keys[1], item.State); // Se actualiza directamente la base de datos ya que no se hace nada con este estado
                        GroupNewViewModel.UpdateStateGroupMemberObj(this, keys[0], keys[1]);
                    }
                    catch (Exception)
                    {
                        //No hacemos nada
                    }
                }
                _database.DataServiceSync.InsertOperationProcessRead(item.KeyEntryServer, item.State);
            }
        }

        /// <summary>
        /// Tells the server the KeyOp of the last operation this device applied.
        /// </summary>
        public async Task<string> SendOperationsOKAsync()
        {
            // The server is given the stored last-applied KeyOp. Only a transport error produces
            // text; the response body is ignored.
            ZaltaZo.Common.SendNextOperations requestObj = new ZaltaZo.Common.SendNextOperations();
            requestObj.Logged = _database.CurrentUserCommon;
            requestObj.NextOperation = _database.DataServiceSync.GetNextOperation();
            //Se envían la próxima operacion a realizar
            (System.Net.Http.HttpResponseMessage result, string errorTxt) = await _httpClient.PostAsyncSimple(requestObj, "user/OperationsProcessed", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return _serverErrors.GetTextError(errorTxt);
            }
            return string.Empty;
        }

        /// <summary>
        /// Phase 1, before the transaction: it makes sure the user profiles an operation refers to
        /// are stored locally. A profile that cannot be fetched is logged under "UP" and does not
        /// stop the sync.
        /// </summary>
        private async Task ProcessOperation1Async(ZaltaZo.Common.Operation item, int ind)
        {
            //Si el usuario no está en mi DB solicito la info al servidor
            switch (item.ObjectName)
            {
                case "Groups":
                    string keyProfile1 = await _syncGroup.ProcessOperationGroup1Async(item, ind);
                    if (!string.IsNullOrEmpty(keyProfile1))
                    {
                        // The group helper may return several profile keys separated by commas. A
                        // value whose first comma is at index 0, such as ",U7_1", takes the
                        // single-key branch and is fetched as one key.
                        if (keyProfile1.IndexOf(',') > 0)
                        {
                            string[] keyProfiles = keyProfile1.Split(',');
                            foreach (string keyProfile in keyProfiles)
                            {
                                if (!string.IsNullOrEmpty(keyProfile))
                                {
                                    (bool userProfileOK, _) = await GetUserProfileAsync(keyProfile);
                                    if (!userProfileOK)
                                    {
                                        _database.AddException("UP", "Can not get User Profile " + keyProfile);
                                    }
                                }
                            }
                        }
                        else
                        {
                            (bool userProfileOK, _) = await GetUserProfileAsync(keyProfile1);
                            if (!userProfileOK)
                            {
                                _database.AddException("UP", "Can not get User Profile " + keyProfile1);
                            }
                        }
                    }
                    break;
                case "GroupMembers":
                    // The member helper returns at most one profile key to fetch.
                    string keyProfile2 = _syncGroupMember.ProcessOperationGroupMember1Async(item, ind);
                    if (!string.IsNullOrEmpty(keyProfile2))
                    {
                        (bool userProfileOK, _) = await GetUserProfileAsync(keyProfile2);
                        if (!userProfileOK)
                        {
                            _database.AddException("UP", "Can not get User Profile " + keyProfile2);
                        }
                    }
                    break;
                case "Messages":
                    await _syncMessage.ProcessOperationMessage1Async(item, ind);
                    break;
                case "UserProfiles":
                    await _syncUserProfile.ProcessOperationUserProfile1Async(item, ind);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Phase 2 runs inside the caller's transaction and writes the operation to the database.
        /// Only the message helper is awaited, and firstTime reaches only the group and member
        /// helpers.
        /// </summary>
        private async Task ProcessOperation2Async(ZaltaZo.Common.Operation item, int ind, bool firstTime)
        {
            switch (item.ObjectName)
            {
                case "Groups":
                    _syncGroup.ProcessOperationGroup2Async(item, ind, firstTime);
                    break;
                case "GroupMembers":
                    _syncGroupMember.ProcessOperationGroupMember2Async(item, ind, firstTime);
                    break;
                case "Messages":
                    await _syncMessage.ProcessOperationMessage2Async(item, ind);
                    break;
                case "UserProfiles":
                    _syncUserProfile.ProcessOperationUserProfile2Async(item, ind);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Phase 3 runs after commit and reports whether the inbox needs a refresh. The
        /// user-profile helper is called, but its result is not used, so those operations return
        /// false.
        /// </summary>
        private bool ProcessOperation3Async(ZaltaZo.Common.Operation item, int ind)
        {
            bool result = false;
            switch (item.ObjectName)
            {
                case "Groups":
                    result = _syncGroup.ProcessOperationGroup3Async(item, ind);
                    break;
                case "GroupMembers":
                    result = _syncGroupMember.ProcessOperationGroupMember3Async(item, ind);
                    break;
                case "Messages":
                    result = _syncMessage.ProcessOperationMessage3Async(item, ind);
                    break;
                case "UserProfiles":
                    _syncUserProfile.ProcessOperationUserProfile3Async(item, ind);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns null on a transport error or an empty reply. Otherwise it returns local profiles
        /// built by GetUserProfileFromServer.
        /// </summary>
        public async Task<List<UserProfile>> GetUsersFromProfile(string keyProfile)
        {
            ZaltaZo.Common.UserProfileRequest request = new ZaltaZo.Common.UserProfileRequest { Logged = _database.CurrentUserCommon, Identifier = keyProfile };

            (ZaltaZo.Common.ListUserProfiles result, string errorTxt) = await _httpClient.PostAsyncObj<ZaltaZo.Common.ListUserProfiles>(request, "user/GetUsersFromProfile", false);

            if (!string.IsNullOrEmpty(errorTxt) || result == null)
            {
                return null;
            }
            return await GetUserProfileFromServer(result.Users);
        }

        /// <summary>
        /// Sends the user's notification and email settings. It returns an empty string on success,
        /// a localized error text, or "Error" when the reply had no body.
        /// </summary>
        public async Task<string> UpdateSettingsUser(bool sendNotifications, bool sendMail)
        {
            ZaltaZo.Common.UserInit request = new ZaltaZo.Common.UserInit
            {
                Logged = _database.CurrentUserCommon,
                SendMailNotification = sendMail,
                SendNotification = sendNotifications
            };

            (ReplyObj result, string errorTxt2) = await _httpClient.PostAsyncObj<ReplyObj>(request, "user/UpdateUserData", false);

            if (!string.IsNullOrEmpty(errorTxt2))
            {
                return _serverErrors.GetTextError(errorTxt2);
            }
            if (result != null && string.IsNullOrEmpty(result.CodeReply))
            {
                return string.Empty;
            }
            if (result != null)
            {
                return _serverErrors.GetTextError(result.CodeReply);
            }
            return "Error";
        }

        /// <summary>
        /// Returns the server's Text on success, an empty string when the server sends an error
        /// code, and a localized text only for transport errors.
        /// </summary>
        public async Task<string> GetCountMembers(string keyMembers)
        {
            ZaltaZo.Common.UserProfileRequest request = new ZaltaZo.Common.UserProfileRequest { Logged = _database.CurrentUserCommon, Identifier = keyMembers };
            (ReplyObj result, string errorTxt2) = await _httpClient.PostAsyncObj<ReplyObj>(request, "user/GetCountMembers", false);

            if (!string.IsNullOrEmpty(errorTxt2))
            {
                return _serverErrors.GetTextError(errorTxt2);
            }
            if (result != null && string.IsNullOrEmpty(result.CodeReply))
            {
                return result.Text;
            }
            if (result != null)
            {
                return string.Empty;
            }
            return "Error";
        }

        /// <summary>
        /// Runs once after the first full sync. It checks the unaccepted rows of the four group
        /// tables against the user's own member record in each.
        /// </summary>
        private void CorrectAcceptedGroup(string keyUser)
        {
            List<IGroup> groups = _database.DataServiceGroups.GetAllGroups().Where(g => !g.Accepted).ToList<IGroup>();
            CorrectAcceptList(groups, keyUser, "Groups");
            List<IGroup> meetings = _database.DataServiceGroups.GetAllMeetings().Where(g => !g.Accepted).ToList<IGroup>();
            CorrectAcceptList(meetings, keyUser, "Meetings");
            List<IGroup> tasks = _database.DataServiceGroups.GetAllTasks().Where(g => !g.Accepted).ToList<IGroup>();
            CorrectAcceptList(tasks, keyUser, "TaskObjs");
            List<IGroup> groups2 = _database.DataServiceGroups.GetAllGroupDialgo2s().Where(g => !g.Accepted).ToList<IGroup>();
            CorrectAcceptList(groups2, keyUser, "GroupDialog2s");
        }

        /// <summary>
        /// A group is changed only when this user's member record is marked Accepted.
        /// </summary>
        private void CorrectAcceptList(List<IGroup> groups, string keyUser, string nameTable)
        {
            foreach (IGroup group in groups)
            {
                GroupMember gm = _database.DataServiceGroups.GetGroupMember(group.KeyMembers, keyUser);
                if (gm != null && gm.Accepted)
                {
                    // With unread messages, the group is marked accepted only when the last
                    // message, its author's member record and that author's profile are all found;
                    // otherwise the group is left as it is. The stored count is one less than the
                    // unread count, so 3 unread stores 2.
                    int countNoRead = _database.DataServiceMessages.GetCountMessagesNotRead(group.KeyGroup);
                    if (countNoRead > 0)
                    {
                        Message message = _database.DataServiceMessages.GetLastMessage(group.KeyGroup);
                        if (message != null)
                        {
                            GroupMember gm1 = _database.DataServiceGroups.GetGroupMember(group.KeyMembers, message.KeyUserAuthor);
                            if (gm1 != null)
                            {
                                UserProfile up = _database.DataServiceUserProfile.GetUserProfile(gm1.KeyUserProfile);
                                if (up != null)
                                {
                                    // The author's nickname is stored with the last message, and
                                    // the group's counter is refreshed on screen.
                                    _database.DataServiceGroups.SetAcceptedWithMessageNull(group.KeyGroup, nameTable, true, countNoRead - 1);
                                    _database.DataServiceMessages.SetLastMessage(nameTable, message, message.KeyUserAuthor, up.Nickname, keyUser);
                                    GroupNewViewModel.UpdateGroupCountMessageObj(this, group.IdTypeGroup, group.KeyGroup);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no unread messages, the group is marked accepted with a count of 0.
                        _database.DataServiceGroups.SetAcceptedWithMessageNull(group.KeyGroup, nameTable, true, 0);
                        GroupNewViewModel.UpdateGroupCountMessageObj(this, group.IdTypeGroup, group.KeyGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server to add a user by email with a description. On success it returns (true,
        /// result.Text).
        /// </summary>
        public async Task<(bool, string)> AdminNewUser(string email, string description)
        {
            ZaltaZo.Common.UserProfileRequest request = new ZaltaZo.Common.UserProfileRequest { Logged = _database.CurrentUserCommon, Identifier = email, Description = description };

            (ReplyObj result, string errorTxt2) = await _httpClient.PostAsyncObj<ReplyObj>(request, "user/AdminNewUser", false);

            if (!string.IsNullOrEmpty(errorTxt2))
            {
                return (false, _serverErrors.GetTextError(errorTxt2));
            }
            if (result != null && string.IsNullOrEmpty(result.CodeReply))
            {
                return (true, result.Text);
            }
            return (false, _serverErrors.GetTextError(result.CodeReply));
        }

        /// <summary>
        /// Success requires CodeReply to be exactly the empty string and then returns (true, ""). A
        /// null CodeReply is treated as a failure.
        /// </summary>
        public async Task<(bool, string)> UserChangedData(ZaltaZo.Common.UserChange userChange)
        {
            (ReplyObj result, string errorTxt) = await _httpClient.PostAsyncObj<ReplyObj>(userChange, "user/UserChangedData", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt));
            }
            if (result != null && result.CodeReply == string.Empty)
            {
                return (true, result.CodeReply);
            }
            return (false, _serverErrors.GetTextError(result.CodeReply));
        }

        /// <summary>
        /// Requests the image library for the current culture text and maps each item: FileName
        /// becomes Name and Source becomes PhotoGroupLocal. PhotoGroup is left empty and IsLocal is
        /// false, marking them as remote images.
        /// </summary>
        public async Task<(bool, string, List<ImagePelican>)> GetLibraryPelican()
        {
            ZaltaZo.Common.UserProfileRequest request = new ZaltaZo.Common.UserProfileRequest { Logged = _database.CurrentUserCommon, Identifier = Resx.AppResources.CultureTxt };

            (List<ZaltaZo.Common.ImagePelican> result, string errorTxt) = await _httpClient.PostAsyncObj<List<ZaltaZo.Common.ImagePelican>>(request, "user/GetLibraryPelican", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return (false, _serverErrors.GetTextError(errorTxt), null);
            }
            if (result != null)
            {
                List<ImagePelican> listNew = new List<ImagePelican>();
                foreach (ZaltaZo.Common.ImagePelican item in result)
                {
                    listNew.Add(new ImagePelican
                    {
                        Name = item.FileName,
                        PhotoGroupLocal = item.Source,
                        Theme = item.Theme,
                        PhotoGroup = string.Empty,
                        IsLocal = false
                    });
                }
                return (true, string.Empty, listNew);
            }
            // A reply with no body and no transport error is reported with the text for code "2".
            return (false, _serverErrors.GetTextError("2"), null);
        }

        /// <summary>
        /// Sends the given text to the server in the Description field. Only a transport error
        /// produces text; the response is not read.
        /// </summary>
        public async Task<string> SendEmailToMe(string body)
        {
            ZaltaZo.Common.UserProfileRequest request = new ZaltaZo.Common.UserProfileRequest { Logged = _database.CurrentUserCommon, Description = body };
            (System.Net.Http.HttpResponseMessage result, string errorTxt) = await _httpClient.PostAsyncSimple(request, "user/SendEmailToMe", false);

            if (!string.IsNullOrEmpty(errorTxt))
            {
                return _serverErrors.GetTextError(errorTxt);
            }
            return string.Empty;
        }
    }
}
