using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZaltaZo
{
    /// <summary>
    /// Local database of the app: the current user, its settings, and the data services of each
    /// area over one SQLite connection.
    /// </summary>
    public interface IDataService
    {
        /// <summary>Data service of operations to send, processed operations and id counters.</summary>
        DataServiceSync DataServiceSync { get; }
        /// <summary>Data service of groups, meetings, tasks, folders, dialogs and members.</summary>
        DataServiceGroups DataServiceGroups { get; }
        /// <summary>Data service of chat messages and library images.</summary>
        DataServiceMessages DataServiceMessages { get; }
        /// <summary>Data service of user profiles.</summary>
        DataServiceUserProfile DataServiceUserProfile { get; }
        /// <summary>Data service of topics.</summary>
        DataServiceTopics DataServiceTopics { get; }

        /// <summary>Personal group of the current user.</summary>
        Group GroupMySelf { get; }
        /// <summary>User whose code is validated, or null.</summary>
        User CurrentUser { get; }
        /// <summary>Credentials of the current user sent with each server request.</summary>
        Common.UserLogged CurrentUserCommon { get; }
        /// <summary>Default profile of the current user.</summary>
        UserProfile CurrentUserProfile { get; }
        /// <summary>Settings of the app.</summary>
        SettingApp Settings { get; set; }

        /// <summary>Opens the database and creates its tables.</summary>
        void ConnectDB();
        /// <summary>Closes the database.</summary>
        void DisconnectDB();
        /// <summary>Reads the settings row.</summary>
        SettingApp GetSettingApp();
        /// <summary>User whose code is not validated yet, or null.</summary>
        User GetUserNotValid();

        /// <summary>Begins a transaction once no other one is open.</summary>
        Task TransactionInit();
        /// <summary>Commits the open transaction.</summary>
        void TransactionCommit();
        /// <summary>Rolls back the open transaction.</summary>
        void TransactionRollback();

        /// <summary>Inserts a row.</summary>
        void Insert<T>(T obj);
        /// <summary>Inserts or replaces a row.</summary>
        void InsertOrReplace<T>(T obj);
        /// <summary>Deletes a row.</summary>
        void Delete<T>(T obj);
        /// <summary>Updates a row.</summary>
        void Update<T>(T obj);
        /// <summary>Updates the user and clears the cached current user.</summary>
        void UpdateUser(User userChanged);
        /// <summary>Inserts or replaces the user and clears the cached current user.</summary>
        void InsertOrReplaceUser(User userChanged);
        /// <summary>Sets today as the date of the last alarm control.</summary>
        void SetDateControlAlarmToday();

        /// <summary>Stores an automatic message; returns its key and whether it notified.</summary>
        (string, bool) AddMessageStep1(string idTypeGroup, string keyGroup, string message, string link,
            bool isAlert, string typeAlert, UserProfile userProfileAutomatic);
        /// <summary>Broadcasts a stored automatic message and refreshes its group.</summary>
        void AddMessageStep2(string keyMessage, bool sumCount);

        /// <summary>Logs an exception.</summary>
        void AddException(string numberEx, string messageEx);
        /// <summary>Deletes every logged exception.</summary>
        void DeleteExceptions();
        /// <summary>Every logged exception.</summary>
        List<LogException> GetAllExceptions();

        /// <summary>Profile of the administrator of a member list.</summary>
        UserProfile GetAdminUserProfile(string keyMembers);
        /// <summary>Profile a user has in a member list.</summary>
        UserProfile GetMemberUserProfile(string keyMembers, string keyUser);

        /// <summary>Stored places, by name.</summary>
        List<LocationPlace> GetLocations();
        /// <summary>Stores a new place.</summary>
        void InsertLocation(LocationPlace locationNew);
        /// <summary>Updates the name and address of a place.</summary>
        void UpdateLocation(LocationPlace updateLocation);
        /// <summary>Whether another place has this name.</summary>
        bool LocationNameRepeated(string place, string key);
        /// <summary>Deletes a place.</summary>
        void DeleteLocation(string keyLocation);
    }
}
