/*
 * Reads and writes user profiles and their related rows in a SQLite database through sqlite-net,
 * using the connection handed in by SetNewDB, which must be set before any query runs. Two
 * automatic profiles exist only in memory as static instances, and key lookups return them before
 * touching the database. Remote profile data comes in through InsertOrUpdateProfile, which keeps a
 * nickname already stored locally. Block flags are written per user key and read back as filters
 * by GetUserProfiles and IsAnyMemberBlocked. Deleting a profile also removes the groups, messages,
 * queued operations and folders that come from it.
 */
using ZaltaZo.Common;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZaltaZo
{
    public class DataServiceUserProfile
    {
        #region Automatic Profile

        /// <summary>
        /// Created on the first read of USER_AUTOMATIC and shared by every instance, since the
        /// field is static.
        /// </summary>
        static UserProfile _userAutomatic;
        /// <summary>
        /// In-memory profile with its nickname from the app resources and a key set from "0","0";
        /// this class never stores it, so GetUserProfile returns it without a query.
        /// </summary>
        public static UserProfile USER_AUTOMATIC
        {
            get
            {
                if (_userAutomatic == null)
                {
                    _userAutomatic = new UserProfile { Nickname = Resx.AppResources.UserAutomatic };
                    _userAutomatic.SetKey("0", "0");
                }
                return _userAutomatic;
            }
        }

        /// <summary>
        /// Second lazily created static profile with the same nickname as the first, but keyed with
        /// "1","0", so the two keys differ.
        /// </summary>
        static UserProfile _userAutomatic2;
        public static UserProfile USER_AUTOMATIC2
        {
            get
            {
                if (_userAutomatic2 == null)
                {
                    _userAutomatic2 = new UserProfile { Nickname = Resx.AppResources.UserAutomatic };
                    _userAutomatic2.SetKey("1", "0");
                }
                return _userAutomatic2;
            }
        }

        #endregion

        #region init database

        /// <summary>
        /// Connection used by every query here; until SetNewDB is called it is null and each
        /// database call throws.
        /// </summary>
        SQLiteConnection _database;
        /// <summary>
        /// Replaces the connection outright, so all later calls go to the new database.
        /// </summary>
        public void SetNewDB(SQLiteConnection db)
        {
            _database = db;
        }

        #endregion

        #region Select

        /// <summary>
        /// Picks the user's row with IdProfile 1, the same row UserProfilePublicExists checks for;
        /// returns null when there is none.
        /// </summary>
        public UserProfile GetUserProfileDefault(string keyUser)
        {
            return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE KeyUser = ? AND IdProfile = ?", keyUser,
                "1").FirstOrDefault();
        }

        /// <summary>
        /// Scans all of the user's profiles in memory and keeps the largest IdProfile after
        /// Convert.ToInt32; for ids 1, 3 and 2 it returns 3, and with no profiles it returns 0.
        /// </summary>
        public int GetMaxIdProfile(string keyUser)
        {
            List<UserProfile> userProfiles = _database.Query<UserProfile>("SELECT * FROM UserProfiles Where KeyUser = ?", keyUser);
            int nIdProfile = 0;
            foreach (UserProfile userProfile in userProfiles)
            {
                if (Convert.ToInt32(userProfile.IdProfile) > nIdProfile)
                    nIdProfile = Convert.ToInt32(userProfile.IdProfile);
            }
            return nIdProfile;
        }

        /// <summary>
        /// Chooses one of four fixed queries from the two flags. currentUserKeyUser only matters
        /// when withMe is false, where it drops every row of that user; without withUsersBlocked,
        /// rows flagged Blocked or BlockedBy are left out.
        /// </summary>
        public List<UserProfile> GetUserProfiles(bool withMe, bool withUsersBlocked, string currentUserKeyUser)
        {
            if (withMe)
            {
                if (withUsersBlocked)
                    return _database.Query<UserProfile>("SELECT * FROM UserProfiles ");
                else
                    return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE NOT Blocked AND NOT BlockedBy ");
            }
            else
            {
                if (withUsersBlocked)
                    return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE KeyUser <> ? ", currentUserKeyUser);
                else
                    return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE KeyUser <> ? AND NOT Blocked AND NOT BlockedBy", currentUserKeyUser);
            }
        }

        /// <summary>
        /// The two automatic profiles are checked first, so their keys resolve to the static
        /// instances and never reach the database; any other key gives the first matching row or
        /// null.
        /// </summary>
        public UserProfile GetUserProfile(string key)
        {
            if (key == USER_AUTOMATIC.Key)
                return USER_AUTOMATIC;
            if (key == USER_AUTOMATIC2.Key)
                return USER_AUTOMATIC2;

            return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE Key = ?", key).FirstOrDefault();
        }

        /// <summary>
        /// True when the user has a row with IdProfile 1.
        /// </summary>
        public bool UserProfilePublicExists(string keyUser)
        {
            return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE KeyUser = ? AND IdProfile = 1", keyUser).FirstOrDefault() != null;
        }

        /// <summary>
        /// Same query as GetUserProfile but without the automatic-profile check, so an automatic
        /// key gives null unless a row with that key is stored.
        /// </summary>
        public UserProfile GetUserProfileWithoutCache(string key)
        {
            return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE Key = ?", key).FirstOrDefault();
        }

        /// <summary>
        /// Finds a profile with the same name and identifier. With keyProfile given, that profile's
        /// own row is excluded; with null or empty, every row is searched. Returns the first match
        /// or null.
        /// </summary>
        public UserProfile GetUserProfileMyForName(string keyProfile, string identifier, string name)
        {
            if (string.IsNullOrEmpty(keyProfile))
                return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE Name = ? AND Identifier = ?", name, identifier).FirstOrDefault();
            else
                return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE Name = ? AND Identifier = ? AND Key <> ?", name, identifier, keyProfile).FirstOrDefault();
        }

        /// <summary>
        /// First profile with this identifier, or null.
        /// </summary>
        public UserProfile GetUserProfileByIdentifier(string identifier)
        {
            return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE Identifier = ?", identifier).FirstOrDefault();
        }

        /// <summary>
        /// All profiles of one user; unlike GetAllUserProfile, an empty keyUser goes into the query
        /// as is and does not widen it.
        /// </summary>
        public List<UserProfile> GetUserProfiles(string keyUser)
        {
            return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE KeyUser = ? ", keyUser);
        }

        /// <summary>
        /// Loads every member row of the member set and filters in memory for the current user. The
        /// profile is then resolved through GetUserProfile, so automatic keys come back as the
        /// static instances. Returns null when the user is not a member.
        /// </summary>
        public UserProfile GetGroupMemberUserProfileMy(string keyMembers, string currentUserKeyUser)
        {
            GroupMember groupMember = _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyMembers = ?", keyMembers).Where(x => x.KeyUser == currentUserKeyUser).FirstOrDefault();
            if (groupMember != null)
                return GetUserProfile(groupMember.KeyUserProfile);
            return null;
        }

        /// <summary>
        /// A null or empty keyUser returns every profile in the table; otherwise only that user's
        /// profiles.
        /// </summary>
        public List<UserProfile> GetAllUserProfile(string keyUser)
        {
            if (string.IsNullOrEmpty(keyUser))
                return _database.Query<UserProfile>("SELECT * FROM UserProfiles");
            else
                return _database.Query<UserProfile>("SELECT * FROM UserProfiles WHERE KeyUser = ?", keyUser);
        }

        /// <summary>
        /// Returns only the Key column of the user's profiles.
        /// </summary>
        public List<string> GetAllUserProfileKey(string keyUser)
        {
            return _database.QueryScalars<string>("SELECT Key FROM UserProfiles WHERE KeyUser = ?", keyUser);
        }

        #endregion

        #region Change/Delete

        /// <summary>
        /// Repoints every group membership that used the old profile to the new one and returns the
        /// number of rows changed; equal keys return 0 without a query.
        /// </summary>
        public int ChangeProfile(string keyUserProfileBefore, string keyUserProfileNew)
        {
            if (keyUserProfileBefore == keyUserProfileNew)
                return 0;
            return _database.Execute("UPDATE GroupMembers SET KeyUserProfile = ? WHERE KeyUserProfile = ?", keyUserProfileNew, keyUserProfileBefore);
        }

        /// <summary>
        /// For each folder sourced from this profile, in OrderFolder order, deletes the group's
        /// local row, messages, queued operations and the folder itself. It then deletes the
        /// profile's user links and the profile row. The group keys come back in the same order so
        /// the caller can act on those groups; with no folders the list is empty.
        /// </summary>
        public List<string> DeleteProfile(string key)
        {
            List<string> groupsToDelete = new List<string>();
            List<Folder> folders = _database.Query<Folder>("SELECT * FROM Folders WHERE IdTypeGroupSource = ? AND KeyGroupSource = ? ORDER BY OrderFolder", "Profile", key);
            foreach (Folder folder in folders)
            {
                _database.Execute("DELETE FROM GroupsLocal WHERE KeyGroup = ?", folder.KeyGroup);
                _database.Execute("DELETE FROM Messages WHERE KeyGroup = ?", folder.KeyGroup);
                _database.Execute("DELETE FROM OperationsToSend WHERE KeyGroup = ?", folder.KeyGroup);
                _database.Execute("DELETE FROM Folders WHERE KeyGroup = ?", folder.KeyGroup);
                groupsToDelete.Add(folder.KeyGroup);
            }
            // Runs after the folder loop whether or not any folder matched.
            _database.Execute("DELETE FROM UserProfileUsers WHERE KeyUserProfile = ?", key);
            _database.Execute("DELETE FROM UserProfiles WHERE Key = ?", key);
            return groupsToDelete;
        }

        public void UpdateUserProfile(UserProfile userProfileChanged)
        {
            // sqlite-net matches the row by the object's primary key and writes every mapped
            // column.
            _database.Update(userProfileChanged);
        }

        /// <summary>
        /// Writes only the four locally kept fields and leaves the rest of the row as
        /// InsertOrUpdateProfile last stored it.
        /// </summary>
        public void UpdateInfoLocal(UserProfile profileUpdate)
        {
            string query = "UPDATE UserProfiles SET ReferencesContact = ?, Nickname = ?, NicknameToSearch = ?, SendFolders = ? WHERE Key = ?";
            _database.Execute(query, profileUpdate.ReferencesContact, profileUpdate.Nickname, profileUpdate.NicknameToSearch, profileUpdate.SendFolders, profileUpdate.Key);
        }

        /// <summary>
        /// Matches on KeyUser, so every profile of that user gets the same identifier, not only
        /// this one.
        /// </summary>
        public void UpdateIdentifier(UserProfile profileUpdate)
        {
            string query = "UPDATE UserProfiles SET Identifier = ? WHERE KeyUser = ?";
            _database.Execute(query, profileUpdate.Identifier, profileUpdate.KeyUser);
        }

        #endregion

        #region Blocked

        /// <summary>
        /// Sets BlockedBy on all profiles of keyUser at once; true hides them from GetUserProfiles
        /// when blocked users are excluded and makes IsAnyMemberBlocked count them.
        /// </summary>
        public void BlockedUnlockedBy(string keyUser, bool value)
        {
            string query = "UPDATE UserProfiles SET BlockedBy = ? WHERE KeyUser = ?";
            _database.Execute(query, value, keyUser);
        }

        /// <summary>
        /// Same per-user update as BlockedUnlockedBy, but for the Blocked column; the filters read
        /// both flags together.
        /// </summary>
        public void BlockUnlock(string keyUser, bool value)
        {
            string query = "UPDATE UserProfiles SET Blocked = ? WHERE KeyUser = ?";
            _database.Execute(query, value, keyUser);
        }

        #endregion

        #region With Remote

        /// <summary>
        /// Looks up the key through GetUserProfile, so the key of an automatic profile finds the
        /// static instance and takes the update path. Updates overwrite the remote fields but keep
        /// the stored Blocked, BlockedBy, ReferencesContact and SendFolders values.
        /// </summary>
        public void InsertOrUpdateProfile(UserProfile profileNew)
        {
            UserProfile profileOld = GetUserProfile(profileNew.Key);
            if (profileOld != null)
            {
                string query;
                // An empty stored nickname is filled from the incoming Description, with
                // NicknameToSearch from FuncUtil.GetDescriptionToLower; otherwise the stored
                // nickname, such as one written by UpdateInfoLocal, is kept.
                if (string.IsNullOrEmpty(profileOld.Nickname))
                {
                    query = "UPDATE UserProfiles SET IdProfile = ?, KeyUser = ?, Address = ?, BirthdayDate = ?, City = ?, Comments = ?, Description = ?" +
                        ", Email = ?, Identifier = ?, Name = ?, Names = ?, PhoneNumber1 = ?, PhoneNumber2 = ?, PhoneNumber3 = ?, PhotoUser = ?, PostalCode = ?, Surnames = ?" +
                        ", Country = ?, Nickname = ?, NicknameToSearch = ? WHERE Key = ?";
                    _database.Execute(query, profileNew.IdProfile, profileNew.KeyUser, profileNew.Address, profileNew.BirthdayDate, profileNew.City, profileNew.Comments, profileNew.Description
                        , profileNew.Email, profileNew.Identifier, profileNew.Name, profileNew.Names, profileNew.PhoneNumber1, profileNew.PhoneNumber2, profileNew.PhoneNumber3
                        , profileNew.PhotoUser, profileNew.PostalCode, profileNew.Surnames, profileNew.Country, profileNew.Description, FuncUtil.GetDescriptionToLower(profileNew.Description), profileNew.Key);
                }
                else
                {
                    query = "UPDATE UserProfiles SET IdProfile = ?, KeyUser = ?, Address = ?, BirthdayDate = ?, City = ?, Comments = ?, Description = ?" +
                        ", Email = ?, Identifier = ?, Name = ?, Names = ?, PhoneNumber1 = ?, PhoneNumber2 = ?, PhoneNumber3 = ?, PhotoUser = ?, PostalCode = ?, Surnames = ?" +
                        ", Country = ? WHERE Key = ?";
                    _database.Execute(query, profileNew.IdProfile, profileNew.KeyUser, profileNew.Address, profileNew.BirthdayDate, profileNew.City, profileNew.Comments, profileNew.Description
                       , profileNew.Email, profileNew.Identifier, profileNew.Name, profileNew.Names, profileNew.PhoneNumber1, profileNew.PhoneNumber2, profileNew.PhoneNumber3
                       , profileNew.PhotoUser, profileNew.PostalCode, profileNew.Surnames, profileNew.Country, profileNew.Key);
                }
            }
            else
            {
                // New rows take their nickname from Description; this changes the caller's object
                // before the insert.
                profileNew.Nickname = profileNew.Description;
                _database.Insert(profileNew);
            }
        }

        /// <summary>
        /// Builds one placeholder per member key and counts matching profiles that have either
        /// block flag set. For members "a" and "b" with "a" installed, the query gets IN (?) with
        /// "b". Null members, an empty list, or a list holding only the installed user return false
        /// without a query.
        /// </summary>
        public bool IsAnyMemberBlocked(string keyUserInstalled, List<GroupMember> members)
        {
            if (members == null)
                return false;
            string stIn = string.Empty;
            List<object> args = new List<object>();
            foreach (GroupMember member in members)
            {
                // Empty keys and the installed user's own key are skipped.
                if (!string.IsNullOrEmpty(member.KeyUser) && member.KeyUser != keyUserInstalled)
                {
                    if (string.IsNullOrEmpty(stIn))
                        stIn = "?";
                    else
                        stIn += ", ?";
                    args.Add(member.KeyUser);
                }
            }
            // Queries only when at least one placeholder was added, because "IN ()" would be
            // invalid SQL.
            if (!string.IsNullOrEmpty(stIn))
            {
                string query = "SELECT COUNT(*) FROM UserProfiles WHERE KeyUser IN (" + stIn + ") AND (Blocked OR BlockedBy)";
                return _database.ExecuteScalar<int>(query, args.ToArray()) > 0;
            }
            return false;
        }

        #endregion

        #region UserProfileUsers

        /// <summary>
        /// Deletes one link row by its own key, whereas DeleteProfile removes all links of a
        /// profile.
        /// </summary>
        public void DeleteUserProfileUser(string key)
        {
            _database.Execute("DELETE FROM UserProfileUsers WHERE Key = ?", key);
        }

        /// <summary>
        /// Number of link rows that point at this profile.
        /// </summary>
        public int CountProfileMembers(string key)
        {
            string query = "SELECT COUNT(*) FROM UserProfileUsers WHERE KeyUserProfile = ?";
            return _database.ExecuteScalar<int>(query, key);
        }

        public List<UserProfileUser> GetUsersFromProfile(string key)
        {
            return _database.Query<UserProfileUser>("SELECT * FROM UserProfileUsers WHERE KeyUserProfile = ?", key).ToList();
        }

        /// <summary>
        /// Link rows of this user; a non-empty myProfilePublic drops the links to that profile, so
        /// only the other profiles remain.
        /// </summary>
        public List<UserProfileUser> GetMyProfilesWhoUse(string keyUser, string myProfilePublic)
        {
            if (string.IsNullOrEmpty(myProfilePublic))
                return _database.Query<UserProfileUser>("SELECT * FROM UserProfileUsers WHERE KeyUser = ?", keyUser).ToList();
            else
                return _database.Query<UserProfileUser>("SELECT * FROM UserProfileUsers WHERE KeyUser = ? AND KeyUserProfile <> ?", keyUser, myProfilePublic).ToList();
        }

        #endregion
    }
}
