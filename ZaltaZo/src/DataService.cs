/*
 * Wraps one SQLite connection to the app's local database file, creating every table on connect
 * and handing that same connection to the five sub-services. Construction builds the sub-services,
 * connects, then inserts a settings row with default alarms if none exists. Current user, personal
 * group, settings and default profile are loaded on first access and cached in fields; UpdateUser
 * and InsertOrReplaceUser clear the cached user so the next read reloads it. An InTransaction flag
 * coordinates transactions: TransactionInit waits until it is clear, and commit or rollback clears
 * it. Automatic-user messages are added in two steps: storing the row and updating the group's
 * last message, then broadcasting it and refreshing the group view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using MessageObj = System.ValueTuple<ZaltaZo.Message, ZaltaZo.MessageTypeOperation>;

namespace ZaltaZo
{
    public class DataService : IDataService
    {
        /// <summary>
        /// The single open connection used by every query here; null after DisconnectDB until
        /// ConnectDB runs again.
        /// </summary>
        SQLite.SQLiteConnection _database;

        /// <summary>
        /// Cached results of the lazy properties below; a null result is not cached, so the query
        /// is repeated on each access until it returns a row.
        /// </summary>
        Group _groupPersonal;
        User _currentUser;
        SettingApp _settings;
        UserProfile _userProfile;

        /// <summary>
        /// Combined with the app data directory by GetDBPath to give the database file path.
        /// </summary>
        public const string NAMEDB = "ZaltaZo.db3";

        public SQLite.SQLiteConnection GetConnection()
        {
            return _database;
        }

        /// <summary>
        /// Disposing and nulling lets a later ConnectDB open a fresh connection, which ConnectDB
        /// then hands to the sub-services through SetNewDB.
        /// </summary>
        public void DisconnectDB()
        {
            if (_database != null)
            {
                _database.Dispose();
                _database = null;
            }
        }

        public DataServiceSync DataServiceSync { get; }
        public DataServiceGroups DataServiceGroups { get; }
        public DataServiceMessages DataServiceMessages { get; }
        public DataServiceUserProfile DataServiceUserProfile { get; }
        public DataServiceTopics DataServiceTopics { get; }

        /// <summary>
        /// Loaded once through GetPersonalGroup and kept for the life of this instance.
        /// </summary>
        public Group GroupMySelf
        {
            get
            {
                if (_groupPersonal == null)
                {
                    _groupPersonal = GetPersonalGroup();
                }
                return _groupPersonal;
            }
        }

        /// <summary>
        /// Reset by UpdateUser and InsertOrReplaceUser, so the next read reloads the row from
        /// Users.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = GetCurrentUser();
                }
                return _currentUser;
            }
        }

        public SettingApp Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = GetSettingApp();
                }
                return _settings;
            }

            // Replaces only the cached object; nothing is written to the database here.
            set
            {
                _settings = value;
            }
        }

        public SettingApp GetSettingApp()
        {
            // Returns null on an empty table; the constructor relies on that to create the default
            // row.
            return _database.Query<SettingApp>("SELECT * FROM SettingApp").FirstOrDefault();
        }

        public UserProfile CurrentUserProfile
        {
            get
            {
                // Needs a valid current user; while there is none the result stays null and is
                // retried on each access.
                if (_userProfile == null && CurrentUser != null)
                {
                    _userProfile = DataServiceUserProfile.GetUserProfileDefault(CurrentUser.KeyUser);
                }
                return _userProfile;
            }
        }

        /// <summary>
        /// Set by TransactionInit and cleared by TransactionCommit or TransactionRollback; callers
        /// can also set it directly.
        /// </summary>
        public bool InTransaction { get; set; }

        public Common.UserLogged CurrentUserCommon
        {
            get
            {
                // A new object is built on every read from the cached user and the current version
                // string.
                if (CurrentUser != null)
                {
                    return new Common.UserLogged
                    {
                        KeyUser = CurrentUser.KeyUser,
                        Password = CurrentUser.Password,
                        AuthorCode = CurrentUser.CodeInstall,
                        Version = GetVersion()
                    };
                }
                return null;
            }
        }

        public static string GetVersion()
        {
            // Example: version "2.3" becomes "a2.3" on Android and "i2.3" on iOS; other platforms
            // keep it unprefixed.
            string version = VersionTracking.CurrentVersion;

            if (Device.RuntimePlatform == "Android")
            {
                version = "a" + version;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                version = "i" + version;
            }
            return version;
        }

        public static string GetDBPath()
        {
            return Path.Combine(FileSystem.AppDataDirectory, NAMEDB);
        }

        public static SQLite.SQLiteConnection GetConnectionDB()
        {
            // Each call opens a new connection, creating the file if missing; FullMutex serializes
            // use across threads and storeDateTimeAsTicks stores DateTime values as tick counts.
            return new SQLite.SQLiteConnection(GetDBPath(), SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.FullMutex | SQLite.SQLiteOpenFlags.Create, storeDateTimeAsTicks: true);
        }

        public void ConnectDB()
        {
            _database = GetConnectionDB();

            // sqlite-net's CreateTable creates a missing table and adds missing columns to an
            // existing one, so this runs safely on every start.
            _database.CreateTable<User>();
            _database.CreateTable<Group>();
            _database.CreateTable<GroupLocal>();
            _database.CreateTable<GroupMember>();
            _database.CreateTable<Message>();
            _database.CreateTable<OperationToSend>();
            _database.CreateTable<OperationProcess>();
            _database.CreateTable<OperationRead>();
            _database.CreateTable<Ids>();
            _database.CreateTable<UserProfile>();
            _database.CreateTable<UserProfileUser>();
            _database.CreateTable<TaskObj>();
            _database.CreateTable<Meeting>();
            _database.CreateTable<Folder>();

            _database.CreateTable<LogException>();
            _database.CreateTable<AlarmStandBy>();
            _database.CreateTable<AlarmStandByRepeat>();
            _database.CreateTable<SettingApp>();
            _database.CreateTable<GroupDialog2>();
            _database.CreateTable<TopicObj>();
            _database.CreateTable<TopicGroup>();
            _database.CreateTable<LocationPlace>();
            _database.CreateTable<ImagePelican>();

            // The sub-services must receive the connection only after it is open, which is why
            // this comes last.
            DataServiceSync.SetNewDB(_database);
            DataServiceMessages.SetNewDB(_database);
            DataServiceGroups.SetNewDB(_database);
            DataServiceUserProfile.SetNewDB(_database);
            DataServiceTopics.SetNewDB(_database);
        }

        public DataService()
        {
            // The sub-services are created before ConnectDB because ConnectDB calls SetNewDB on
            // each of them.
            DataServiceSync = new DataServiceSync();
            DataServiceMessages = new DataServiceMessages();
            DataServiceGroups = new DataServiceGroups();
            DataServiceUserProfile = new DataServiceUserProfile();
            DataServiceTopics = new DataServiceTopics();

            ConnectDB();

            // On a fresh database GetSettingApp returns null; the new row is kept in _settings, so
            // later Settings reads return it without querying.
            if (Settings == null)
            {
                _settings = new SettingApp();
                AlarmsViewModel.InitAlarmsDefault(_settings);
                Insert(_settings);
            }
        }

        public void EmptyDatabase()
        {
            // Clears the rows of every table that ConnectDB creates but keeps the tables and the
            // connection; the cached user, group, settings and profile fields are not reset here.
            _database.DeleteAll<User>();
            _database.DeleteAll<Group>();
            _database.DeleteAll<GroupLocal>();
            _database.DeleteAll<GroupMember>();
            _database.DeleteAll<Message>();
            _database.DeleteAll<OperationToSend>();
            _database.DeleteAll<OperationProcess>();
            _database.DeleteAll<OperationRead>();
            _database.DeleteAll<Ids>();
            _database.DeleteAll<UserProfile>();
            _database.DeleteAll<UserProfileUser>();
            _database.DeleteAll<TaskObj>();
            _database.DeleteAll<Meeting>();
            _database.DeleteAll<Folder>();

            _database.DeleteAll<LogException>();
            _database.DeleteAll<AlarmStandBy>();
            _database.DeleteAll<AlarmStandByRepeat>();
            _database.DeleteAll<SettingApp>();
            _database.DeleteAll<GroupDialog2>();
            _database.DeleteAll<TopicObj>();
            _database.DeleteAll<TopicGroup>();
            _database.DeleteAll<LocationPlace>();
            _database.DeleteAll<ImagePelican>();
        }

        User GetCurrentUser()
        {
            // A valid user is a row whose IsValidCode is true; if several match, the first one
            // returned is used.
            var allUsers = _database.Query<User>("SELECT * FROM Users Where IsValidCode");
            if (allUsers.Any())
            {
                return allUsers.First();
            }
            return null;
        }

        public void SetDateControlAlarmToday()
        {
            if (CurrentUser != null)
            {
                // The UPDATE has no WHERE clause, so every row in Users gets today's date; the
                // cached user is updated in step so no reload is needed.
                _database.Execute("UPDATE Users SET DateControlAlarms = ?", DateTime.Today);
                CurrentUser.DateControlAlarms = DateTime.Today;
            }
        }

        public User GetUserNotValid()
        {
            // Counterpart of GetCurrentUser: the first user whose IsValidCode is false, or null.
            var allUsers = _database.Query<User>("SELECT * FROM Users Where NOT IsValidCode");
            if (allUsers.Any())
            {
                return allUsers.First();
            }
            return null;
        }

        public async Task TransactionInit()
        {
            // Waits in one-second steps while another transaction is flagged open; every
            // TransactionInit must be followed by a commit or rollback, otherwise later callers
            // keep waiting here.
            while (InTransaction == true)
            {
                await Task.Delay(1000);
            }
            _database.BeginTransaction();
            InTransaction = true;
        }

        public void TransactionCommit()
        {
            // Without a flagged transaction this does nothing, so a second commit is harmless.
            if (InTransaction == true)
            {
                _database.Commit();
                InTransaction = false;
            }
        }

        public void TransactionRollback()
        {
            if (InTransaction == true)
            {
                try
                {
                    // Rollback errors are swallowed so the flag is still cleared and later
                    // TransactionInit calls are not blocked.
                    _database.Rollback();
                }
                catch (Exception)
                {
                }
                InTransaction = false;
            }
        }

        public Group GetPersonalGroup()
        {
            // Takes the first group flagged IsPersonalGroup; with none, returns null before
            // CurrentUser is used.
            var group = _database.Query<Group>("SELECT * FROM Groups WHERE Groups.IsPersonalGroup").FirstOrDefault();
            if (group == null)
            {
                return null;
            }

            var member = DataServiceGroups.GetGroupMember(group.KeyMembers, CurrentUser.KeyUser);
            // With no membership row for the current user the group is returned only when
            // GroupMembers is empty, the normal case for a new user; any other membership rows
            // make it return null.
            if (group != null && member == null)
            {
                //Hay un error: no éxite el registro del GroupMembers correspondiente al grupo individual.
                if (_database.ExecuteScalar<int>("SELECT COUNT (*) FROM GroupMembers") == 0)
                {
                    //Lo permitimos sólo en el caso no haya ningún usuario, ya que este es el caso general de usuarios nuevos
                    return group;
                }
                else
                {
                    //Error important. Si realmente hay un error, ya que puede ser simplemente que no haya llegado el GroupMembers.
                    //Resultaria dificil poder hacer una reprarción, así que, por el momento no hacemos nada adicional.
                    return null;
                }
            }
            return group;
        }

        /// <summary>
        /// Thin generic wrappers over the connection; they do not touch the cached fields.
        /// </summary>
        public void Insert<T>(T obj)
        {
            _database.Insert(obj);
        }

        public void InsertOrReplace<T>(T obj)
        {
            _database.InsertOrReplace(obj);
        }

        public void Delete<T>(T obj)
        {
            _database.Delete(obj);
        }

        public void Update<T>(T obj)
        {
            _database.Update(obj);
        }

        public void UpdateUser(User userChanged)
        {
            _database.Update(userChanged);
            // Clearing the cache makes CurrentUser re-read Users on its next access.
            _currentUser = null;
        }

        public void InsertOrReplaceUser(User userChanged)
        {
            _database.InsertOrReplace(userChanged);
            _currentUser = null;
        }

        /// <summary>
        /// Step one returns the new message key and the notification flag from SetLastMessage; an
        /// empty key with false means nothing was stored, either for "Profile" groups or when no
        /// group is found.
        /// </summary>
        public (string, bool) AddMessageStep1(string idTypeGroup, string keyGroup, string message, string link,
            bool isAlert, string typeAlert, UserProfile userProfileAutomatic)
        {
            if (idTypeGroup == "Profile")
            {
                //El mensaje informativo no lo dispara más el servidor
                return (string.Empty, false);
            }

            var group = DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
            // A task key that matches no group falls back to the first repeating task found for
            // that key.
            if (group == null && idTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                group = DataServiceGroups.GetAllTasksRepeat(keyGroup).FirstOrDefault();
            }

            if (group == null)
            {
                return (string.Empty, false);
            }

            var messageObj = new Message
            {
                Body = message,

                KeyUserAuthor = userProfileAutomatic.KeyUser,
                IsRead = false,
                WhenDateTime = DateTime.Now,
                KeyEntryServer = string.Empty,
                State = 0,
                TypeMessage = MessageEnum.Text,
                Link = link,
                IdTypeGroup = idTypeGroup,
                AuthorText = Resx.AppResources.UserAutomatic,
                IsAlert = isAlert,
                KeyMembers = group.KeyMembers
            };

            // Runs before Insert, so whatever SetKey assigns from the group key is part of the
            // stored row.
            messageObj.SetKey(group.KeyGroup, this);
            if (isAlert == true)
            {
                // For alerts the alert type is carried in VideoSource.
                messageObj.VideoSource = typeAlert;
            }

            _database.Insert(messageObj);

            (string nameTable, bool HasNotified) = DataServiceMessages.SetLastMessage(TypeGroupViewModel.GetNameTable(messageObj.IdTypeGroup), messageObj, userProfileAutomatic.KeyUser, userProfileAutomatic.Nickname, CurrentUser.KeyUser);
            return (messageObj.Key, HasNotified);
        }

        public void AddMessageStep2(string keyMessage, bool sumCount)
        {
            // Step two reloads the stored message by key and broadcasts it under "AddMessageObj"
            // as an Add operation, so listeners receive the row as stored.
            var messageObj = DataServiceMessages.GetMessage(keyMessage);
            MessagingCenter.Send<object, MessageObj>(this, "AddMessageObj", new MessageObj(messageObj, MessageTypeOperation.Add));

            // sumCount chooses between refreshing the group with its message count increased and
            // refreshing it without changing the count.
            if (sumCount == true)
            {
                GroupNewViewModel.UpdateGroupCountMessageObj(this, messageObj.IdTypeGroup, messageObj.KeyGroup);
            }
            else
            {
                GroupNewViewModel.UpdateGroupMessageObj(this, messageObj.IdTypeGroup, messageObj.KeyGroup);
            }
        }

        public void AddException(string numberEx, string messageEx)
        {
            // Errors while logging are swallowed so recording an exception never throws into the
            // caller.
            try
            {
                var ex = new LogException
                {
                    Message = messageEx,
                    NumberEx = numberEx,
                    When = DateTime.Now
                };
                _database.Insert(ex);
            }
            catch (Exception)
            {
            }
        }

        public void DeleteExceptions()
        {
            try
            {
                // Any error is swallowed, so callers cannot tell whether the log was cleared.
                _database.Execute("DELETE FROM LogExceptions");
            }
            catch (Exception)
            {
            }
        }

        public List<LogException> GetAllExceptions()
        {
            return _database.Query<LogException>("SELECT * FROM LogExceptions");
        }

        public int GetCountExceptions()
        {
            var countQuery = _database.ExecuteScalar<int?>("SELECT COUNT(*) FROM LogExceptions");
            // The nullable read with ?? 0 gives 0 if the scalar comes back null.
            return countQuery ?? 0;
        }

        public List<User> GetAllUser()
        {
            return _database.Query<User>("SELECT * FROM Users");
        }

        /// <summary>
        /// Static, so it reads settings through AppShellViewModel.DatabaseInstance. Maps the chat
        /// font size id to points: small 16, normal 20, big 24, very big 28, and any other id 18.
        /// </summary>
        public static double ChatSizeFont
        {
            get
            {
                if (AppShellViewModel.DatabaseInstance.Settings.SizeFontChat == SizeEnum.GetSizeSmallId())
                {
                    return 16;
                }
                else if (AppShellViewModel.DatabaseInstance.Settings.SizeFontChat == SizeEnum.GetSizeNormalId())
                {
                    return 20;
                }
                else if (AppShellViewModel.DatabaseInstance.Settings.SizeFontChat == SizeEnum.GetSizeBigId())
                {
                    return 24;
                }
                else if (AppShellViewModel.DatabaseInstance.Settings.SizeFontChat == SizeEnum.GetSizeVeryBigId())
                {
                    return 28;
                }
                else
                {
                    return 18;
                }
            }
        }

        public UserProfile GetAdminUserProfile(string keyMembers)
        {
            // Null when the group members set yields no admin profile key.
            var keyProfile = DataServiceGroups.GetAdminKeyUserProfile(keyMembers);
            if (!string.IsNullOrEmpty(keyProfile))
            {
                return DataServiceUserProfile.GetUserProfile(keyProfile);
            }
            return null;
        }

        public UserProfile GetMemberUserProfile(string keyMembers, string keyUser)
        {
            // Lookup order: the two automatic users first, then the member's stored profile, then
            // the user's "_1" profile. Example: user "u7" with no membership row resolves to
            // profile "u7_1".
            if (keyUser == ZaltaZo.DataServiceUserProfile.USER_AUTOMATIC.KeyUser)
            {
                return ZaltaZo.DataServiceUserProfile.USER_AUTOMATIC;
            }
            if (keyUser == ZaltaZo.DataServiceUserProfile.USER_AUTOMATIC2.KeyUser)
            {
                return ZaltaZo.DataServiceUserProfile.USER_AUTOMATIC2;
            }
            var member = DataServiceGroups.GetGroupMember(keyMembers, keyUser);
            if (member == null)
            {
                //the member is not added in this group yet
                return DataServiceUserProfile.GetUserProfile(keyUser + "_1");
            }
            var keyProfile = member.KeyUserProfile;
            if (!string.IsNullOrEmpty(keyProfile))
            {
                var userProfile = DataServiceUserProfile.GetUserProfile(keyProfile);
                // When the member's profile is not stored locally, a profile id other than "1"
                // falls back to "keyUser_1"; an id of "1" gives null.
                if (userProfile == null)
                {
                    // el perfil aún no está registrado en la aplicación
                    if (UserProfile.GetIdProfile(keyProfile) != "1")
                    {
                        return DataServiceUserProfile.GetUserProfile(keyUser + "_1");
                    }
                    return null;
                }
                return userProfile;
            }
            return null;
        }

        public List<LocationPlace> GetLocations()
        {
            return _database.Query<LocationPlace>("SELECT * FROM LocationPlace ORDER BY Place");
        }

        public void InsertLocation(LocationPlace locationNew)
        {
            _database.Insert(locationNew);
        }

        public void UpdateLocation(LocationPlace updateLocation)
        {
            // Changes only Place and Address of the row with the given Key; other columns keep
            // their stored values.
            _database.Execute("UPDATE LocationPlace SET Place = ?, Address = ? WHERE Key = ?", updateLocation.Place, updateLocation.Address, updateLocation.Key);
        }

        public bool LocationNameRepeated(string place, string key)
        {
            // The row's own Key is excluded, so saving a place without renaming it is not a
            // repeat. Example: rows A "Home" and B "Work"; checking "Home" for key B returns true,
            // for key A false.
            return !string.IsNullOrEmpty(_database.ExecuteScalar<string>("SELECT Place FROM LocationPlace WHERE Place = ? AND Key <> ? LIMIT 1", place, key));
        }

        public void DeleteLocation(string keyLocation)
        {
            // A null or empty key returns without running any delete.
            if (string.IsNullOrEmpty(keyLocation))
            {
                return;
            }
            _database.Execute("DELETE FROM LocationPlace WHERE Key = ?", keyLocation);
        }
    }
}
