/*
 * Brings stored app data up to what version 32 expects. IsVersionOK reads the last applied version
 * from the PelicanVersion preference, seeding it on first run from a VersionApp table or the
 * current number. It then runs each missing step in ascending order through UpdateVersion and
 * records each one in preferences once it finishes. Most steps open their own DataService
 * connection, change tables with SQL and disconnect; step 27 also calls a REST service. A failing
 * step stops the loop, leaving the stored number at the last completed step.
 */
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public class VersionsService
    {
        #region Attributes
        /// <summary>
        /// Highest version the steps reach; raising it needs a matching case in UpdateVersion, or
        /// the new number is recorded with no data change.
        /// </summary>
        const int _versionNow = 32;
        #endregion

        #region Constructors
        public VersionsService()
        {
        }
        #endregion

        #region Methods
        public async Task IsVersionOK()
        {
            // Empty means the preference has never been written on this install.
            var storedVersion = Preferences.Get("PelicanVersion", string.Empty);
            //Для текущей версии приложения не существует свойства PelicanVersion
            if (string.IsNullOrEmpty(storedVersion))
            {
                VersionApp versionApp;
                // Without a database file there is nothing to migrate, so the current version is
                // taken as stored.
                if (System.IO.File.Exists(DataService.GetDBPath()))
                {
                    var connectionDB = DataService.GetConnectionDB();
                    try
                    {
                        // Uses the first VersionApp row, or the current version if the table is
                        // empty; the table is then cleared, and any exception here also falls back
                        // to the current version.
                        versionApp = connectionDB.Query<VersionApp>("SELECT * FROM VersionApp").FirstOrDefault();
                        if (versionApp != null)
                        {
                            storedVersion = versionApp.Version.ToString();
                        }
                        else
                        {
                            storedVersion = _versionNow.ToString();
                        }
                        connectionDB.DeleteAll<VersionApp>();
                        connectionDB.Dispose();
                        connectionDB = null;
                    }
                    catch (Exception)
                    {
                        storedVersion = _versionNow.ToString();
                    }
                }
                else
                    storedVersion = _versionNow.ToString();
                // The seed is written before any step runs, so this branch runs once per install.
                Preferences.Set("PelicanVersion", storedVersion);
            }
            // Convert.ToInt32 throws on a non-numeric stored string, and that exception is not
            // caught here.
            int versionNum = Convert.ToInt32(storedVersion);
            if (_versionNow != versionNum)
            {
                // Navigation to ErrorPage comes before the steps run and also happens when the
                // stored number is above the current one, in which case the loop body never runs.
                await Shell.Current.GoToAsync("//ErrorPage");
                // Example: a stored 26 runs steps 27 through 32, six in all, saving each number as
                // it completes, so an interrupted run resumes at the first unsaved step.
                for (int i = versionNum + 1; i <= _versionNow; i++)
                {
                    await UpdateVersion(i);
                    SaveVersion(i);
                }
            }
        }

        /// <summary>
        /// Called after each successful step, so the preference holds the last completed step.
        /// </summary>
        void SaveVersion(int num)
        {
            Preferences.Set("PelicanVersion", num.ToString());
        }

        async Task UpdateVersion(int versionNum)
        {
            try
            {
                switch (versionNum)
                {
                    case 23:
                        UpdateVersion23();
                        break;
                    case 24:
                        UpdateVersion24();
                        break;
                    case 25:
                        UpdateVersion25();
                        break;
                    case 26:
                        UpdateVersion26();
                        break;
                    // Step 27 is the only asynchronous one, as it fetches profile members over
                    // REST.
                    case 27:
                        await SearchUserProfileUser();
                        break;
                    case 28:
                        UpdateVersion28();
                        break;
                    case 29:
                        UpdateVersion29();
                        break;
                    case 30:
                        UpdateVersion30();
                        break;
                    case 31:
                        UpdateVersion31();
                        break;
                    case 32:
                        UpdateVersion32();
                        break;

                    // Versions below 23 have no step and pass straight through.
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                // The rethrow sends the exception to IsVersionOK, so SaveVersion is skipped for
                // the failed step and the loop stops.
                throw exception;
            }
        }

        /// <summary>
        /// Fills Folders.OwnerText with a UserProfile description; folders whose IdTypeGroupSource
        /// is Profile look the profile up by KeyGroupSource, others go through the GroupMember
        /// matching the folder's KeyMembers and Owner.
        /// </summary>
        void UpdateVersion23()
        {
            DataService dataService = new DataService();
            var database = dataService.GetConnection();
            foreach (var folder in database.Query<Folder>("SELECT * FROM Folders"))
            {
                if (folder.IdTypeGroupSource == "Profile")
                {
                    var userProfile = database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE Key = ?", folder.KeyGroupSource).FirstOrDefault();
                    if (userProfile != null)
                    {
                        database.Execute("UPDATE Folders SET OwnerText = ? Where KeyGroup = ?", userProfile.Description, folder.KeyGroup);
                    }
                }
                else
                {
                    var groupMember = database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyMembers = ? AND KeyUser = ?", folder.KeyMembers, folder.Owner).FirstOrDefault();
                    // Folders with no matching member or profile keep their existing OwnerText.
                    if (groupMember != null)
                    {
                        var userProfile = database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE Key = ?", groupMember.KeyUserProfile).FirstOrDefault();
                        if (userProfile != null)
                        {
                            database.Execute("UPDATE Folders SET OwnerText = ? Where KeyGroup = ?", userProfile.Description, folder.KeyGroup);
                        }
                    }
                }
            }
            dataService.DisconnectDB();
        }

        void UpdateVersion24()
        {
            DataService dataService = new DataService();
            dataService.GetConnection().Execute("UPDATE Groups SET TypeGroup = 1");
            dataService.DisconnectDB();
        }

        void UpdateVersion25()
        {
            DataService dataService = new DataService();
            var database = dataService.GetConnection();
            // Groups, Meetings, TaskObjs and GroupDialog2s all get the same seven flag values,
            // passed as positional parameters in column order.
            database.Execute("UPDATE Groups SET SendMessages = ?, SendFolders = ?, SendMeetings = ?, IsPublic = ?, NeedAcceptance = ?, OnlyAdminCanWrite = ?, MembershipListIsPrivate = ?",
                true, true, true, false, true, false, false);
            database.Execute("UPDATE Meetings SET SendMessages = ?, SendFolders = ?, SendMeetings = ?, IsPublic = ?, NeedAcceptance = ?, OnlyAdminCanWrite = ?, MembershipListIsPrivate = ?",
                true, true, true, false, true, false, false);
            database.Execute("UPDATE TaskObjs SET SendMessages = ?, SendFolders = ?, SendMeetings = ?, IsPublic = ?, NeedAcceptance = ?, OnlyAdminCanWrite = ?, MembershipListIsPrivate = ?",
                true, true, true, false, true, false, false);
            database.Execute("UPDATE GroupDialog2s SET SendMessages = ?, SendFolders = ?, SendMeetings = ?, IsPublic = ?, NeedAcceptance = ?, OnlyAdminCanWrite = ?, MembershipListIsPrivate = ?",
                true, true, true, false, true, false, false);
            database.Execute("UPDATE UserProfiles SET SendFolders = ?, OnlyAdminCanWrite = ?", true, false);
            // Must follow the previous statement, which set OnlyAdminCanWrite false on every
            // profile; only profiles with IdProfile 1 are switched back to true.
            database.Execute("UPDATE UserProfiles SET OnlyAdminCanWrite = ? WHERE IdProfile = ?", true, "1");
            dataService.DisconnectDB();
        }

        void UpdateVersion26()
        {
            DataService dataService = new DataService();
            // Only rows still holding 3 change to 90; any other value is kept.
            dataService.GetConnection().Execute("UPDATE SettingApp SET InboxCountDays = ? WHERE InboxCountDays = ?", 90, 3);
            dataService.DisconnectDB();
        }

        async Task SearchUserProfileUser()
        {
            DataService dataService = new DataService();
            var database = dataService.GetConnection();
            // The table is emptied first, so it stays empty when there is no user or the first
            // user's code is not valid.
            database.Execute("DELETE FROM UserProfileUsers");
            var user = database.Query<User>("SELECT * FROM Users").FirstOrDefault();
            if (user != null)
            {
                if (user.IsValidCode)
                {
                    var userProfiles = database.Query<UserProfile>("SELECT * FROM UserProfiles Where KeyUser = ?", user.KeyUser);
                    foreach (var userProfile in userProfiles)
                    {
                        // A null response skips that profile; an exception from the call
                        // propagates and stops the step loop.
                        var userProfileUsers = await AppShellViewModel.ServicesRESTInstance.GetUsersFromProfile(userProfile.Key);
                        if (userProfileUsers != null)
                        {
                            foreach (var userItem in userProfileUsers)
                            {
                                // The key joins profile key and user key with an underscore, e.g.
                                // P1_U7, and InsertOrReplace keeps one row per pair if the service
                                // lists a user twice.
                                var userProfileUser = new UserProfileUser
                                {
                                    Key = userProfile.Key + "_" + userItem.KeyUser,
                                    KeyUserProfile = userProfile.Key,
                                    KeyUser = userItem.KeyUser
                                };
                                database.InsertOrReplace(userProfileUser);
                            }
                        }
                    }
                }
            }
            dataService.DisconnectDB();
        }

        /// <summary>
        /// No data change; the loop still records 28 after it.
        /// </summary>
        void UpdateVersion28()
        {
        }

        void UpdateVersion29()
        {
            DataService dataService = new DataService();
            dataService.GetConnection().Execute("DELETE FROM ImagePelicans");
            dataService.DisconnectDB();
        }

        void UpdateVersion30()
        {
            DataService dataService = new DataService();
            // SQLite treats a nonzero IsPersonalGroup as true, so only personal-group folders get
            // OrderFolder 99.
            dataService.GetConnection().Execute("UPDATE Folders SET OrderFolder = 99 WHERE IsPersonalGroup");
            dataService.DisconnectDB();
        }

        /// <summary>
        /// No data change; the loop still records 31 after it.
        /// </summary>
        void UpdateVersion31()
        {
        }

        void UpdateVersion32()
        {
            DataService dataService = new DataService();
            // Every SettingApp row gets the id returned by DateTimeDefaultEnum.GetOneHourPlusId.
            dataService.GetConnection().Execute("UPDATE SettingApp SET ReminderDateTimeDefaultId = ?", DateTimeDefaultEnum.GetOneHourPlusId());
            dataService.DisconnectDB();
        }
        #endregion
    }
}
