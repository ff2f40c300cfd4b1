/*
 * Applies synced user-profile operations in three passes keyed by the operation's index. The first
 * pass parses the profile, or for DELETEUSER loads all profiles of that user, and then downloads
 * the photo or collects the images to delete. The second pass changes the database and records an
 * action. The third pass refreshes profile views, deletes images and groups, and completes queued
 * automatic messages. Six dictionaries carry the state between passes, so InitProcess must clear
 * them before a batch. The passes must also run in order for each index, since later passes index
 * some of these dictionaries directly.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using UserProfile = ZaltaZo.UserProfile;

namespace ZaltaZo
{
    public class DataRESTSyncUserProfile
    {
        /// <summary>
        /// Data access used for profile writes, deletes, lookups and automatic messages.
        /// </summary>
        IDataService _database;

        /// <summary>
        /// Parsed profiles per index. They are stored only for operations with JSON that is not one
        /// of the three key-only kinds.
        /// </summary>
        readonly Dictionary<int, UserProfile> _listUserProfileToProcess =
            new Dictionary<int, UserProfile>();

        /// <summary>
        /// Action recorded by the second pass. Without an entry, the third pass does nothing for
        /// that index.
        /// </summary>
        readonly Dictionary<int, ActionSyncUserProfile> _listUserProfileAction =
            new Dictionary<int, ActionSyncUserProfile>();

        /// <summary>
        /// Image lists from GetImagesProfile, collected in the first pass and handed to
        /// DeleteImages in the third.
        /// </summary>
        readonly Dictionary<int, List<(string, bool)>> _listImagesToDelete =
            new Dictionary<int, List<(string, bool)>>();

        /// <summary>
        /// Group keys returned by DeleteProfile. The third pass deletes each one through
        /// DeleteGroupObj.
        /// </summary>
        readonly Dictionary<int, List<string>> _listFoldersToDelete =
            new Dictionary<int, List<string>>();

        /// <summary>
        /// Key and sent flag from AddMessageStep1 for each queued notice. The third pass finishes
        /// each one with AddMessageStep2.
        /// </summary>
        readonly Dictionary<int, List<(string, bool)>> _listMessages =
            new Dictionary<int, List<(string, bool)>>();

        /// <summary>
        /// Profiles of a user being deleted. They are loaded in the first pass, before the second
        /// pass removes them from the database.
        /// </summary>
        readonly Dictionary<int, List<UserProfile>> _listUserProfileToDelete =
            new Dictionary<int, List<UserProfile>>();

        public enum ActionSyncUserProfile
        {
            UpdateProfiles = 1,
            DeleteProfiles = 2,
        }

        public DataRESTSyncUserProfile(IDataService database)
        {
            _database = database;
        }

        /// <summary>
        /// Must run between batches, because Add throws on an index left over from an earlier
        /// batch.
        /// </summary>
        public void InitProcess()
        {
            _listUserProfileToProcess.Clear();
            _listUserProfileAction.Clear();
            _listImagesToDelete.Clear();
            _listFoldersToDelete.Clear();
            _listMessages.Clear();
            _listUserProfileToDelete.Clear();
        }

        /// <summary>
        /// First pass: parses the profile or loads the profiles to delete, then downloads the photo
        /// or gathers image lists.
        /// </summary>
        public async Task ProcessOperationUserProfile1Async(
            ZaltaZo.Common.Operation item, int ind)
        {
            UserProfile userProfile = null;
            // POSTUSERPROFILEUSER and DELETEUSERPROFILEUSER carry '#'-separated keys, and
            // DELETEUSER carries a user key, so only the other kinds are parsed as a profile.
            if (!string.IsNullOrEmpty(item.JsonOperation) &&
                item.TypeOperation != "POSTUSERPROFILEUSER" &&
                item.TypeOperation != "DELETEUSERPROFILEUSER" &&
                item.TypeOperation != "DELETEUSER")
            {
                userProfile = UserProfile.GetUserProfileLocalFromServer(
                    JsonConvert.DeserializeObject<ZaltaZo.Common.UserProfile>(item.JsonOperation));
                _listUserProfileToProcess.Add(ind, userProfile);
            }
            else if (item.TypeOperation == "DELETEUSER")
            {
                // Loaded now, while the rows still exist, because the second pass deletes them.
                List<UserProfile> listUserProfileToDelete =
                    _database.DataServiceUserProfile.GetAllUserProfile(item.JsonOperation);
                _listUserProfileToDelete.Add(ind, listUserProfileToDelete);
            }

            if (item.TypeOperation == "POST")
            {
                // POST relies on a parsed profile. The value returned by the download replaces
                // PhotoUser before the second pass stores the profile.
                if (!string.IsNullOrEmpty(userProfile.PhotoUser))
                {
                    userProfile.PhotoUser = await UserPhotoViewModel.DownloadImageAsync(userProfile.PhotoUser);
                }
            }
            else if (item.TypeOperation == "DELETE" &&
                    item.Author != _database.CurrentUser.CodeInstall)
            {
                // Deletions whose Author equals this install's CodeInstall get no image list here,
                // so the third pass deletes no images for them.
                _listImagesToDelete.Add(ind, ProfileViewModel.GetImagesProfile(userProfile));
            }
            else if (item.TypeOperation == "DELETECONTACT" &&
                    item.Author != _database.CurrentUser.CodeInstall)
            {
                _listImagesToDelete.Add(ind, ProfileViewModel.GetImagesProfile(userProfile));
            }
            else if (item.TypeOperation == "DELETEUSER")
            {
                // Gathers the images of every profile belonging to the deleted user into one list.
                List<(string, bool)> listFoldersImages = new List<(string, bool)>();
                foreach (UserProfile profile in _listUserProfileToDelete[ind])
                {
                    listFoldersImages.AddRange(ProfileViewModel.GetImagesProfile(profile));
                }

                _listImagesToDelete.Add(ind, listFoldersImages);
            }
        }

        /// <summary>
        /// Second pass: applies each operation kind to the database and records the action for the
        /// third pass.
        /// </summary>
        public void ProcessOperationUserProfile2Async(
            ZaltaZo.Common.Operation item, int ind)
        {
            // The profile is null when the first pass stored none, as it does for the key-only
            // kinds.
            _listUserProfileToProcess.TryGetValue(ind, out UserProfile userProfile);
            if (item.TypeOperation == "POST")
            {
                _database.DataServiceUserProfile.InsertOrUpdateProfile(userProfile);
                _listUserProfileAction.Add(ind, ActionSyncUserProfile.UpdateProfiles);
            }
            else if (item.TypeOperation == "CHANGEUSERID")
            {
                _database.DataServiceUserProfile.UpdateIdentifier(userProfile);
                _listUserProfileAction.Add(ind, ActionSyncUserProfile.UpdateProfiles);
            }
            else if (item.TypeOperation == "DELETE" ||
                item.TypeOperation == "DELETECONTACT")
            {
                // ChangeProfile runs with KeyUser + "_1" before DeleteProfile. The group keys that
                // DeleteProfile returns are kept for the third pass.
                _database.DataServiceUserProfile.ChangeProfile(
                    userProfile.Key, userProfile.KeyUser + "_1");
                List<string> listGroup = _database.DataServiceUserProfile.DeleteProfile(
                    userProfile.Key);
                _listUserProfileAction.Add(ind, ActionSyncUserProfile.DeleteProfiles);
                _listFoldersToDelete.Add(ind, listGroup);
            }
            else if (item.TypeOperation == "DELETEUSER")
            {
                List<string> listGroup = new List<string>();
                // Relies on the first pass having stored this index; the indexer throws otherwise.
                foreach (UserProfile profile in _listUserProfileToDelete[ind])
                {
                    listGroup.AddRange(_database.DataServiceUserProfile.DeleteProfile(
                        profile.Key));
                }
                _listUserProfileAction.Add(ind, ActionSyncUserProfile.DeleteProfiles);
                _listFoldersToDelete.Add(ind, listGroup);
            }
            else if (item.TypeOperation == "POSTUSERPROFILEUSER")
            {
                // JsonOperation is "profileKey#userKey", so "P#U" gives the key "P_U". The link is
                // stored only when GetKeyUser of the profile key matches the current user.
                string[] arrayKeys = item.JsonOperation.Split('#');
                if (UserProfile.GetKeyUser(arrayKeys[0]) == _database.CurrentUser.KeyUser)
                {
                    UserProfileUser userProfileUser = new UserProfileUser
                    {
                        Key = arrayKeys[0] + "_" + arrayKeys[1],
                        KeyUserProfile = arrayKeys[0],
                        KeyUser = arrayKeys[1],
                    };
                    _database.InsertOrReplace(userProfileUser);
                }
            }
            else if (item.TypeOperation == "DELETEUSERPROFILEUSER")
            {
                string[] arrayKeys = item.JsonOperation.Split('#');
                if (UserProfile.GetKeyUser(arrayKeys[0]) == _database.CurrentUser.KeyUser)
                {
                    _database.DataServiceUserProfile.DeleteUserProfileUser(arrayKeys[0] + "_" + arrayKeys[1]);
                }
            }
            else if (item.TypeOperation == "BLOCK" ||
                     item.TypeOperation == "UNLOCK")
            {
                // KeyUserProfileAdmin holds two comma-separated keys. With fewer than two parts,
                // the method returns and records no action.
                string[] arrayKeys = item.KeyUserProfileAdmin.Split(',');
                if (arrayKeys.Count() < 2)
                {
                    return;
                }
                // When the second key is the current user, BlockedUnlockedBy records the change
                // against the first key and a notice is queued. Otherwise BlockUnlock records it
                // against the second key.
                if (arrayKeys[1] == _database.CurrentUser.KeyUser)
                {
                    _database.DataServiceUserProfile.BlockedUnlockedBy(
                            arrayKeys[0], item.TypeOperation == "BLOCK");
                    List<(string, bool)> listMessages = new List<(string, bool)>();
                    string textMessage = string.Empty;
                    if (item.TypeOperation == "BLOCK")
                    {
                        textMessage = AppResources.UserBlockedMessage;
                    }
                    else
                    {
                        textMessage = AppResources.UserUnlockedMessage;
                    }

                    if (_database.GroupMySelf != null)
                    {
                        UserProfile up = _database.DataServiceUserProfile.GetUserProfile(arrayKeys[0] + "_1");
                        if (up != null)
                        {
                            (string Key, bool Sended) res = (string.Empty, false);
                            // The notice is formatted with the nickname of profile arrayKeys[0] +
                            // "_1". Only a non-empty key from AddMessageStep1 is queued for the
                            // third pass.
                            string finalMessage = string.Format(textMessage, up.Nickname);
                            res = _database.AddMessageStep1(
                                _database.GroupMySelf.IdTypeGroup, _database.GroupMySelf.KeyGroup,
                                finalMessage, string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                            if (!string.IsNullOrEmpty(res.Key))
                            {
                                listMessages.Add(res);
                            }
                        }
                    }

                    if (listMessages.Count > 0)
                    {
                        _listMessages.Add(ind, listMessages);
                    }
                }
                else
                {
                    _database.DataServiceUserProfile.BlockUnlock(arrayKeys[1],
                        item.TypeOperation == "BLOCK");
                }
                // Recorded whether or not a notice was queued, so the third pass always refreshes
                // the profiles involved.
                _listUserProfileAction.Add(ind, ActionSyncUserProfile.UpdateProfiles);
            }
        }

        /// <summary>
        /// Third pass: refreshes or removes profile views, deletes images and groups, and completes
        /// queued notices.
        /// </summary>
        public void ProcessOperationUserProfile3Async(ZaltaZo.Common.Operation item, int ind)
        {
            if (_listUserProfileAction.TryGetValue(ind, out ActionSyncUserProfile action))
            {
                _listUserProfileToProcess.TryGetValue(ind, out UserProfile userProfile);

                switch (action)
                {
                    case ActionSyncUserProfile.UpdateProfiles:
                        // A parsed profile exists for POST and CHANGEUSERID. CHANGEUSERID also
                        // refreshes every other profile that shares the same KeyUser.
                        if (userProfile != null)
                        {
                            ProfileEditionViewModel.UpdateProfileObj(this, userProfile.Key);
                            if (item.TypeOperation == "CHANGEUSERID")
                            {
                                foreach (UserProfile profile in
                                    _database.DataServiceUserProfile.GetAllUserProfile(userProfile.KeyUser))
                                {
                                    if (profile.Key != userProfile.Key)
                                    {
                                        ProfileEditionViewModel.UpdateProfileObj(this, profile.Key);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The BLOCK/UNLOCK path. It refreshes the other party's profiles: for
                            // "X,Y", X when Y is the current user and Y otherwise.
                            string[] arrayKeys = item.KeyUserProfileAdmin.Split(',');
                            if (arrayKeys.Count() < 2)
                            {
                                return;
                            }
                            string keyUser;
                            if (arrayKeys[1] == _database.CurrentUser.KeyUser)
                            {
                                keyUser = arrayKeys[0];
                            }
                            else
                            {
                                keyUser = arrayKeys[1];
                            }
                            foreach (UserProfile profile in
                                _database.DataServiceUserProfile.GetAllUserProfile(keyUser))
                            {
                                ProfileEditionViewModel.UpdateProfileObj(this, profile.Key);
                            }

                            if (_listMessages.TryGetValue(ind,
                                    out List<(string Key, bool Sended)> listMessages))
                            {
                                foreach ((string Key, bool Sended) valueTuple in listMessages)
                                {
                                    // Completes each notice started in the second pass, using the
                                    // sent flag returned by step 1.
                                    _database.AddMessageStep2(
                                        valueTuple.Key, valueTuple.Sended);
                                }
                            }
                        }

                        break;
                    case ActionSyncUserProfile.DeleteProfiles:
                        // Images are deleted before the profile views are removed.
                        if (_listImagesToDelete.TryGetValue(ind, out List<(string, bool)> listFolderImages))
                        {
                            GroupNewViewModel.DeleteImages(listFolderImages);
                        }
                        // DELETE and DELETECONTACT carry a parsed profile. DELETEUSER falls back
                        // to the list loaded in the first pass, which must exist for this index.
                        if (userProfile != null)
                        {
                            ProfileEditionViewModel.DeleteProfileObj(this, userProfile.Key);
                        }
                        else
                        {
                            foreach (UserProfile profile in _listUserProfileToDelete[ind])
                            {
                                ProfileEditionViewModel.DeleteProfileObj(this, profile.Key);
                            }
                        }
                        // Deletes each group key that DeleteProfile returned in the second pass.
                        if (_listFoldersToDelete.TryGetValue(ind, out List<string> folders))
                        {
                            foreach (string val in folders)
                            {
                                GroupNewViewModel.DeleteGroupObj(
                                    new GroupNewViewModel(), "4", val);
                            }
                        }
                        break;
                }
            } 
        }
    }
}
