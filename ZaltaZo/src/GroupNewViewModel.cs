/*
 * Creates, updates, deletes, re-enters and exports groups, meetings, tasks, folders and contacts,
 * and keeps their images in an app-data directory mirrored to one Azure Blob Storage container.
 * Each create, update or delete builds the local record plus an OperationToSend that holds the
 * serialized server payload, and writes both inside one IDataService transaction, so the queued
 * operation and the local rows commit or roll back together; calendar, alarm and blob side effects
 * run after the commit. Image helpers copy or compress picked files into ImagesGroup, or into a
 * subdirectory named by a folder's key, and move them to and from blobs, using the name
 * "key__file" for folder items. The UI-facing methods show action sheets through DialogService,
 * navigate with Shell, and broadcast changes through MessagingCenter under the two SEND_ message
 * names, with a throwaway instance of this class as the sender.
 */
using Azure.Storage.Blobs;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ZaltaZo.Common.FuncUtil;

namespace ZaltaZo
{
    /// <summary>
    /// Every member in the shown code is static; instances are created only to act as the sender
    /// object of MessagingCenter.Send calls, such as after a delete, an archive or a re-enter.
    /// </summary>
    public class GroupNewViewModel
    {
        /// <summary>
        /// Subdirectory under FileSystem.AppDataDirectory that holds group photos, one subdirectory
        /// per folder key, and the temp directory.
        /// </summary>
        public const string IMAGES_GROUP = "ImagesGroup";

        /// <summary>
        /// Connection string for every BlobContainerClient built in this class; each blob method
        /// opens the "meetingsgroups" container with it, so uploads, downloads and deletes all
        /// address that one container.
        /// </summary>
        public static string CONNECTION_STRING = "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";

        /// <summary>
        /// Default photo for personal groups; the file name differs by platform (.png on Android,
        /// .jpg elsewhere), so it is computed on each read rather than stored in one field.
        /// </summary>
        public static string IMAGE_DEFAULT_PRIVATE
        {
            get
            {
                if (Device.RuntimePlatform == "Android")
                {
                    return "photoPrivate.png";
                }

                return "photoPrivate.jpg";
            }
        }

        /// <summary>
        /// Default group image; CreateGroup treats an image equal to this, or to the meeting,
        /// channel or meeting-channel default, as no custom photo and skips copying it.
        /// </summary>
        public static string IMAGE_DEFAULT { get; } = "photoGroup.png";

        public static string IMAGE_DEFAULT_MEETING { get; } = "photoMeeting.png";

        public static string IMAGE_DEFAULT_CHANNEL { get; } = "photoGroupChannel.png";

        public static string IMAGE_DEFAULT_MEETING_CHANNEL { get; } = "photoMeetingChannel.png";

        /// <summary>
        /// Marker written into KeyEntryServer of members other than the current user in
        /// CreateGroup, just before they are serialized for the server; the local copy is reset to
        /// empty before the row is inserted.
        /// </summary>
        public static string KEYENTRYSERVER = "#KEYENTRYSERVER#";

        /// <summary>
        /// One command shared by the whole type that runs OperationsGroup with the IGroup given as
        /// the command parameter; OperationsGroup swallows its own exceptions, so executing the
        /// command never surfaces an error to the binding.
        /// </summary>
        private static Xamarin.Forms.Command _opGeneralGroupCommand = new Xamarin.Forms.Command<IGroup>(async g => await OperationsGroup(g));

        /// <summary>
        /// Read-only exposure of the shared command for XAML bindings; every binding receives the
        /// same instance.
        /// </summary>
        public static ICommand OpGeneralGroupCommand
        {
            get
            {
                return _opGeneralGroupCommand;
            }
        }

        /// <summary>
        /// MessagingCenter message name for group-level changes; the payload is the tuple
        /// (idTypeGroup, keyGroup, GroupTypeOperation) sent with sender type object.
        /// </summary>
        public const string SEND_OperationGroupObj = "SEND_OperationGroupObj";

        /// <summary>
        /// MessagingCenter message name for member-level changes; the payload is the tuple
        /// (keyMembers, keyUser, GroupMemberTypeOperation).
        /// </summary>
        public const string SEND_OperationGroupMemberObjKeys = "SEND_OperationGroupMemberObjKeys";

        /// <summary>
        /// Shared directory scanned by CleanDirectoryAppGroup on iOS; while it stays empty that
        /// cleanup does nothing.
        /// </summary>
        public static string APPGROUPPATH = string.Empty;

        /// <summary>
        /// Returns AppData/ImagesGroup and creates it on every call through
        /// AppShellRoutes.CreateDirectory, so callers can write a file into the returned path at
        /// once.
        /// </summary>
        public static string DirectoryImages()
        {
            var directoryName = Path.Combine(FileSystem.AppDataDirectory, IMAGES_GROUP);
            AppShellRoutes.CreateDirectory(directoryName);
            return directoryName;
        }

        /// <summary>
        /// Returns AppData/ImagesGroup/&lt;keyFolder&gt; and creates it on demand; for example key
        /// "G12" gives .../ImagesGroup/G12. Calling it only to build a path still creates the
        /// directory.
        /// </summary>
        public static string DirectoryImagesFolder(string keyFolder)
        {
            var directoryName = Path.Combine(Path.Combine(FileSystem.AppDataDirectory, IMAGES_GROUP), keyFolder);
            AppShellRoutes.CreateDirectory(directoryName);
            return directoryName;
        }

        /// <summary>
        /// Scratch directory ImagesGroup/temp, created on demand; ClearDirectoryTemp removes it
        /// with all its content.
        /// </summary>
        public static string DirectoryTemp()
        {
            var directoryName = Path.Combine(Path.Combine(FileSystem.AppDataDirectory, IMAGES_GROUP), "temp");
            AppShellRoutes.CreateDirectory(directoryName);
            return directoryName;
        }

        /// <summary>
        /// Builds the temp path by hand instead of calling DirectoryTemp, because DirectoryTemp
        /// would first create the directory that is about to be deleted.
        /// </summary>
        public static void ClearDirectoryTemp()
        {
            var directoryName = Path.Combine(FileSystem.AppDataDirectory, IMAGES_GROUP);
            directoryName = Path.Combine(directoryName, "temp");

            // delete all
            if (Directory.Exists(directoryName))
            {
                // Recursive delete removes contained files as well; a non-recursive
                // Directory.Delete would throw on a non-empty directory.
                Directory.Delete(directoryName, true);
            }
        }

        /// <summary>
        /// Copies an image into ImagesGroup under nameFile and returns (stored file name, whether
        /// anything was written). GIF files are copied byte for byte; every other format goes
        /// through MediaService.SaveCompressedImageAsync, whose returned name becomes the stored
        /// one. Exceptions are passed on to the caller.
        /// </summary>
        public static async Task<(string, bool)> CopyImage(string pathOrigin, string nameFile)
        {
            try
            {
                var pathDest = Path.Combine(DirectoryImages(), nameFile);

                // When the source already is the destination there is nothing to copy, so it
                // returns (nameFile, false) and leaves the existing file untouched.
                if (pathDest == pathOrigin)
                {
                    return (nameFile, false);
                }

                // The extension is lowercased so that ".GIF" and ".gif" take the same branch.
                var nameFileExt = Path.GetExtension(pathOrigin).ToLower();

                if (nameFileExt == ".gif")
                {
                    // File.Copy without the overwrite flag throws when the target exists, so an
                    // older file of the same name is deleted first.
                    if (File.Exists(pathDest))
                    {
                        File.Delete(pathDest);
                    }

                    File.Copy(pathOrigin, pathDest);

                    return (Path.GetFileName(pathDest), true);
                }

                // Two candidate targets are handed to the compressor: the name with ".jpg" and the
                // name with the source extension. For example source "x.PNG" and nameFile "G5"
                // give "G5.jpg" and "G5.png"; the name the compressor returns is what callers
                // store.
                var pathDest2 = Path.ChangeExtension(pathDest, ".jpg");
                var pathDest3 = Path.ChangeExtension(pathDest, nameFileExt);

                // Clears an existing .jpg target before the compressor writes to that path.
                if (File.Exists(pathDest2))
                {
                    File.Delete(pathDest2);
                }

                var nameFile2 = await MediaService.SaveCompressedImageAsync(pathOrigin, pathDest2, pathDest3);

                return (nameFile2, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Stores one folder item in the folder's own subdirectory and returns (stored name,
        /// whether written). Compression runs only when the item type is the image id,
        /// compressImages is true and the file is not a GIF; documents, audio, GIFs and
        /// uncompressed images are copied unchanged under nameFile. After either write,
        /// MessageActionsViewModel.ControlImageOrigin receives the source path.
        /// </summary>
        public static async Task<(string, bool)> CopyImageFolder(string pathOrigin, string nameFile, string keyFolder, int typeItem, bool compressImages)
        {
            try
            {
                var pathDest = Path.Combine(DirectoryImagesFolder(keyFolder), nameFile);

                // Same-path early return; in this case ControlImageOrigin is not called and no
                // file is touched.
                if (pathDest == pathOrigin)
                {
                    return (nameFile, false);
                }

                var nameFileExt = Path.GetExtension(pathOrigin).ToLower();

                // All three conditions must hold; for example a PNG image with compression off is
                // copied as "3.png", with compression on it goes through the compressor and may
                // come back as a .jpg name.
                if (typeItem == FolderItemEnum.GetFolderItemImageId() && compressImages && nameFileExt != ".gif")
                {
                    var pathDest2 = Path.ChangeExtension(pathDest, ".jpg");
                    var pathDest3 = Path.ChangeExtension(pathDest, nameFileExt);

                    if (File.Exists(pathDest2))
                    {
                        File.Delete(pathDest2);
                    }

                    var nameFile2 = await MediaService.SaveCompressedImageAsync(pathOrigin, pathDest2, pathDest3);
                    // ControlImageOrigin is called only after the compressed copy has been
                    // written.
                    MessageActionsViewModel.ControlImageOrigin(pathOrigin);

                    return (nameFile2, true);
                }

                if (File.Exists(pathDest))
                {
                    File.Delete(pathDest);
                }

                File.Copy(pathOrigin, pathDest);
                MessageActionsViewModel.ControlImageOrigin(pathOrigin);

                // The returned name is nameFile exactly as given; CreateFolderGeneral and
                // UpdateFolderGeneral pass item order plus source extension, such as "3.pdf".
                return (nameFile, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads a group's blobs into local storage. Non-folder groups, and folders whose
        /// nameFile is a zip, fetch the single blob nameFile into ImagesGroup. Other folders
        /// deserialize jsonFolderItems and fetch each file item from blob "keyGroup__ItemSource"
        /// into ImagesGroup/keyGroup; a new group clears that directory and downloads every item,
        /// an existing one only items whose OperationToDo is "1". Every exception is swallowed, so
        /// the caller is not told when a download stops partway.
        /// </summary>
        public static async System.Threading.Tasks.Task DownloadImageAsync(string idTypeGroup, string keyGroup, string nameFile, bool isNewGroup, string jsonFolderItems)
        {
            try
            {
                // An empty name means there is no image; the method returns before touching
                // storage, also for folders.
                if (string.IsNullOrEmpty(nameFile))
                {
                    return;
                }

                var container2 = new BlobContainerClient(CONNECTION_STRING, "meetingsgroups");

                // The condition reduces to: any non-folder group, or a folder whose name has a zip
                // extension (HasExtensionZip comes from the static FuncUtil import).
                if ((idTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER && HasExtensionZip(nameFile)) || idTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    var blockBlob = container2.GetBlobClient(nameFile);

                    var pathDest = Path.Combine(GroupNewViewModel.DirectoryImages(), nameFile);

                    // IsPathInsideDirectory rejects a name that resolves outside ImagesGroup, for
                    // example "../x.jpg"; the method then returns without downloading anything.
                    if (!IsPathInsideDirectory(GroupNewViewModel.DirectoryImages(), pathDest))
                    {
                        return;
                    }

                    // An existing local file is removed before DownloadToAsync writes the blob to
                    // the same path.
                    if (File.Exists(pathDest))
                    {
                        File.Delete(pathDest);
                    }

                    await blockBlob.DownloadToAsync(pathDest);

                    return;
                }

                // download images of folder
                var pathFolder = Path.Combine(GroupNewViewModel.DirectoryImages(), keyGroup);

                if (!IsPathInsideDirectory(GroupNewViewModel.DirectoryImages(), pathFolder))
                {
                    return;
                }

                // For an existing group the directory is kept, so items that are not downloaded
                // again below keep their earlier local copies.
                if (Directory.Exists(pathFolder))
                {
                    if (isNewGroup) // delete the files if it is a new group
                    {
                        Directory.Delete(pathFolder, true);
                    }
                }

                AppShellRoutes.CreateDirectory(pathFolder);

                List<FolderItem> folderItems = null;
                folderItems = JsonConvert.DeserializeObject<List<FolderItem>>(jsonFolderItems);

                // Only items with file content and a stored ItemSource name are considered; text
                // and location items have nothing to download.
                foreach (var item in folderItems)
                {
                    if (item.HasFileContent())
                    {
                        if (!string.IsNullOrEmpty(item.ItemSource))
                        {
                            var download = false;

                            if (isNewGroup)
                            {
                                download = true;
                            }
                            else
                            {
                                // For an existing group only items marked "1" are fetched;
                                // UpdateFolderGeneral sets "1" on items it copied, and on every
                                // file item when a file was removed.
                                download = item.OperationToDo == "1";
                            }

                            if (download)
                            {
                                // Blob name is keyGroup + "__" + ItemSource, the same form
                                // UploadImageFolderAsync writes; for example "G7" and "2.jpg" give
                                // blob "G7__2.jpg" stored locally as ImagesGroup/G7/2.jpg.
                                var imageName = keyGroup + "__" + item.ItemSource;
                                BlobClient blockBlob = container2.GetBlobClient(imageName);
                                var pathDest = Path.Combine(pathFolder, item.ItemSource);

                                // An item whose path would land outside the folder directory is
                                // skipped with continue, so the remaining items still download.
                                if (!IsPathInsideDirectory(pathFolder, pathDest))
                                {
                                    continue;
                                }

                                await blockBlob.DownloadToAsync(pathDest);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Normalizes both paths with GetFullPath and tests whether the path starts with the base
        /// plus exactly one separator, compared ordinally and case-sensitively. The added separator
        /// means a sibling such as ".../ImagesGroupX/a" does not match ".../ImagesGroup", and the
        /// base directory itself does not match either.
        /// </summary>
        private static bool IsPathInsideDirectory(string baseDirectory, string path)
        {
            var fullPath = Path.GetFullPath(path);
            var fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// Uploads ImagesGroup/nameFile as blob nameFile. Any existing blob is deleted first
        /// because BlobContainerClient.UploadBlobAsync does not overwrite an existing blob. A
        /// missing local file is skipped silently.
        /// </summary>
        public static async System.Threading.Tasks.Task UploadImageAsync(string nameFile)
        {
            BlobContainerClient container = new BlobContainerClient(CONNECTION_STRING, "meetingsgroups");

            var pathDest = Path.Combine(DirectoryImages(), nameFile);

            if (File.Exists(pathDest))
            {
                var file = File.OpenRead(pathDest);
                // Position is reset so the upload starts at the first byte of the file.
                file.Position = 0;

                await container.DeleteBlobIfExistsAsync(nameFile);
                await container.UploadBlobAsync(nameFile, file);

                // The stream is disposed only after the upload call has completed.
                file.Dispose();
            }

            return;
        }

        /// <summary>
        /// Uploads ImagesGroup/keyFolder/nameImage as blob "keyFolder__nameImage", the name
        /// DownloadImageAsync reads back; the existing blob is deleted first and a missing local
        /// file is skipped.
        /// </summary>
        public static async System.Threading.Tasks.Task UploadImageFolderAsync(string keyFolder, string nameImage)
        {
            BlobContainerClient container = new BlobContainerClient(CONNECTION_STRING, "meetingsgroups");

            var pathDest = Path.Combine(DirectoryImages(), keyFolder);
            pathDest = Path.Combine(pathDest, nameImage);

            if (File.Exists(pathDest))
            {
                var file = File.OpenRead(pathDest);
                file.Position = 0;

                await container.DeleteBlobIfExistsAsync(keyFolder + "__" + nameImage);
                await container.UploadBlobAsync(keyFolder + "__" + nameImage, file);

                file.Dispose();
            }

            return;
        }

        /// <summary>
        /// Deletes one blob by name; DeleteBlobIfExistsAsync does not fail when the blob is already
        /// gone. UpdateFolderAsync passes the name that FolderGetPhotoGroupToServer reported as
        /// removed.
        /// </summary>
        public static async System.Threading.Tasks.Task DeleteImageGroupFromServerAsync(string nameImage)
        {
            var container2 = new BlobContainerClient(CONNECTION_STRING, "meetingsgroups");

            await container2.DeleteBlobIfExistsAsync(nameImage);
        }

        /// <summary>
        /// Uploads from a stream the caller supplies, replacing any blob of the same name; the
        /// stream is neither rewound nor disposed here, so the caller owns its position and
        /// lifetime.
        /// </summary>
        public static async System.Threading.Tasks.Task UploadImageInitAsync(FileStream file, string nameFile)
        {
            BlobContainerClient container = new BlobContainerClient(CONNECTION_STRING, "meetingsgroups");

            await container.DeleteBlobIfExistsAsync(nameFile);
            await container.UploadBlobAsync(nameFile, file);
        }

        /// <summary>
        /// Builds, without saving, the user's personal group and its one admin member. The key
        /// comes from the next "Groups" id and the user's CodeInstall, and KeyMembers equals
        /// KeyGroup so the member list is keyed by the group. Without a current user it falls back
        /// to GetUserNotValid and throws when that is also null.
        /// </summary>
        public static (Group GroupNew, GroupMember Member) CreateMyGroup(IDataService ds, string keyUser, string photo)
        {
            Group groupNew = new Group()
            {
                Name = AppResources.GroupMyself,
                Description = AppResources.GroupMyselfDescription,
                IdTypeGroup = GroupBaseObj.TYPEGROUP_NORMALGROUP,
                PhotoGroup = string.Empty,
                IsPersonalGroup = true,
                IsPublic = false,
                OnlyAdminCanWrite = false,
                MembershipListIsPrivate = false,
                NeedAcceptance = true,
            };

            // GetNextId supplies the sequence number that Group.FormatKey combines with the
            // installation code into the group key.
            long next = ds.DataServiceSync.GetNextId("Groups", "Groups");

            User user;
            if (ds.CurrentUser != null)
            {
                user = ds.CurrentUser;
            }
            else
            {
                user = ds.GetUserNotValid();
            }

            if (user == null)
            {
                throw new Exception("User Null");
            }

            groupNew.KeyGroup = Group.FormatKey(user.CodeInstall, next);
            groupNew.KeyMembers = groupNew.KeyGroup;

            // The member starts as an accepted admin with StateAccepted "2" and profile key
            // keyUser + "_1", the same "_1" suffix this class uses elsewhere to build a user's
            // default profile key.
            GroupMember member = new GroupMember()
            {
                IsAdmin = true,
                Accepted = true,
                StateAccepted = "2",
                KeyUserProfile = keyUser + "_1",
                TypeOperation = 1,
                IsInformed = false,
                IsParticipant = true,
            };

            // SetKey ties the member to the group's KeyMembers and to keyUser; the caller receives
            // both objects and decides where to store them.
            member.SetKey(groupNew.KeyMembers, keyUser);

            return (groupNew, member);
        }

        /// <summary>
        /// Creates a new group, meeting or task locally and queues its POST. It fills local state,
        /// draws a key, copies a custom photo and computes task repetitions, which may return a
        /// localized error before anything is written; then one transaction inserts the group, its
        /// GroupLocal row, members, alarms, topics, repetitions and the operation. Calendar entries
        /// are added after the commit. Returns empty on success, otherwise a localized message with
        /// code "29" after rollback.
        /// </summary>
        public static async Task<string> CreateGroup(IDataService ds, IGroup grLocal, string image, List<GroupMember> members, bool saveLocal, string idsAlarmsStart, DateTime? dateTimeStart, bool alarmStart, string keyMembersParent)
        {
            bool transInit = false;
            List<DateTime> listDates = null;
            TaskObj taskObj = null;

            try
            {
                // The admin member decides the owner profile; with no admin in the list
                // groupMember is null, the next line throws, and the catch returns the code "29"
                // message before any transaction began.
                var groupMember = members.Where(m => m.IsAdmin).FirstOrDefault();
                UserProfile ownerProfile = ds.DataServiceUserProfile.GetUserProfile(groupMember.Member.Key);

                // With fromSync false, SetDataLocal marks the group accepted and sets its first
                // last-message text when the admin is the current user, or prepares it as a
                // pending invitation otherwise.
                SetDataLocal(ds, grLocal, ownerProfile, ds.CurrentUser.KeyUser, false);

                long next = ds.DataServiceSync.GetNextId("Groups", "Groups");

                grLocal.KeyGroup = Group.FormatKey(ds.CurrentUser.CodeInstall, next);

                // PhotoGroup is cleared so a default image is never stored as the group photo;
                // only a custom image replaces it below.
                grLocal.PhotoGroup = string.Empty;

                // A photo is copied only when the image is non-empty and is none of the four
                // default names; the copy is stored under the group key, for example "G5.jpg", and
                // the stored name becomes PhotoGroup.
                if ((!string.IsNullOrEmpty(image)) &&
                    (!(image == IMAGE_DEFAULT)) &&
                    (!(image == IMAGE_DEFAULT_MEETING)) &&
                    (!(image == IMAGE_DEFAULT_CHANNEL)) &&
                    (!(image == IMAGE_DEFAULT_MEETING_CHANNEL)))
                {
                    // Copy image
                    (grLocal.PhotoGroup, _) = await CopyImage(image, grLocal.KeyGroup);
                }

                // A new group's member list is keyed by the group itself; every member's SetKey
                // below uses this value.
                grLocal.KeyMembers = grLocal.KeyGroup;

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    taskObj = grLocal as TaskObj;
                    // Cleared first so a task counts as the original of a series only when
                    // repetitions are generated below.
                    taskObj.RepeatOriginalKeyGroup = string.Empty;

                    // An empty RepeatType or the never id skips repetition entirely.
                    if (!string.IsNullOrEmpty(taskObj.RepeatType) && taskObj.RepeatType != RepeatEnum.GetNeverId())
                    {
                        if (!taskObj.WhenStart.HasValue)
                        {
                            // Repetition needs a start date; the method returns a localized
                            // message before any write or transaction.
                            return string.Format(AppResources.RepeatErrorDate, TaskObj.GetTaskText(taskObj.TypeWF));
                        }

                        // GetDatesRepeat returns (error text, dates); a non-empty Item1 is
                        // returned to the caller as the error.
                        var resultRepeat = RepetitionViewModel.GetDatesRepeat(taskObj.WhenStart.Value, taskObj.RepeatType);
                        if (!string.IsNullOrEmpty(resultRepeat.Item1)) // Erro
                        {
                            return resultRepeat.Item1;
                        }

                        listDates = resultRepeat.Item2;

                        // Only two or more dates make a series; the task then names itself as
                        // RepeatOriginalKeyGroup. Index 0 is the task itself, since
                        // CreateTaskRepeat starts creating instances at index 1.
                        if (listDates.Count > 1)
                        {
                            taskObj.RepeatOriginalKeyGroup = taskObj.KeyGroup;
                        }
                    }
                }

                // JsonOperation stays empty here and is filled after Members and Annexeds of the
                // payload are complete.
                OperationToSend operationToSend = new OperationToSend()
                {
                    JsonOperation = string.Empty,
                    ObjectName = "Groups",
                    TypeOperation = "POST",
                    IdTypeGroup = grLocal.IdTypeGroup,
                };

                operationToSend.SetKey(grLocal.KeyGroup, ds);

                // Companion GroupLocal row for the new key, starting with Next = 0.
                var grLocalNext = new GroupLocal()
                {
                    KeyGroup = grLocal.KeyGroup,
                    Next = 0,
                };

                // The parent key is stored locally only on meetings, but every type sends it in
                // KeyMembersParent below.
                if (!string.IsNullOrEmpty(keyMembersParent))
                {
                    if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                    {
                        (grLocal as Meeting).KeyGroupParent = keyMembersParent;
                    }
                }

                // JsonGroup is serialized here, so changes made later to grLocal are not in the
                // payload; PhotoGroup is sent as a bare file name without directory.
                ZaltaZo.Common.Group groupToSend = new ZaltaZo.Common.Group()
                {
                    JsonGroup = JsonConvert.SerializeObject(grLocal),
                    KeyGroup = grLocal.KeyGroup,
                    KeyMembers = grLocal.KeyMembers,
                    MainAdmin = null,
                    MessageError = string.Empty,
                    Members = new List<Common.Member>(),
                    Name = grLocal.Name,
                    Next = 0,
                    PhotoGroup = Path.GetFileName(grLocal.PhotoGroup),
                    IdTypeGroup = grLocal.IdTypeGroup,
                    IsDistributionProfile = false,
                    Annexeds = null,
                    TypeOperation = "POST",
                    KeyUsers = string.Empty,
                    OnlyAdminCanWrite = grLocal.OnlyAdminCanWrite,
                    MembershipListIsPrivate = grLocal.MembershipListIsPrivate,
                    NeedAcceptance = grLocal.NeedAcceptance,
                    IsPublic = grLocal.IsPublic,
                    KeyMembersParent = keyMembersParent,
                };

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    // Normal groups also send their themes as ThemeSearch.
                    groupToSend.ThemeSearch = (grLocal as Group).Themes;
                }

                // From here on all writes belong to the transaction; transInit tells the catch
                // whether a rollback is needed.
                await ds.TransactionInit();
                transInit = true;

                // With saveLocal false only the server operation is queued: no local group,
                // member, alarm or topic rows are written.
                if (saveLocal)
                {
                    ds.Insert(grLocal);
                    ds.Insert(grLocalNext);
                }

                foreach (var member in members)
                {
                    member.SetKey(grLocal.KeyMembers, member.Member.KeyUser);

                    // A member without a profile key uses member.Member.Key instead.
                    if (string.IsNullOrEmpty(member.KeyUserProfile))
                    {
                        member.KeyUserProfile = member.Member.Key;
                    }

                    // For non-folder types, members other than the current user are sent with the
                    // KEYENTRYSERVER marker and State 0; the current user's own member keeps its
                    // values.
                    if (grLocal.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                    {
                        if (member.KeyUser != ds.CurrentUser.KeyUser)
                        {
                            member.KeyEntryServer = KEYENTRYSERVER;
                            member.State = 0;
                        }
                    }

                    // The member is serialized here, after the marker is set and before the local
                    // reset below, so the server copy carries the marker and the local row does
                    // not.
                    Common.Member groupMemberToSend = new Common.Member()
                    {
                        JsonGroupMember = JsonConvert.SerializeObject(member),
                        KeyUser = member.KeyUser,
                        KeyUserProfile = member.KeyUserProfile,
                        Accepted = member.Accepted,
                        IsAdmin = member.IsAdmin,
                    };

                    groupToSend.Members.Add(groupMemberToSend);

                    if (saveLocal)
                    {
                        member.KeyEntryServer = string.Empty;
                        ds.Insert(member);
                    }

                    // The admin profile of the payload comes from the admin member; if several
                    // members are admin, the last one in the list wins.
                    if (member.IsAdmin)
                    {
                        groupToSend.KeyUserProfileAdmin = member.KeyUserProfile;
                    }
                }

                if (saveLocal)
                {
                    // Alarms are created only when start alarm ids were passed.
                    if (!string.IsNullOrEmpty(idsAlarmsStart)) // Task - Meeting
                    {
                        AlarmParam at = new AlarmParam()
                        {
                            DateAlarm = dateTimeStart,
                            Group = grLocal,
                            IdAlarms = idsAlarmsStart,
                            IsStarting = alarmStart,
                            SaveChanges = true,
                            NameColumnAlarmsId = string.Empty,
                        };

                        AlarmsViewModel.CreateNotifications(ds, at);
                    }

                    // Personal topic keys are linked through TopicsAdd, which splits a
                    // comma-separated list.
                    TopicsAdd(ds, grLocal, grLocal.TopicPersonalIds);
                }

                List<TaskObj> listToSaveInCalendar = null;

                // Repetitions exist only with two or more dates; CreateTaskRepeat adds the
                // Annexeds to groupToSend through ref and returns the created instances only when
                // saveLocal is true.
                if ((grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK) && (listDates != null) && (listDates.Count > 1))
                {
                    listToSaveInCalendar = CreateTaskRepeat(ds, taskObj, listDates, alarmStart, saveLocal, ref groupToSend);
                }

                // Serialized only now so the payload contains its members and any repetition
                // annexes.
                operationToSend.JsonOperation = JsonConvert.SerializeObject(groupToSend);

                ds.Insert(operationToSend);

                ds.TransactionCommit();
                // transInit is cleared so an exception from the calendar calls below is logged
                // without rolling back the committed rows.
                transInit = false;

                // Calendar entries are written only when the user setting allows it, for the group
                // and then for each saved repetition.
                if (ds.Settings.UpdateLocalCalendar)
                {
                    await CalendarMainService.AddToCalendar(ds, grLocal);

                    // Repetitions
                    if (listToSaveInCalendar != null)
                    {
                        foreach (var item in listToSaveInCalendar)
                        {
                            await CalendarMainService.AddToCalendar(ds, item);
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                }

                // The exception is logged with code "29" and the user sees the generic error text
                // formatted with that same code.
                ds.AddException("29", "Error CreateGroup: " + ex.Message);
                return string.Format(AppResources.ErrorMessage, "29");
            }
        }

        /// <summary>
        /// Links a group to each topic key in a comma-separated list through InsertOrReplace, so
        /// repeating a call with the same keys replaces rows instead of adding duplicates. The row
        /// key is topic + "_" + KeyGroup; for example "t1,t2" on group "G5" gives "t1_G5" and
        /// "t2_G5". Empty entries, as in "t1,,t2", are skipped.
        /// </summary>
        public static void TopicsAdd(IDataService ds, IGroup grLocal, string topicsKey)
        {
            if (string.IsNullOrEmpty(topicsKey))
            {
                return;
            }

            // Only a comma after the first character selects the split path; a string starting
            // with a comma, such as ",t1", falls through to the single-key branch unchanged.
            if (topicsKey.IndexOf(',') > 0)
            {
                var arr = topicsKey.Split(',');

                foreach (var arrKey in arr)
                {
                    if (!string.IsNullOrEmpty(arrKey))
                    {
                        TopicGroup topicGroup = new TopicGroup
                        {
                            IdTypeGroup = grLocal.IdTypeGroup,
                            KeyGroup = grLocal.KeyGroup,
                            KeyTopic = arrKey,
                            Key = arrKey + "_" + grLocal.KeyGroup,
                        };

                        ds.InsertOrReplace(topicGroup);
                    }
                }

                return;
            }

            // only one
            if (!string.IsNullOrEmpty(topicsKey))
            {
                // Single topic key: exactly one link row.
                TopicGroup topicGroup = new TopicGroup
                {
                    IdTypeGroup = grLocal.IdTypeGroup,
                    KeyGroup = grLocal.KeyGroup,
                    KeyTopic = topicsKey,
                    Key = topicsKey + "_" + grLocal.KeyGroup,
                };

                ds.InsertOrReplace(topicGroup);
            }
        }

        /// <summary>
        /// Builds instances 1..n-1 of a repeated task, keyed "&lt;key&gt;_i"; for example key "T9"
        /// with three dates gives "T9_1" and "T9_2" starting at dates[1] and dates[2]. The Annexeds
        /// list always gets the original first and then one entry per instance; local rows, alarms,
        /// topics and the returned list exist only when saveLocal is true.
        /// </summary>
        private static List<TaskObj> CreateTaskRepeat(IDataService ds, TaskObj taskObj, List<DateTime> listsDates, bool alarmStart, bool saveLocal, ref ZaltaZo.Common.Group groupToSend)
        {
            List<TaskObj> list = new List<TaskObj>();

            // Annexeds is replaced with a new list, so annexes set earlier on the payload are
            // discarded.
            groupToSend.Annexeds = new List<GroupAnnexed>();
            GroupAnnexed annexedsOriginal = new GroupAnnexed();
            annexedsOriginal.KeyGroupAnnexed = taskObj.KeyGroup;
            annexedsOriginal.JsonGroup = TaskObjRepeat.GetJsonTaskRepeat(taskObj);
            groupToSend.Annexeds.Add(annexedsOriginal);

            for (int i = 1; i < listsDates.Count; i++)
            {
                TaskObj taskObjNew = new TaskObj();

                // Copies key, data and message fields from the original, then the lines below
                // clear the message fields so each instance starts with no messages.
                taskObjNew.CopyDataKey(taskObj);
                taskObjNew.CopyData(taskObj, ds, false);
                taskObjNew.CopyDataMessage(taskObj);

                taskObjNew.KeyGroup = taskObj.KeyGroup + "_" + i.ToString();
                taskObjNew.CountMessagesNew = 0;
                taskObjNew.DateLastMessage = null;
                taskObjNew.StateMessage = "";
                taskObjNew.KeyMessage = "";
                taskObjNew.LastMessage = string.Empty;

                // Each instance gets its own GroupLocal row with Next = 0, like the original.
                var grLocalNext = new GroupLocal()
                {
                    KeyGroup = taskObjNew.KeyGroup,
                    Next = 0,
                };

                // The instance date is set before the alarms and annex JSON below, which both use
                // it.
                taskObjNew.WhenStart = listsDates[i];
                Common.GroupAnnexed annexeds;

                if (saveLocal)
                {
                    ds.Insert(taskObjNew);
                    ds.Insert(grLocalNext);

                    // Alarms are created only if the original's AlarmsStartIds, copied above, is
                    // non-empty.
                    if (!string.IsNullOrEmpty(taskObjNew.AlarmsStartIds))
                    {
                        AlarmParam at = new AlarmParam()
                        {
                            DateAlarm = taskObjNew.WhenStart,
                            Group = taskObjNew,
                            IdAlarms = taskObjNew.AlarmsStartIds,
                            IsStarting = alarmStart,
                            SaveChanges = true,
                            NameColumnAlarmsId = string.Empty,
                        };

                        AlarmsViewModel.CreateNotifications(ds, at);
                    }

                    TopicsAdd(ds, taskObjNew, taskObjNew.TopicPersonalIds);

                    // Only saved instances are returned; CreateGroup adds them to the calendar
                    // after commit.
                    list.Add(taskObjNew);
                }

                annexeds = new Common.GroupAnnexed();

                if (i != 0)
                {
                    annexeds.KeyGroupAnnexed = taskObj.KeyGroup + "_" + i.ToString();
                }
                else
                {
                    annexeds.KeyGroupAnnexed = taskObj.KeyGroup;
                }

                // GetJsonTaskRepeat runs after WhenStart is set, so each annex carries its own
                // date.
                annexeds.JsonGroup = TaskObjRepeat.GetJsonTaskRepeat(taskObjNew);
                groupToSend.Annexeds.Add(annexeds);
            }

            return list;
        }

        /// <summary>
        /// Prepares a new folder without writing to the database: key, copies of item files,
        /// PhotoGroup, JsonItems, ownership fields, server payload and GroupLocal row. With
        /// groupSource the folder joins that source's members, or the personal group's when the
        /// folder is personal. Without it, a userProfile alone makes a distribution to that profile
        /// ("Profile"); an author makes a publication ("Pub") keyed by the folder itself; with
        /// neither, ownership stays as the caller set it. MessageError is always returned empty.
        /// </summary>
        private static async Task<(string MessageError, Common.Group GroupToSend, GroupLocal GroupLocalNext)> CreateFolderGeneral(IDataService ds, Folder grLocal, IGroup groupSource, UserProfile userProfile, List<FolderItem> items, UserProfile profileAuthor, string keyMembersParent, bool compressImage)
        {
            // Sets the folder accepted with no messages and not deleted from the server.
            SetDataLocalFolder(grLocal);

            long next = ds.DataServiceSync.GetNextId("Groups", "Groups");
            grLocal.KeyGroup = Group.FormatKey(ds.CurrentUser.CodeInstall, next);

            grLocal.PhotoGroup = string.Empty;

            // With no items, PhotoGroup stays empty and JsonItems keeps whatever the caller set.
            if (items.Count > 0)
            {
                string images = string.Empty;
                string union = string.Empty;

                foreach (var item in items)
                {
                    if (item.HasFileContent())
                    {
                        // Copy image
                        int pos = item.ItemSourceLocal.LastIndexOf('.');
                        // Extension is taken from the last dot of the local path, keeping its
                        // case, for example "photo.JPG" gives ".JPG"; a path without a dot gives
                        // no extension.
                        var ext = string.Empty;
                        if (pos >= 0)
                        {
                            ext = item.ItemSourceLocal.Substring(pos);
                        }

                        (item.ItemSource, _) = await CopyImageFolder(item.ItemSourceLocal, item.OrderItem.ToString() + ext, grLocal.KeyGroup, item.TypeItem, compressImage);

                        // Each file is stored as item order plus extension, for example OrderItem
                        // 3 and ".jpg" give "3.jpg"; ItemSource takes the name CopyImageFolder
                        // returns, and the local path is cleared so only stored names are
                        // serialized.
                        item.ItemSourceLocal = string.Empty;
                        // The stored names are joined with commas, for example "1.jpg,3.pdf";
                        // union is empty before the first name so no leading comma appears.
                        images = images + union + item.ItemSource;
                        union = ",";
                    }
                }

                if (!string.IsNullOrEmpty(images))
                {
                    // Các imagens separadas por vírgula sem diretório
                    grLocal.PhotoGroup = images;
                }
                else
                {
                    grLocal.PhotoGroup = string.Empty;
                }

                // JsonItems is serialized after the copy loop, so it holds stored names and
                // cleared local paths.
                grLocal.JsonItems = JsonConvert.SerializeObject(items);
            }

            if (groupSource != null)
            {
                if (grLocal.IsPersonalGroup)
                {
                    // A personal folder joins the user's own personal group members from
                    // ds.GroupMySelf.
                    grLocal.KeyMembers = ds.GroupMySelf.KeyMembers;
                }
                else
                {
                    // group or meeting from group
                    grLocal.KeyMembers = groupSource.KeyMembers;
                }

                grLocal.IdTypeGroupSource = groupSource.IdTypeGroup;
                grLocal.KeyGroupSource = groupSource.KeyGroup;
                grLocal.Owner = ds.CurrentUser.KeyUser;

                // OwnerText comes from the current user's profile in that member list and stays
                // unchanged when no profile is found.
                UserProfile userProfileOwner = ds.GetMemberUserProfile(grLocal.KeyMembers, ds.CurrentUser.KeyUser);
                if (userProfileOwner != null)
                {
                    grLocal.OwnerText = userProfileOwner.Description;
                }
            }
            else
            {
                // my profile
                if ((userProfile != null) && (profileAuthor == null))
                {
                    // Distribution to the user's own profile: the profile key doubles as
                    // KeyMembers, and the payload below marks it as a distribution profile.
                    grLocal.KeyMembers = userProfile.Key;
                    grLocal.IdTypeGroupSource = "Profile";
                    grLocal.KeyGroupSource = userProfile.Key;
                    grLocal.Owner = userProfile.KeyUser;
                    grLocal.OwnerText = userProfile.Description;
                }
                else if (profileAuthor != null)
                {
                    // Publication: the folder keys its own member list and records the author as
                    // owner and the parent key.
                    grLocal.KeyMembers = grLocal.KeyGroup;
                    grLocal.IdTypeGroupSource = "Pub";
                    grLocal.KeyGroupSource = profileAuthor.Key;
                    grLocal.Owner = profileAuthor.KeyUser;
                    grLocal.OwnerText = profileAuthor.Description;
                    grLocal.KeyGroupParent = keyMembersParent;
                }
            }

            // Members is null: the payload carries no member list here; CreateFolderAsync fills it
            // when members are given.
            Common.Group groupToSend = new Common.Group()
            {
                JsonGroup = JsonConvert.SerializeObject(grLocal),
                KeyGroup = grLocal.KeyGroup,
                KeyMembers = grLocal.KeyMembers,
                MainAdmin = null,
                MessageError = string.Empty,
                Members = null,
                Name = grLocal.Name,
                Next = 0,
                PhotoGroup = Path.GetFileName(grLocal.PhotoGroup),
                IdTypeGroup = grLocal.IdTypeGroup,
                Annexeds = null,
                TypeOperation = "POST",
                KeyUsers = string.Empty,
                NeedAcceptance = grLocal.NeedAcceptance,
                IsPublic = grLocal.IsPublic,
                KeyMembersParent = keyMembersParent,
            };

            groupToSend.OnlyAdminCanWrite = grLocal.OnlyAdminCanWrite;

            // Publications always send a private membership list, whatever the folder itself has
            // set.
            if (profileAuthor != null)
            {
                // only publications - max members = 0
                groupToSend.MembershipListIsPrivate = true;
            }
            else
            {
                groupToSend.MembershipListIsPrivate = grLocal.MembershipListIsPrivate;
            }

            // Only the "Profile" source counts as a distribution profile; its admin profile is
            // then the profile key itself.
            groupToSend.IsDistributionProfile = grLocal.IdTypeGroupSource == "Profile";

            if (groupToSend.IsDistributionProfile)
            {
                groupToSend.KeyUserProfileAdmin = grLocal.KeyGroupSource; // my profile
            }
            else
            {
                // For a publication the author is admin; otherwise the admin profile is looked up
                // in the member list named by KeyMembers.
                if (profileAuthor != null)
                {
                    groupToSend.KeyUserProfileAdmin = profileAuthor.Key;
                }
                else
                {
                    // group or meeting
                    groupToSend.KeyUserProfileAdmin = ds.DataServiceGroups.GetAdminKeyUserProfile(grLocal.KeyMembers);
                }
            }

            var grLocalNext = new GroupLocal()
            {
                KeyGroup = grLocal.KeyGroup,
                Next = 0,
            };

            return (string.Empty, groupToSend, grLocalNext);
        }

        /// <summary>
        /// Creates a folder using the compression setting, then one transaction inserts the folder,
        /// its GroupLocal row, the optional members and the POST. Members are forced accepted with
        /// StateAccepted "2". On error it rolls back, logs code "52" and returns the localized
        /// message.
        /// </summary>
        public static async Task<string> CreateFolderAsync(IDataService ds, Folder grLocal, IGroup groupSource, UserProfile userProfile, List<FolderItem> items, List<GroupMember> members, UserProfile profileAuthor, string keyMembersParent)
        {
            bool transInit = false;

            try
            {
                var result = await CreateFolderGeneral(ds, grLocal, groupSource, userProfile, items, profileAuthor, keyMembersParent, ds.Settings.CompressImages);
                if (!string.IsNullOrEmpty(result.MessageError))
                {
                    return result.MessageError;
                }

                await ds.TransactionInit();
                transInit = true;

                ds.Insert(grLocal);
                ds.Insert(result.GroupLocalNext);

                OperationToSend operationToSend;

                // With members null the payload keeps Members null, as set by CreateFolderGeneral.
                if (members != null)
                {
                    result.GroupToSend.Members = new List<Common.Member>();

                    foreach (var member in members)
                    {
                        member.SetKey(grLocal.KeyMembers, member.Member.KeyUser);

                        if (string.IsNullOrEmpty(member.KeyUserProfile))
                        {
                            member.KeyUserProfile = member.Member.Key;
                        }

                        // Folder members are always accepted, unlike CreateGroup, where acceptance
                        // comes from the caller's member objects.
                        member.Accepted = true;
                        member.StateAccepted = "2";

                        Common.Member groupMemberToSend = new Common.Member()
                        {
                            JsonGroupMember = JsonConvert.SerializeObject(member),
                            KeyUser = member.KeyUser,
                            KeyUserProfile = member.KeyUserProfile,
                            Accepted = member.Accepted,
                            IsAdmin = member.IsAdmin,
                        };

                        result.GroupToSend.Members.Add(groupMemberToSend);

                        // KeyEntryServer is cleared only after the member was serialized above, so
                        // the local row does not carry a server marker.
                        member.KeyEntryServer = string.Empty;
                        ds.Insert(member);

                        if (member.IsAdmin)
                        {
                            result.GroupToSend.KeyUserProfileAdmin = member.KeyUserProfile;
                        }
                    }
                }

                // The operation is built after the member loop so its JSON includes the members
                // and admin profile.
                operationToSend = new OperationToSend()
                {
                    JsonOperation = JsonConvert.SerializeObject(result.GroupToSend),
                    ObjectName = "Groups",
                    TypeOperation = "POST",
                    IdTypeGroup = grLocal.IdTypeGroup,
                };

                operationToSend.SetKey(grLocal.KeyGroup, ds);
                ds.Insert(operationToSend);

                ds.TransactionCommit();
                transInit = false;

                return string.Empty;
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                }

                ds.AddException("52", ex.Message);
                return string.Format(AppResources.ErrorMessage, "52");
            }
        }

        /// <summary>
        /// Variant without compression, members or author that runs no transaction and catches
        /// nothing, so exceptions reach the caller. It inserts the folder, optionally queues the
        /// POST, then inserts the GroupLocal row.
        /// </summary>
        public static async Task CreateFolder(IDataService ds, Folder grLocal, IGroup groupSource, UserProfile userProfile, List<FolderItem> items, bool sendOperation)
        {
            var result = await CreateFolderGeneral(ds, grLocal, groupSource, userProfile, items, null, string.Empty, false);
            if (!string.IsNullOrEmpty(result.MessageError))
            {
                return;
            }

            ds.Insert(grLocal);

            if (sendOperation)
            {
                OperationToSend operationToSend = new OperationToSend()
                {
                    JsonOperation = JsonConvert.SerializeObject(result.GroupToSend),
                    ObjectName = "Groups",
                    TypeOperation = "POST",
                    IdTypeGroup = grLocal.IdTypeGroup,
                };

                operationToSend.SetKey(grLocal.KeyGroup, ds);
                ds.Insert(operationToSend);
            }

            // GroupLocal is inserted last; if an insert above throws, this row is not written.
            ds.Insert(result.GroupLocalNext);
        }

        /// <summary>
        /// Persists edits to an existing group and queues its server operations. A changed image is
        /// copied and sent as PUTIMAGE; otherwise ThereWereChanges queues a PUT from
        /// GetOperationToUpdate, and no change queues nothing. One transaction updates the local
        /// row, inserts operations and updates alarms, topics and the task participant flag; the
        /// calendar follows after commit. Errors roll back and return code "30".
        /// </summary>
        public static async Task<string> UpdateGroup(IDataService ds, IGroup groupUpdate, string imageGroupEdited, bool updateAlarmsStart, string idsAlarmsStart, DateTime? dateTimeStart, string nameColumnStart, bool alarmStart, IGroup groupInit, bool sendNotification, bool updateAnnexe = false)
        {
            var operationToSend = (OperationToSend)null;
            var operationToSend2 = (OperationToSend)null;
            bool transInit = false;

            try
            {
                // An image counts as edited when it is non-empty and differs from PhotoGroupLocal;
                // it is copied under the group key.
                if ((imageGroupEdited != (groupUpdate.PhotoGroupLocal)) && (!string.IsNullOrEmpty(imageGroupEdited)))
                {
                    // Copy image
                    (groupUpdate.PhotoGroup, _) = await CopyImage(imageGroupEdited, groupUpdate.KeyGroup);
                    // Serialized after PhotoGroup was updated, so the payload carries the new file
                    // name.
                    operationToSend = new OperationToSend()
                    {
                        JsonOperation = JsonConvert.SerializeObject(groupUpdate),
                        ObjectName = "Groups",
                        TypeOperation = "PUTIMAGE",
                        KeyObject = groupUpdate.KeyGroup,
                        KeyMembers = groupUpdate.KeyMembers,
                        IdTypeGroup = groupUpdate.IdTypeGroup,
                        HasToSendNotification = sendNotification,
                    };

                    operationToSend.SetKey(groupUpdate.KeyGroup, ds);

                    // Normal groups send "IsPublic;Themes"; for example a public group with themes
                    // "sports" gives "True;sports".
                    if (groupUpdate.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                    {
                        Group group = groupUpdate as Group;
                        operationToSend.ParametersToSend = group.IsPublic.ToString() + ";" + group.Themes;
                    }
                }
                else if (groupUpdate.ThereWereChanges)
                {
                    operationToSend = GetOperationToUpdate(ds, groupUpdate, sendNotification, updateAnnexe);
                }
                else
                {
                    operationToSend = null;
                }

                if (operationToSend != null)
                {
                    // The member-settings operation only accompanies a main operation; when no
                    // main operation exists it is not built.
                    operationToSend2 = GetOperationGroupMembersChanged(ds, groupInit, groupUpdate);
                }

                await ds.TransactionInit();
                transInit = true;

                if (operationToSend != null)
                {
                    // The local row update depends on type; a type without a branch, contact
                    // included, gets no local row update but still has its operation inserted.
                    if (groupUpdate.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                    {
                        ds.DataServiceGroups.UpdateGroup(groupUpdate as Group);
                    }
                    else if (groupUpdate.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                    {
                    }
                    else if (groupUpdate.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                    {
                        ds.DataServiceGroups.UpdateMeeting(groupUpdate as Meeting);
                    }
                    else if (groupUpdate.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                    {
                        var taskObjUpdate = groupUpdate as TaskObj;
                        ds.DataServiceGroups.UpdateTaskObj(taskObjUpdate);
                    }

                    ds.Insert(operationToSend);
                }

                if (operationToSend2 != null)
                {
                    ds.Insert(operationToSend2);
                }

                // Start alarms are updated only when the caller asks, using the column name it
                // passes.
                if (updateAlarmsStart == true)
                {
                    AlarmParam at = new AlarmParam()
                    {
                        DateAlarm = dateTimeStart,
                        Group = groupUpdate,
                        IdAlarms = idsAlarmsStart,
                        IsStarting = alarmStart,
                        SaveChanges = true,
                        NameColumnAlarmsId = nameColumnStart,
                    };

                    AlarmsViewModel.UpdateNotifications(ds, at);
                }

                // Topic links change only when the old group is known and its personal topic ids
                // differ; UpdateTopic receives both the old and the new list.
                if ((groupInit != null) && (groupInit.TopicPersonalIds != groupUpdate.TopicPersonalIds))
                {
                    ds.DataServiceTopics.UpdateTopic(groupUpdate.IdTypeGroup, groupUpdate.KeyGroup, "TopicPersonalIds", groupInit.TopicPersonalIds, groupUpdate.TopicPersonalIds, false);
                }

                if ((groupInit != null) && (groupInit.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK))
                {
                    var taskOld = groupInit as TaskObj;
                    var taskNew = groupUpdate as TaskObj;

                    // When a task's IsParticipant flag changes, rows that share its KeyGroup are
                    // updated with the new value.
                    if (taskOld.IsParticipant != taskNew.IsParticipant)
                    {
                        AppShellViewModel.DatabaseInstance.DataServiceGroups.UpdateIsParticipantByKeyGroup(taskNew.KeyGroup, taskNew.IsParticipant);
                    }
                }

                ds.TransactionCommit();
                transInit = false;

                if (ds.Settings.UpdateLocalCalendar)
                {
                    // The calendar entry is updated after commit from the old and new versions,
                    // only when the setting allows it.
                    await CalendarMainService.UpdateInCalendar(ds, groupInit, groupUpdate);
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                }

                ds.AddException("30", ex.Message);
                return string.Format(AppResources.ErrorMessage, "30");
            }
        }

        /// <summary>
        /// Builds a PUT for the group with its type, members key and notification flag. A task in a
        /// series either sends PUTANNEXE with only its repetition JSON (updateAnnexe) or keeps PUT
        /// but targets the original's key via GetKeyGroupOriginal. SetKey always uses the group's
        /// own key, even when KeyObject is redirected.
        /// </summary>
        public static OperationToSend GetOperationToUpdate(IDataService ds, IGroup groupUpdate, bool sendNotification, bool updateAnnexe)
        {
            OperationToSend operationToSend = new OperationToSend()
            {
                JsonOperation = JsonConvert.SerializeObject(groupUpdate),
                ObjectName = "Groups",
                TypeOperation = "PUT",
                KeyObject = groupUpdate.KeyGroup,
                KeyMembers = groupUpdate.KeyMembers,
                IdTypeGroup = groupUpdate.IdTypeGroup,
                HasToSendNotification = sendNotification,
            };

            operationToSend.SetKey(groupUpdate.KeyGroup, ds);

            if (groupUpdate.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                TaskObj task = groupUpdate as TaskObj;

                if (!string.IsNullOrEmpty(task.RepeatOriginalKeyGroup))
                {
                    if (updateAnnexe)
                    {
                        operationToSend.TypeOperation = "PUTANNEXE";
                        operationToSend.JsonOperation = TaskObjRepeat.GetJsonTaskRepeat(groupUpdate as TaskObj);
                    }
                    else
                    {
                        operationToSend.KeyObject = TaskObjRepeat.GetKeyGroupOriginal(task.KeyGroup);
                    }
                }
            }

            if (groupUpdate.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                Group group = groupUpdate as Group;
                operationToSend.ParametersToSend = group.IsPublic.ToString() + ";" + group.Themes;
            }

            return operationToSend;
        }

        /// <summary>
        /// Returns null unless both groups are given and at least one of MembershipListIsPrivate,
        /// OnlyAdminCanWrite, IsPublic or NeedAcceptance differs. The payload carries only those
        /// four settings plus keys; KeyObject is KeyMembers because the operation addresses the
        /// member list, and no notification is sent.
        /// </summary>
        public static OperationToSend GetOperationGroupMembersChanged(IDataService ds, IGroup groupInit, IGroup groupUpdate)
        {
            if ((groupInit != null) && (groupUpdate != null))
            {
                if ((groupInit.MembershipListIsPrivate != groupUpdate.MembershipListIsPrivate) ||
                    (groupInit.OnlyAdminCanWrite != groupUpdate.OnlyAdminCanWrite) ||
                    (groupInit.IsPublic != groupUpdate.IsPublic) ||
                    (groupInit.NeedAcceptance != groupUpdate.NeedAcceptance))
                {
                    Common.GroupMembersChanged groupToSend = new Common.GroupMembersChanged()
                    {
                        IdTypeGroup = groupUpdate.IdTypeGroup,
                        KeyMembers = groupUpdate.KeyMembers,
                        MembershipListIsPrivate = groupUpdate.MembershipListIsPrivate,
                        OnlyAdminCanWrite = groupUpdate.OnlyAdminCanWrite,
                        NeedAcceptance = groupUpdate.NeedAcceptance,
                        IsPublic = groupUpdate.IsPublic,
                        KeyGroup = groupUpdate.KeyGroup,
                    };

                    OperationToSend operationToSend = new OperationToSend()
                    {
                        JsonOperation = JsonConvert.SerializeObject(groupToSend),
                        ObjectName = "GroupMembers",
                        TypeOperation = "GROUPMEMBERLISTCHANGED",
                        KeyObject = groupUpdate.KeyMembers,
                        KeyMembers = groupUpdate.KeyMembers,
                        IdTypeGroup = groupUpdate.IdTypeGroup,
                        HasToSendNotification = false,
                    };

                    operationToSend.SetKey(groupUpdate.KeyGroup, ds);

                    return operationToSend;
                }
            }

            return null;
        }

        /// <summary>
        /// Computes a folder update without writing to the database. With imagesChanged, each file
        /// item gets its expected name "order+ext"; items whose local path differs are copied and
        /// marked "1", others get "". The data service then returns the PhotoGroup to send and a
        /// removed file name, and a removal marks every file item "1". A copy or removal queues
        /// PUTIMAGE, else PUT; without imagesChanged, PUT only when ThereWereChanges. Personal
        /// folders never produce operations.
        /// </summary>
        private static async Task<(string MessageError, OperationToSend OperationToSend, OperationToSend OperationToSend2, string KeyPhotoGroupDelete)> UpdateFolderGeneral(IDataService ds, Folder groupUpdate, bool imagesChanged, List<FolderItem> items, bool compressImage)
        {
            var operationToSend = (OperationToSend)null;
            var keyPhotoGroupDeletetoReturn = string.Empty;

            if (imagesChanged)
            {
                bool imageChanged = false;
                string photoGroupNew = string.Empty;
                string union = string.Empty;

                foreach (var item in items)
                {
                    if (item.HasFileContent())
                    {
                        int pos = item.ItemSourceLocal.LastIndexOf('.');
                        var ext = string.Empty;
                        if (pos >= 0)
                        {
                            ext = item.ItemSourceLocal.Substring(pos);
                        }

                        // The new photo list is built from expected names, for example orders 1
                        // (.jpg) and 2 (.pdf) give "1.jpg,2.pdf".
                        photoGroupNew = photoGroupNew + union + item.OrderItem.ToString() + ext;
                        union = ",";

                        // An item whose local path already equals <folder dir>/<order><ext> is
                        // treated as unchanged; a newly picked file, or a file whose order
                        // changed, is copied under the new name.
                        if (item.ItemSourceLocal != Path.Combine(DirectoryImagesFolder(groupUpdate.KeyGroup), item.OrderItem.ToString() + ext))
                        {
                            // Copy image
                            (item.ItemSource, _) = await CopyImageFolder(item.ItemSourceLocal, item.OrderItem.ToString() + ext, groupUpdate.KeyGroup, item.TypeItem, compressImage);

                            imageChanged = true;

                            item.OperationToDo = "1";
                        }
                        else
                        {
                            item.OperationToDo = string.Empty;
                        }

                        // The local path is cleared for every file item before JsonItems is
                        // serialized.
                        item.ItemSourceLocal = string.Empty;
                    }
                    else
                    {
                        item.OperationToDo = string.Empty;
                    }
                }

                // FolderGetPhotoGroupToServer compares the stored folder with the new list and
                // returns the PhotoGroup to send plus, through out, the name to remove from blob
                // storage.
                groupUpdate.PhotoGroup = ds.DataServiceGroups.FolderGetPhotoGroupToServer(groupUpdate.KeyGroup, photoGroupNew, out var photoGroupToDelete);

                if (!string.IsNullOrEmpty(photoGroupToDelete))
                {
                    foreach (var item in items)
                    {
                        if (item.HasFileContent())
                        {
                            // DownloadImageAsync on an existing group downloads exactly the items
                            // marked "1".
                            item.OperationToDo = "1"; // download all when there are deleted images
                        }
                    }
                }

                // Serialized after the marks are final, so the payload tells receivers which items
                // to fetch.
                groupUpdate.JsonItems = JsonConvert.SerializeObject(items);

                if (imageChanged || (!string.IsNullOrEmpty(photoGroupToDelete)))
                {
                    // The removed name is returned whenever a file changed or was removed,
                    // personal folders included; UpdateFolderAsync deletes that blob after commit.
                    keyPhotoGroupDeletetoReturn = photoGroupToDelete;

                    if (!groupUpdate.IsPersonalGroup)
                    {
                        operationToSend = new OperationToSend()
                        {
                            JsonOperation = JsonConvert.SerializeObject(groupUpdate),
                            ObjectName = "Groups",
                            TypeOperation = "PUTIMAGE",
                            KeyObject = groupUpdate.KeyGroup,
                            KeyMembers = groupUpdate.KeyMembers,
                            IdTypeGroup = groupUpdate.IdTypeGroup,
                        };

                        operationToSend.SetKey(groupUpdate.KeyGroup, ds);
                    }
                }
                else
                {
                    if (!groupUpdate.IsPersonalGroup)
                    {
                        operationToSend = new OperationToSend()
                        {
                            JsonOperation = JsonConvert.SerializeObject(groupUpdate),
                            ObjectName = "Groups",
                            TypeOperation = "PUT",
                            KeyObject = groupUpdate.KeyGroup,
                            KeyMembers = groupUpdate.KeyMembers,
                            IdTypeGroup = groupUpdate.IdTypeGroup,
                        };

                        operationToSend.SetKey(groupUpdate.KeyGroup, ds);
                    }
                }
            }
            else
            {
                if (groupUpdate.ThereWereChanges && (!groupUpdate.IsPersonalGroup))
                {
                    operationToSend = new OperationToSend()
                    {
                        JsonOperation = JsonConvert.SerializeObject(groupUpdate),
                        ObjectName = "Groups",
                        TypeOperation = "PUT",
                        KeyObject = groupUpdate.KeyGroup,
                        KeyMembers = groupUpdate.KeyMembers,
                        IdTypeGroup = groupUpdate.IdTypeGroup,
                    };

                    operationToSend.SetKey(groupUpdate.KeyGroup, ds);
                }
                else
                {
                    operationToSend = null;
                }
            }

            OperationToSend operationToSend2 = null;

            if ((operationToSend != null) && groupUpdate.ThereWereChanges)
            {
                // The stored folder is read before the caller writes the update, so it still holds
                // the previous settings for the comparison.
                var groupInit = ds.DataServiceGroups.GetFolder(groupUpdate.KeyGroup);
                operationToSend2 = GetOperationGroupMembersChanged(ds, groupInit, groupUpdate);
            }

            return (string.Empty, operationToSend, operationToSend2, keyPhotoGroupDeletetoReturn);
        }

        /// <summary>
        /// Uses the compression setting and writes only when ThereWereChanges. The folder update
        /// and its operations go through one transaction; the blob of a removed file is deleted
        /// after commit. Errors roll back and return code "30".
        /// </summary>
        public static async Task<string> UpdateFolderAsync(IDataService ds, Folder groupUpdate, bool imagesChanged, List<FolderItem> items)
        {
            bool transInit = false;

            try
            {
                var result = await UpdateFolderGeneral(ds, groupUpdate, imagesChanged, items, ds.Settings.CompressImages);
                if (!string.IsNullOrEmpty(result.MessageError))
                {
                    return result.MessageError;
                }

                if (groupUpdate.ThereWereChanges)
                {
                    await ds.TransactionInit();
                    transInit = true;

                    ds.DataServiceGroups.UpdateFolder(groupUpdate, false);

                    if (result.OperationToSend != null)
                    {
                        ds.Insert(result.OperationToSend);

                        // The member-settings operation is inserted only together with the main
                        // operation.
                        if (result.OperationToSend2 != null)
                        {
                            ds.Insert(result.OperationToSend2);
                        }
                    }

                    ds.TransactionCommit();
                    transInit = false;

                    if (!string.IsNullOrEmpty(result.KeyPhotoGroupDelete))
                    {
                        // Runs after commit, outside the transaction.
                        await DeleteImageGroupFromServerAsync(result.KeyPhotoGroupDelete);
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                }

                ds.AddException("30", ex.Message);
                return string.Format(AppResources.ErrorMessage, "30");
            }
        }

        /// <summary>
        /// Variant without compression, transaction or catch; exceptions reach the caller. The
        /// folder row is written only when ThereWereChanges, and operations are inserted only when
        /// sendOperation is true.
        /// </summary>
        public static async Task<string> UpdateFolder(IDataService ds, Folder groupUpdate, bool imagesChanged, List<FolderItem> items, bool sendOperation)
        {
            var result = await UpdateFolderGeneral(ds, groupUpdate, imagesChanged, items, false);
            if (!string.IsNullOrEmpty(result.MessageError))
            {
                return result.MessageError;
            }

            if (groupUpdate.ThereWereChanges)
            {
                ds.DataServiceGroups.UpdateFolder(groupUpdate, false);

                if (sendOperation)
                {
                    ds.Insert(result.OperationToSend);

                    if (result.OperationToSend2 != null)
                    {
                        ds.Insert(result.OperationToSend2);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Resets an annexed item to accepted, not deleted from the server, and with no messages.
        /// </summary>
        public static void SetDataLocalAnnexe(IGroup group)
        {
            // using in MessageText events 
            group.IsDeletedFromServer = false;
            group.CountMessagesNew = 0;
            group.DateLastMessage = null;
            group.StateMessage = "";
            group.KeyMessage = "";
            group.LastMessage = string.Empty;
            group.Accepted = true;
        }

        /// <summary>
        /// Sets a group's first local display state by role. When the current user is the admin and
        /// the call is not from sync, the group is accepted: normal groups get a "created" text,
        /// contacts and folders an "invitation sent" text with date, other types no message.
        /// Otherwise folders and personal groups are accepted, while contacts, normal groups and
        /// other types become pending with one unread. Returns the reminder text when that branch
        /// sets it, else empty.
        /// </summary>
        public static string SetDataLocal(IDataService ds, IGroup group, UserProfile authorAdmin, string currentUserKeyUser, bool fromSync)
        {
            string userName = string.Empty;
            group.IsDeletedFromServer = false;

            if ((authorAdmin.KeyUser == currentUserKeyUser) && !fromSync)
            {
                group.Accepted = true;

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    group.CountMessagesNew = 0;
                    // KeyMessage "1" with the current time gives the new group a last message even
                    // before any chat exists.
                    group.DateLastMessage = DateTime.Now;
                    group.StateMessage = string.Empty;
                    group.KeyMessage = "1";
                    (group as Group).StateGroup = 0;

                    // Personal groups show the personal-created text; other normal groups show
                    // GroupCreatedForYou with the lowercased type name.
                    if ((group as Group).IsPersonalGroup)
                    {
                        group.LastMessage = AppResources.GroupPersonalGroupCreated;
                    }
                    else
                    {
                        group.LastMessage = string.Format(AppResources.GroupCreatedForYou, TypeGroupViewModel.GetName(group.IdTypeGroup, string.Empty).ToLower());
                    }
                }
                else if ((group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT) || (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER))
                {
                    group.CountMessagesNew = 0;
                    group.DateLastMessage = DateTime.Now;
                    group.StateMessage = string.Empty;
                    group.KeyMessage = "1";
                    // The invitation text is followed by the full current date and time.
                    group.LastMessage = AppResources.GroupDialog2InvitationSent + " " + DateText.ToTextDateTimeComplete(DateTime.Now);
                }
                else
                {
                    // appointments and simple tasks don't have messages - it is avoiding errors
                    if ((group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK) && fromSync)
                    {
                        var task = group as TaskObj;
                        // The reminder branch needs a reminder task created by someone else,
                        // assigned to the current user, with the admin being the current user.
                        if ((task.TypeWF == TaskTypeWFEnum.Reminder) && (task.CreatedBy != authorAdmin.KeyUser) && (task.AssignedTo == currentUserKeyUser) && (authorAdmin.KeyUser == currentUserKeyUser))
                        {
                            group.KeyMessage = "";
                            group.CountMessagesNew = 0;
                            group.DateLastMessage = null;
                            group.StateMessage = string.Empty;
                            // The creator's profile key is CreatedBy + "_1"; a missing profile
                            // shows "?" in the reminder text.
                            UserProfile profileCreator = ds.DataServiceUserProfile.GetUserProfile(task.CreatedBy + "_1");

                            if (profileCreator != null)
                            {
                                group.LastMessage = string.Format(AppResources.TaskReminderNew, profileCreator.Nickname);
                            }
                            else
                            {
                                group.LastMessage = string.Format(AppResources.TaskReminderNew, "?");
                            }

                            userName = group.LastMessage;
                        }
                    }
                    else
                    {
                        group.CountMessagesNew = 0;
                        group.DateLastMessage = null;
                        group.StateMessage = "";
                        group.KeyMessage = "";
                        group.LastMessage = string.Empty;
                    }
                }
            }
            else
            {
                // Folders are accepted even when another user created them, with no unread
                // messages.
                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    group.Accepted = true;
                    group.CountMessagesNew = 0;
                    group.DateLastMessage = DateTime.Now;
                    group.StateMessage = "";
                    group.KeyMessage = "1";
                    group.LastMessage = string.Empty;
                }
                else if ((group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP) && (group as Group).IsPersonalGroup)
                {
                    group.Accepted = true;
                    group.CountMessagesNew = 0;
                    group.DateLastMessage = DateTime.Now;
                    group.StateMessage = "";
                    group.KeyMessage = "1";
                    group.LastMessage = AppResources.GroupPersonalGroupCreated;
                }
                else
                {
                    // Pending invitation: Accepted false; contacts and normal groups get
                    // KeyMessage "1", one unread and an invitation text.
                    group.Accepted = false;
                    group.StateMessage = string.Empty;

                    if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                    {
                        group.KeyMessage = "1";
                        group.CountMessagesNew = 1;
                        group.DateLastMessage = DateTime.Now;
                        group.LastMessage = AppResources.GroupDialog2Invitation;
                        (group as GroupDialog2).StateGroup = 0;
                    }
                    else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                    {
                        group.KeyMessage = "1";
                        group.CountMessagesNew = 1;
                        group.DateLastMessage = DateTime.Now;
                        group.LastMessage = AppResources.GroupInvitation;
                        (group as Group).StateGroup = 0;
                    }
                    else
                    {
                        // appointments and simple tasks don't have messages - it is avoiding errors
                        group.CountMessagesNew = 1;
                        group.DateLastMessage = null;
                        group.KeyMessage = "";
                        group.LastMessage = string.Empty;
                    }
                }
            }

            return userName;
        }

        /// <summary>
        /// Resets a folder to accepted, with no messages and not deleted from the server.
        /// </summary>
        private static void SetDataLocalFolder(IGroup group)
        {
            group.Accepted = true;
            group.CountMessagesNew = 0;
            group.DateLastMessage = null;
            group.StateMessage = "";
            group.KeyMessage = "";
            group.LastMessage = string.Empty;
            group.IsDeletedFromServer = false;
        }

        /// <summary>
        /// Sets the unread count to 0 in the table for the type and sends UpdateCountMessage only
        /// when rows changed (result &gt; 0), so subscribers are not notified for counts that were
        /// already zero.
        /// </summary>
        public static void SetCountMessages(object sender, IDataService ds, string idTypeGroup, string keyGroup)
        {
            var result = ds.DataServiceMessages.SetCountMessagesNew(keyGroup, TypeGroupViewModel.GetNameTable(idTypeGroup), 0);
            if (result > 0)
            {
                MessagingCenter.Send(sender, SEND_OperationGroupObj, (idTypeGroup, keyGroup, GroupTypeOperation.UpdateCountMessage));
            }
        }

        /// <summary>
        /// Each wrapper sends one GroupTypeOperation on SEND_OperationGroupObj; because sender is
        /// typed object, subscribers must subscribe with sender type object and the (string,
        /// string, GroupTypeOperation) tuple to receive it.
        /// </summary>
        public static void UpdateGroupMessageObj(object sender, string idTypeGroup, string keyGroup)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupObj, (idTypeGroup, keyGroup, GroupTypeOperation.UpdateGroupMessage));
        }

        public static void UpdateGroupCountMessageObj(object sender, string idTypeGroup, string keyGroup)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupObj, (idTypeGroup, keyGroup, GroupTypeOperation.UpdateGroupCountMessage));
        }

        /// <summary>
        /// Sends the same UpdateCountMessage value that SetCountMessages sends, without touching
        /// the database.
        /// </summary>
        public static void UpdateCountMessageObj(object sender, string idTypeGroup, string keyGroup)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupObj, (idTypeGroup, keyGroup, GroupTypeOperation.UpdateCountMessage));
        }

        public static void AddGroupObj(object sender, string idTypeGroup, string keyGroup)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupObj, (idTypeGroup, keyGroup, GroupTypeOperation.Add));
        }

        public static void UpdateGroupObj(object sender, string idTypeGroup, string keyGroup)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupObj, (idTypeGroup, keyGroup, GroupTypeOperation.Update));
        }

        public static void UpdateSawItGroupObj(object sender, string idTypeGroup, string keyGroup)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupObj, (idTypeGroup, keyGroup, GroupTypeOperation.SawIt));
        }

        public static void DeleteGroupObj(object sender, string idTypeGroup, string keyGroup)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupObj, (idTypeGroup, keyGroup, GroupTypeOperation.Delete));
        }

        /// <summary>
        /// Member wrappers send on SEND_OperationGroupMemberObjKeys with the (keyMembers, keyUser,
        /// GroupMemberTypeOperation) tuple and sender type object.
        /// </summary>
        public static void AddGroupMemberObj(object sender, string keyMembers, string keyUser)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupMemberObjKeys, (keyMembers, keyUser, GroupMemberTypeOperation.Add));
        }

        public static void UpdateGroupMemberObj(object sender, string keyMembers, string keyUser)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupMemberObjKeys, (keyMembers, keyUser, GroupMemberTypeOperation.Update));
        }

        public static void DeleteGroupMemberObj(object sender, string keyMembers, string keyUser)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupMemberObjKeys, (keyMembers, keyUser, GroupMemberTypeOperation.Delete));
        }

        public static void UpdateStateGroupMemberObj(object sender, string keyMembers, string keyUser)
        {
            MessagingCenter.Send(sender, SEND_OperationGroupMemberObjKeys, (keyMembers, keyUser, GroupMemberTypeOperation.UpdateState));
        }

        /// <summary>
        /// Builds a GroupOperationsEnum from the group type and the current user's role, shows its
        /// options in an action sheet and dispatches the chosen one. Delete and quit collect image
        /// paths first, remove them only after success, navigate back, broadcast Delete for the
        /// group and for the returned folder and task keys, then sync. Every exception is
        /// swallowed, so a failing operation ends silently.
        /// </summary>
        public static async Task OperationsGroup(IGroup g)
        {
            try
            {
                GroupMember groupMemberToResend = null;

                // A group without a key has no server identity; no menu is shown.
                if (string.IsNullOrEmpty(g.KeyGroup))
                {
                    return;
                }

                GroupOperationsEnum operations;
                string[] options;
                string result;

                if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    // For tasks the user counts as admin when the admin key matches the current
                    // user or no admin key is found.
                    var keyAdmining = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(g.KeyMembers);

                    operations = new GroupOperationsEnum(
                        g.IdTypeGroup,
                        (g as TaskObj).TypeWF.ToString(),
                        keyAdmining == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser || string.IsNullOrEmpty(keyAdmining),
                        false,
                        false,
                        g.Name,
                        !string.IsNullOrEmpty((g as TaskObj).RepeatOriginalKeyGroup),
                        g.IsDeletedFromServer,
                        string.Empty);
                }
                else if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    var folder = g as Folder;

                    // Folders from a contact or a profile have no admin role; only ownership is
                    // checked. Other folders check the admin of their member list.
                    if (folder.IdTypeGroupSource == GroupBaseObj.TYPEGROUP_CONTACT)
                    {
                        operations = new GroupOperationsEnum(
                        folder.IdTypeGroup,
                        string.Empty,
                        false,
                        folder.Owner == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser,
                        false,
                        folder.Name,
                        false,
                        folder.IsDeletedFromServer,
                        folder.IdTypeGroupSource);
                    }
                    else if (folder.IdTypeGroupSource == "Profile")
                    {
                        operations = new GroupOperationsEnum(
                        folder.IdTypeGroup,
                        string.Empty,
                        false,
                        folder.Owner == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser,
                        false,
                        folder.Name,
                        false,
                        folder.IsDeletedFromServer,
                        folder.IdTypeGroupSource);
                    }
                    else
                    {
                        operations = new GroupOperationsEnum(
                        folder.IdTypeGroup,
                        string.Empty,
                        AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(folder.KeyMembers) == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser,
                        folder.Owner == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser,
                        false,
                        folder.Name,
                        false,
                        folder.IsDeletedFromServer,
                        folder.IdTypeGroupSource);
                    }
                }
                else if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    operations = new GroupOperationsEnum(
                        g.IdTypeGroup,
                        (g as Group).TypeGroup.ToString(),
                        AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(g.KeyMembers) == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser,
                        false,
                        (g as Group).IsPersonalGroup,
                        g.Name,
                        false,
                        g.IsDeletedFromServer,
                        string.Empty);
                }
                else if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    operations = new GroupOperationsEnum(
                        "5",
                        string.Empty,
                        false,
                        false,
                        false,
                        g.Name,
                        false,
                        g.IsDeletedFromServer,
                        string.Empty);
                }
                else if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    operations = new GroupOperationsEnum(
                        g.IdTypeGroup,
                        (g as Meeting).TypeGroup.ToString(),
                        AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(g.KeyMembers) == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser,
                        false,
                        false,
                        g.Name,
                        false,
                        g.IsDeletedFromServer,
                        string.Empty);
                }
                else
                {
                    operations = new GroupOperationsEnum(
                        g.IdTypeGroup,
                        string.Empty,
                        AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(g.KeyMembers) == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser,
                        false,
                        false,
                        g.Name,
                        false,
                        g.IsDeletedFromServer,
                        string.Empty);
                }

                if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    operations.StateGroup = (g as Group).StateGroup;
                }
                else if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    operations.StateGroup = (g as GroupDialog2).StateGroup;
                    // For contacts, the first member that has not accepted is kept for the resend
                    // option, which is offered only when such a member exists.
                    var members = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetGroupMembers(g.KeyMembers);
                    groupMemberToResend = members.Where(m => !m.Accepted).FirstOrDefault();
                    operations.Resend = groupMemberToResend != null;
                }

                options = operations.GetOptions();
                result = await DialogService.MessageActionSheetAsync(g.Name, options);

                if (!string.IsNullOrEmpty(result))
                {
                    // GetId maps the chosen localized text back to an operation id; each id is
                    // compared in turn below.
                    var op = operations.GetId(result);

                    if (op == operations.GetChangeAdministratorId())
                    {
                        await ChangeAdmin(AppShellViewModel.DatabaseInstance, g);
                    }
                    else if ((op == operations.GetDeleteGroupId()) || (op == operations.GetQuitGroupId()))
                    {
                        (bool Ok, List<string> ListKeyGroupFolders, List<string> ListKeyGroupTasksToDelete) result2 = (false, null, null);

                        bool onlyAnnexe = false;

                        // Deleting a task in a series with more than one instance asks whether to
                        // delete the whole series or only this task; dismissing the sheet returns
                        // without deleting.
                        if ((op == operations.GetDeleteGroupId()) && (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK))
                        {
                            var task = (g as TaskObj);

                            if (!string.IsNullOrEmpty(task.RepeatOriginalKeyGroup))
                            {
                                var tasksRepeated = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAllTasksRepeat(task.RepeatOriginalKeyGroup);

                                if (tasksRepeated.Count > 1)
                                {
                                    string[] optionsDelete = new string[] { AppResources.TaskRepeatDeleteMain, string.Format(AppResources.TaskRepeatDeleteAnnexe, TaskObj.GetThisTaskText(task.TypeWF)) };
                                    string resultDelete = await DialogService.MessageActionSheetAsync(TaskObj.GetRepetitiveText(task.TypeWF), optionsDelete);

                                    if (string.IsNullOrEmpty(resultDelete))
                                    {
                                        return;
                                    }

                                    if (resultDelete == optionsDelete[0]) // main task
                                    {
                                        // Choosing the series switches g.KeyGroup to the
                                        // original's key, changing the passed object, so the image
                                        // list, deletion and broadcast below target the original.
                                        onlyAnnexe = false;

                                        // Delete all change g.KeyGroup of the main task
                                        g.KeyGroup = task.RepeatOriginalKeyGroup;
                                    }
                                    else if (resultDelete == optionsDelete[1]) // only select task
                                    {
                                        onlyAnnexe = true;
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        // GetImagesGroup reads the group's folders and repetitions from the
                        // database, so the list is collected before the rows are deleted.
                        var listImage = GetImagesGroup(AppShellViewModel.DatabaseInstance, g, onlyAnnexe);

                        if (op == operations.GetDeleteGroupId())
                        {
                            result2 = await DeleteGroup(AppShellViewModel.ServicesRESTInstance, AppShellViewModel.DatabaseInstance, g, onlyAnnexe);
                        }
                        else if (op == operations.GetQuitGroupId())
                        {
                            result2 = await GroupMembersViewModel.QuitGroup(AppShellViewModel.ServicesRESTInstance, AppShellViewModel.DatabaseInstance, g);
                        }

                        if (result2.Ok)
                        {
                            DeleteImages(listImage);

                            await Shell.Current.GoToAsync("..");

                            var groupModel = new GroupNewViewModel();

                            // Broadcasts Delete for the group, then for each returned folder key
                            // with type "4" and each returned task key with type "3".
                            GroupNewViewModel.DeleteGroupObj(groupModel, g.IdTypeGroup, g.KeyGroup);

                            // Folders
                            foreach (var item in result2.ListKeyGroupFolders)
                            {
                                GroupNewViewModel.DeleteGroupObj(groupModel, "4", item);
                            }

                            // Tasks
                            foreach (var item in result2.ListKeyGroupTasksToDelete)
                            {
                                GroupNewViewModel.DeleteGroupObj(groupModel, "3", item);
                            }

                            await AppShellViewModel.ServicesRESTInstance.SyncAllLocalAsync(false);
                        }
                    }
                    else if (op == operations.GetArchiveId())
                    {
                        // ArchiveGroup returns false for types other than normal groups and
                        // contacts; then nothing is navigated or broadcast.
                        if (ArchiveGroup(AppShellViewModel.DatabaseInstance, g, true))
                        {
                            await Shell.Current.GoToAsync("..");

                            GroupNewViewModel.UpdateGroupObj(new GroupNewViewModel(), g.IdTypeGroup, g.KeyGroup);
                        }
                    }
                    else if (op == operations.GetUnarchiveId())
                    {
                        if (ArchiveGroup(AppShellViewModel.DatabaseInstance, g, false))
                        {
                            await Shell.Current.GoToAsync("..");

                            GroupNewViewModel.UpdateGroupObj(new GroupNewViewModel(), g.IdTypeGroup, g.KeyGroup);
                        }
                    }
                    else if (op == operations.GetToOtherTypeTaskId())
                    {
                        await ConvertGroupTo(AppShellViewModel.ServicesRESTInstance, AppShellViewModel.DatabaseInstance, g);
                    }
                    else if (op == operations.GetClearChatId())
                    {
                        await ClearChat(AppShellViewModel.DatabaseInstance, g);
                    }
                    else if (op == operations.GetReSendInvitationId())
                    {
                        var resultSend = await GroupMembersViewModel.ResendInvitation(AppShellViewModel.DatabaseInstance, g, groupMemberToResend);

                        if (resultSend)
                        {
                            await Shell.Current.GoToAsync("..");
                            await AppShellViewModel.ServicesRESTInstance.SyncAllLocalAsync(false);
                        }
                    }
                    else if (op == operations.GetReenterId())
                    {
                        await ReenterGroup(AppShellViewModel.DatabaseInstance, AppShellViewModel.ServicesRESTInstance, g);
                    }
                    else if (op == operations.GetExportImagesId())
                    {
                        ExportImages(g as Folder);
                    }
                    else if (op == operations.GetExportFolderId())
                    {
                        await ExportFolder(g as Folder);
                    }
                    else if (op == operations.GetPrintId())
                    {
                        await GroupFoldersViewModel.PrintFolder(AppShellViewModel.DatabaseInstance, g as Folder);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets StateGroup to 1 (archive) or 0 (unarchive) on the object and in its table. Returns
        /// false without touching the database for null or for types other than normal groups and
        /// contacts.
        /// </summary>
        public static bool ArchiveGroup(IDataService ds, IGroup g, bool archive)
        {
            if (g == null)
            {
                return false;
            }

            int state = 0;

            if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                if (archive)
                {
                    (g as Group).StateGroup = 1;
                    state = 1;
                }
                else
                {
                    (g as Group).StateGroup = 0;
                    state = 0;
                }
            }
            else if (g.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
            {
                if (archive)
                {
                    (g as GroupDialog2).StateGroup = 1;
                    state = 1;
                }
                else
                {
                    (g as GroupDialog2).StateGroup = 0;
                    state = 0;
                }
            }
            else
            {
                return false;
            }

            ds.DataServiceGroups.UpdateGroupStateGroup(
                g.KeyGroup,
                TypeGroupViewModel.GetNameTable(g.IdTypeGroup),
                state);

            return true;
        }

        /// <summary>
        /// Looks the group up by type and key; a missing group yields an empty list instead of an
        /// exception.
        /// </summary>
        public static List<(string, bool)> GetImagesGroup(IDataService ds, string idTypeGroup, string keyGroup, bool onlyAnnexe)
        {
            var group = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);

            if (group == null)
            {
                return new List<(string, bool)>();
            }

            return GetImagesGroup(ds, group, onlyAnnexe);
        }

        /// <summary>
        /// Returns (path, isDirectory) pairs to delete with a group: its photo file for
        /// non-contacts, the directory of each of its folders, the folders of the other tasks in
        /// its series unless onlyAnnexe, and its message image directory; a folder contributes only
        /// its own directory besides the photo. Building folder paths through DirectoryImagesFolder
        /// creates any of those directories that are missing.
        /// </summary>
        public static List<(string, bool)> GetImagesGroup(IDataService ds, IGroup group, bool onlyAnnexe)
        {
            var result = new List<(string, bool)>();

            if ((group.IdTypeGroup != GroupBaseObj.TYPEGROUP_CONTACT) && (!string.IsNullOrEmpty(group.PhotoGroup)))
            {
                result.Add((Path.Combine(GroupNewViewModel.DirectoryImages(), group.PhotoGroup), false));
            }

            if (group.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
            {
                var folders = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetFolders(group.KeyGroup);

                foreach (var folder in folders)
                {
                    result.Add((GroupNewViewModel.DirectoryImagesFolder(folder.KeyGroup), true));
                }

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    var task = group as TaskObj;

                    if (!string.IsNullOrEmpty(task.RepeatOriginalKeyGroup) && (!onlyAnnexe))
                    {
                        var tasksRepeated = ds.DataServiceGroups.GetAllTasksRepeat(task.RepeatOriginalKeyGroup);

                        foreach (var t in tasksRepeated)
                        {
                            if (t.KeyGroup != group.KeyGroup)
                            {
                                var folders2 = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetFolders(t.KeyGroup);

                                foreach (var folder in folders2)
                                {
                                    result.Add((GroupNewViewModel.DirectoryImagesFolder(folder.KeyGroup), true));
                                }
                            }
                        }
                    }
                }

                result.Add((MessageActionsViewModel.DirectoryImagesMessagesGroup(group.KeyGroup), true));
            }
            else
            {
                result.Add((GroupNewViewModel.DirectoryImagesFolder(group.KeyGroup), true));
            }

            return result;
        }

        /// <summary>
        /// Deletes each entry on its own; a failure such as a missing or locked path is ignored so
        /// the remaining entries are still processed.
        /// </summary>
        public static void DeleteImages(List<(string, bool)> list)
        {
            foreach (var item in list)
            {
                if (item.Item2) // folder
                {
                    try
                    {
                        Directory.Delete(item.Item1, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                else // file
                {
                    try
                    {
                        File.Delete(item.Item1);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds the delete operation with the serialized group; callers pass "DELETE", or
        /// "DELETEANNEXE" for a single instance of a series.
        /// </summary>
        public static OperationToSend DeleteGroupOperation(IDataService ds, IGroup group, string typeOperation)
        {
            OperationToSend operationToSend = new OperationToSend()
            {
                JsonOperation = JsonConvert.SerializeObject(group),
                ObjectName = "Groups",
                TypeOperation = typeOperation,
                IdTypeGroup = group.IdTypeGroup,
                KeyMembers = group.KeyMembers,
            };

            operationToSend.SetKey(group.KeyGroup, ds);

            return operationToSend;
        }

        /// <summary>
        /// Refuses personal groups with a message and asks for confirmation for normal groups and
        /// meetings. The server is told only when the group still exists there and is not a
        /// personal folder. One transaction deletes the rows and inserts the operation; phone
        /// alarms and calendar entries are removed after commit. Returns the deleted folder keys
        /// and the other series keys, or (false, null, null) after showing code "73".
        /// </summary>
        public static async Task<(bool Ok, List<string> ListKeyGroupFolders, List<string> ListKeyGroupTasksToDelete)> DeleteGroup(IDataREST dataREST, IDataService ds, IGroup group, bool onlyAnnexe)
        {
            bool transInit = false;
            string typeOperation = "DELETE";

            try
            {
                if ((group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP) && ((group as Group).IsPersonalGroup))
                {
                    DialogService.MessageSimple(group.Name, AppResources.GroupPersonalCantDelete);
                    return (false, null, null);
                }

                if ((group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP) || (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING))
                {
                    if (!await DialogService.MessageQuestionYesNo(group.Name, string.Format(AppResources.GroupDeleteQuestion, group.Name)))
                    {
                        return (false, null, null);
                    }
                }

                if (onlyAnnexe)
                {
                    typeOperation = "DELETEANNEXE";
                }

                OperationToSend operationToSend = null;

                bool sendOp = true;
                bool updateReadAllMessages = true;

                if (group.IsDeletedFromServer)
                {
                    sendOp = false;
                    updateReadAllMessages = false;
                }
                else if ((group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER) && ((group as Folder).IsPersonalGroup)) // FOLDER PERSONAL
                {
                    sendOp = false;
                    updateReadAllMessages = false;
                }

                if (updateReadAllMessages)
                {
                    // Messages are marked read before deletion, while they still exist locally.
                    GroupMessagesViewModel gmvmTemp = new GroupMessagesViewModel(group, null);
                    await gmvmTemp.SendMessagesRead();
                }

                if (sendOp)
                {
                    operationToSend = DeleteGroupOperation(ds, group, typeOperation);
                }

                await ds.TransactionInit();
                transInit = true;

                var resultTrans = DeleteGroupOperationTransaction(ds, group, onlyAnnexe);

                if (operationToSend != null)
                {
                    ds.Insert(operationToSend);
                }

                ds.TransactionCommit();
                transInit = false;

                // Alarm ids gathered during the transaction are removed from the phone only after
                // commit.
                AlarmsViewModel.DeleteAlarmFromPhone(resultTrans.Item4.ToArray());

                await CalendarMainService.DeleteFromCalendar(ds, group, onlyAnnexe, resultTrans.Item3);

                return (true, resultTrans.Item1, resultTrans.Item2);
            }
            catch (Exception)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                    transInit = false;
                }

                DialogService.MessageSimple(group.Name, string.Format(AppResources.ErrorMessage, "73"));
                return (false, null, null);
            }
        }

        /// <summary>
        /// Returns (keys from DeleteIGroup, other series keys, series tasks or null, alarm ids).
        /// Meetings and tasks also delete alarms; other types only rows. Deleting a whole series
        /// iterates every instance, collecting keys and alarm ids, with the passed group excluded
        /// from the second list.
        /// </summary>
        public static (List<string>, List<string>, List<TaskObj>, List<int>) DeleteGroupOperationTransaction(IDataService ds, IGroup group, bool onlyAnnexe)
        {
            // Return: Lists of Group Keys to delete

            var resultList = (List<string>)null;
            var resultList2 = new List<string>(); // list of tasksAnnex Groups within repetion, must update cal and notifications
            var taskObjs = (List<TaskObj>)null;
            var resultList3 = new List<int>();

            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                resultList3 = AlarmsViewModel.DeleteAlarms(ds, group.KeyGroup);
                resultList = ds.DataServiceGroups.DeleteIGroup(group.IdTypeGroup, group.KeyGroup, group.KeyMembers);
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                var task = group as TaskObj;

                if (string.IsNullOrEmpty(task.RepeatOriginalKeyGroup)) // no repeat
                {
                    resultList3 = AlarmsViewModel.DeleteAlarms(ds, group.KeyGroup);
                    resultList = ds.DataServiceGroups.DeleteIGroup(group.IdTypeGroup, group.KeyGroup, group.KeyMembers);
                }
                else
                {
                    if (onlyAnnexe)
                    {
                        resultList3 = AlarmsViewModel.DeleteAlarms(ds, group.KeyGroup);
                        // A single instance passes an empty KeyMembers, unlike every other branch,
                        // which passes the group's own.
                        resultList = ds.DataServiceGroups.DeleteIGroup(group.IdTypeGroup, group.KeyGroup, string.Empty);
                    }
                    else
                    {
                        taskObjs = ds.DataServiceGroups.GetAllTasksRepeat(task.RepeatOriginalKeyGroup);
                        resultList = new List<string>();
                        resultList3 = new List<int>();

                        foreach (var t in taskObjs)
                        {
                            var listTemp = AlarmsViewModel.DeleteAlarms(ds, t.KeyGroup);

                            foreach (var item in ds.DataServiceGroups.DeleteIGroup(t.IdTypeGroup, t.KeyGroup, t.KeyMembers))
                            {
                                resultList.Add(item);
                            }

                            foreach (var item in listTemp)
                            {
                                resultList3.Add(item);
                            }

                            if (group.KeyGroup != t.KeyGroup)
                            {
                                resultList2.Add(t.KeyGroup);
                            }
                        }
                    }
                }
            }
            else
            {
                resultList = ds.DataServiceGroups.DeleteIGroup(group.IdTypeGroup, group.KeyGroup, group.KeyMembers);
            }

            return (resultList, resultList2, taskObjs, resultList3);
        }

        /// <summary>
        /// Stores the group as current in AppShellViewModel, then opens the member selection page;
        /// a navigation failure shows code "74".
        /// </summary>
        public static async Task ChangeAdmin(IDataService ds, IGroup group)
        {
            try
            {
                AppShellViewModel.SetGroup(group.IdTypeGroup, group.KeyGroup, string.Empty);
                await Shell.Current.GoToAsync(nameof(GroupMembersSelectPage));
            }
            catch (Exception)
            {
                DialogService.MessageSimple(group.Name, string.Format(AppResources.ErrorMessage, "74"));
            }
        }

        /// <summary>
        /// Switches an appointment to a simple task or back; non-tasks and other task types return
        /// without change.
        /// </summary>
        public static async Task ConvertGroupTo(IDataREST dataREST, IDataService ds, IGroup group)
        {
            var task = group as TaskObj;
            if (task == null)
            {
                return;
            }

            TaskTypeWFEnum typeWF = TaskTypeWFEnum.SimpleTask;

            if (task.TypeWF == TaskTypeWFEnum.Appointment)
            {
                typeWF = TaskTypeWFEnum.SimpleTask;
            }
            else if (task.TypeWF == TaskTypeWFEnum.SimpleTask)
            {
                typeWF = TaskTypeWFEnum.Appointment;
            }
            else
            {
                return;
            }

            await TaskEditionViewModel.ConvetToOtherTask(dataREST, ds, task.KeyGroup, typeWF);
        }

        /// <summary>
        /// Delete all messages and message files of the group
        /// </summary>
        private static async Task ClearChat(IDataService ds, IGroup group)
        {
            if (!await DialogService.MessageQuestionYesNo(group.Name, AppResources.MessagesClearQuestion))
            {
                return;
            }

            // Messages are deleted before the image directory; a failure removing files is
            // ignored, and the "ClearChat" message with the group key is sent either way.
            ds.DataServiceMessages.DeleteMessages(group.KeyGroup);

            try
            {
                Directory.Delete(MessageActionsViewModel.DirectoryImagesMessagesGroup(group.KeyGroup), true);
            }
            catch (Exception)
            {
            }

            MessagingCenter.Send<object, string>(new GroupNewViewModel(), "ClearChat", group.KeyGroup);
        }

        /// <summary>
        /// Publishes again on the server a group marked deleted there. It clears the flag, resets
        /// state, builds a POST under the original key, re-invites non-admin members as pending
        /// unless it is a folder, and adds series annexes and a POST per folder. One transaction
        /// updates rows and inserts operations; then it navigates, opens the group, broadcasts,
        /// syncs and confirms. Errors roll back and return code "97".
        /// </summary>
        public static async Task<string> ReenterGroup(IDataService ds, IDataREST dataREST, IGroup grLocal)
        {
            bool transInit = false;
            string keyGroupOriginal = string.Empty;
            List<TaskObj> annexeds = null;
            List<OperationToSend> operationToSends = new List<OperationToSend>();
            string keyGroupParent = string.Empty;

            try
            {
                grLocal.IsDeletedFromServer = false;

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    (grLocal as Group).StateGroup = 0;
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    var meeting = grLocal as Meeting;
                    // Meetings and tasks get WhenIsWasArchived set to now; a meeting also passes
                    // its parent key to the payload.
                    meeting.WhenIsWasArchived = DateTime.Now;
                    keyGroupParent = meeting.KeyGroupParent;
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    var task = grLocal as TaskObj;
                    task.WhenIsWasArchived = DateTime.Now;
                }

                OperationToSend operationToSend = new OperationToSend()
                {
                    JsonOperation = string.Empty,
                    ObjectName = "Groups",
                    TypeOperation = "POST",
                    IdTypeGroup = grLocal.IdTypeGroup,
                };

                // SetKey uses the instance key, set before the key swap below.
                operationToSend.SetKey(grLocal.KeyGroup, ds);

                // The instance key is saved and replaced by the original's key only while the
                // payload is serialized; it is restored right after.
                keyGroupOriginal = grLocal.KeyGroup;
                grLocal.KeyGroup = TaskObjRepeat.GetKeyGroupOriginal(grLocal.KeyGroup);

                ZaltaZo.Common.Group groupToSend = new ZaltaZo.Common.Group()
                {
                    JsonGroup = JsonConvert.SerializeObject(grLocal),
                    KeyGroup = grLocal.KeyGroup,
                    KeyMembers = grLocal.KeyMembers,
                    MainAdmin = null,
                    MessageError = string.Empty,
                    Members = new List<Common.Member>(),
                    Name = grLocal.Name,
                    Next = 0,
                    IdTypeGroup = grLocal.IdTypeGroup,
                    IsDistributionProfile = false,
                    Annexeds = null,
                    TypeOperation = "POST",
                    KeyUsers = string.Empty,
                    OnlyAdminCanWrite = grLocal.OnlyAdminCanWrite,
                    MembershipListIsPrivate = grLocal.MembershipListIsPrivate,
                    NeedAcceptance = grLocal.NeedAcceptance,
                    IsPublic = grLocal.IsPublic,
                    KeyMembersParent = keyGroupParent,
                };

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    groupToSend.ThemeSearch = (grLocal as Group).Themes;
                }

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    var folder = grLocal as Folder;

                    // Collects the ItemSource file names of the folder's image, audio and document
                    // items, comma-separated, and merges them into the PhotoGroup sent to the server.
                    string imagesGroup = string.Empty;

                    if (!string.IsNullOrEmpty(folder.JsonItems))
                    {
                        var items = JsonConvert.DeserializeObject<List<FolderItem>>(folder.JsonItems);
                        string union = string.Empty;

                        foreach (var item in items)
                        {
                            if (item.HasFileContent())
                            {
                                if (!string.IsNullOrEmpty(item.ItemSource))
                                {
                                    imagesGroup = imagesGroup + union + item.ItemSource;
                                    union = ",";
                                }
                            }
                        }
                    }

                    // The folder's PhotoGroup comes from FolderGetPhotoGroupToServer; the removed
                    // name it reports is discarded.
                    groupToSend.PhotoGroup = ds.DataServiceGroups.FolderGetPhotoGroupToServer(folder.KeyGroup, imagesGroup, out _);
                }
                else
                {
                    groupToSend.PhotoGroup = Path.GetFileName(grLocal.PhotoGroup);
                }

                // Restored so the local update, member lookup and navigation use the instance key.
                grLocal.KeyGroup = keyGroupOriginal;
                List<GroupMember> members = ds.DataServiceGroups.GetGroupMembers(grLocal.KeyMembers);
                List<Folder> folders;

                foreach (var member in members)
                {
                    if (!member.IsAdmin)
                    {
                        // Non-admin members are reset to the user's default profile, the user key
                        // with the "_1" suffix.
                        var keyUser = UserProfile.GetKeyUser(member.KeyUserProfile);
                        member.KeyUserProfile = keyUser + "_1";

                        if (grLocal.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER) // FOLDER IS NOT IMPORTED
                        {
                            member.Accepted = false;
                            member.StateAccepted = "1"; // waiting
                        }
                    }

                    Common.Member groupMemberToSend = new Common.Member()
                    {
                        JsonGroupMember = JsonConvert.SerializeObject(member),
                        KeyUser = member.KeyUser,
                        KeyUserProfile = member.KeyUserProfile,
                        Accepted = member.Accepted,
                        IsAdmin = member.IsAdmin,
                    };

                    groupToSend.Members.Add(groupMemberToSend);

                    if (member.IsAdmin)
                    {
                        groupToSend.KeyUserProfileAdmin = member.KeyUserProfile;
                    }
                }

                // For a series, the annexes list every instance including the original, and the
                // folders of every instance are collected.
                if ((grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK) && (!string.IsNullOrEmpty((grLocal as TaskObj).RepeatOriginalKeyGroup))) // Annexeds Repetitions
                {
                    folders = new List<Folder>();

                    groupToSend.Annexeds = new List<GroupAnnexed>();

                    annexeds = ds.DataServiceGroups.GetAllTasksRepeat((grLocal as TaskObj).RepeatOriginalKeyGroup);

                    foreach (var item in annexeds)
                    {
                        Common.GroupAnnexed annexedsOriginal = new Common.GroupAnnexed();
                        annexedsOriginal.KeyGroupAnnexed = item.KeyGroup;
                        annexedsOriginal.JsonGroup = TaskObjRepeat.GetJsonTaskRepeat(item);
                        groupToSend.Annexeds.Add(annexedsOriginal);

                        foreach (var folderTemp in ds.DataServiceGroups.GetFolders(item.KeyGroup))
                        {
                            folders.Add(folderTemp);
                        }
                    }
                }
                else
                {
                    // Folders are gathered for non-folder groups; a folder brings no subfolders.
                    if (grLocal.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                    {
                        // Folders
                        folders = ds.DataServiceGroups.GetFolders(grLocal.KeyGroup);
                    }
                    else
                    {
                        folders = new List<Folder>();
                    }
                }

                operationToSend.JsonOperation = JsonConvert.SerializeObject(groupToSend);
                operationToSends.Add(operationToSend);

                foreach (var folder in folders)
                {
                    // Collects the ItemSource file names of the folder's image, audio and document
                    // items, comma-separated, and merges them into the PhotoGroup sent to the server.
                    string imagesGroup = string.Empty;

                    if (!string.IsNullOrEmpty(folder.JsonItems))
                    {
                        var items = JsonConvert.DeserializeObject<List<FolderItem>>(folder.JsonItems);
                        string union = string.Empty;

                        foreach (var item in items)
                        {
                            if (item.HasFileContent())
                            {
                                if (!string.IsNullOrEmpty(item.ItemSource))
                                {
                                    imagesGroup = imagesGroup + union + item.ItemSource;
                                    union = ",";
                                }
                            }
                        }
                    }

                    // Each folder payload takes its membership settings from the re-entered group,
                    // not from the folder row.
                    var groupToSend2 = new ZaltaZo.Common.Group()
                    {
                        JsonGroup = JsonConvert.SerializeObject(folder),
                        KeyGroup = folder.KeyGroup,
                        KeyMembers = folder.KeyMembers,
                        MainAdmin = null,
                        MessageError = string.Empty,
                        Members = null,
                        Name = folder.Name,
                        Next = 0,
                        PhotoGroup = ds.DataServiceGroups.FolderGetPhotoGroupToServer(folder.KeyGroup, imagesGroup, out _),
                        IdTypeGroup = folder.IdTypeGroup,
                        Annexeds = null,
                        TypeOperation = "POST",
                        KeyUsers = string.Empty,
                        OnlyAdminCanWrite = grLocal.OnlyAdminCanWrite,
                        MembershipListIsPrivate = grLocal.MembershipListIsPrivate,
                        NeedAcceptance = grLocal.NeedAcceptance,
                        IsPublic = grLocal.IsPublic,
                    };

                    groupToSend2.IsDistributionProfile = folder.IdTypeGroupSource == "Profile";

                    if (groupToSend2.IsDistributionProfile)
                    {
                        groupToSend2.KeyUserProfileAdmin = folder.KeyGroupSource; // my profile
                    }
                    else
                    {
                        groupToSend2.KeyUserProfileAdmin = ds.DataServiceGroups.GetAdminKeyUserProfile(folder.KeyMembers);
                    }

                    var operationToSend2 = new OperationToSend()
                    {
                        JsonOperation = JsonConvert.SerializeObject(groupToSend2),
                        ObjectName = "Groups",
                        TypeOperation = "POST",
                        IdTypeGroup = folder.IdTypeGroup,
                    };

                    operationToSend2.SetKey(folder.KeyGroup, ds);
                    operationToSends.Add(operationToSend2);
                }

                await ds.TransactionInit();
                transInit = true;

                // Updated with the restored instance key and cleared deletion flag.
                ds.Update(grLocal);

                foreach (var member in members)
                {
                    if (!member.IsAdmin)
                    {
                        ds.DataServiceGroups.UpdateGroupMember(member);
                    }
                }

                if (annexeds != null)
                {
                    foreach (var task in annexeds)
                    {
                        // Other series instances are undeleted too; grLocal was already updated
                        // above.
                        if (task.KeyGroup != grLocal.KeyGroup)
                        {
                            task.IsDeletedFromServer = false;
                            ds.Update(task);
                        }
                    }
                }

                if (folders != null)
                {
                    foreach (var folder in folders)
                    {
                        folder.IsDeletedFromServer = false;
                        ds.Update(folder);
                    }
                }

                foreach (var item in operationToSends)
                {
                    ds.Insert(item);
                }

                ds.TransactionCommit();
                transInit = false;

                // Navigation back happens only after commit; then the group opens through the view
                // model for its type.
                await Shell.Current.GoToAsync("..");

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    await GroupsViewModel.SelectedItemAction(grLocal as Group);
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    await GroupDialog2sViewModel.SelectedItemAction(grLocal as GroupDialog2);
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    await MeetingsViewModel.SelectedItemActionMeeting(grLocal as Meeting);
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    await TasksViewModel.SelectedItemActionTaskObj(grLocal as TaskObj);
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    await GroupFoldersViewModel.SelectedItemActionFolder(grLocal as Folder);
                }

                GroupNewViewModel.UpdateGroupObj(new GroupNewViewModel(), grLocal.IdTypeGroup, grLocal.KeyGroup);

                if (annexeds != null)
                {
                    foreach (var task in annexeds)
                    {
                        if (task.KeyGroup != grLocal.KeyGroup)
                        {
                            GroupNewViewModel.UpdateGroupObj(new GroupNewViewModel(), task.IdTypeGroup, task.KeyGroup);
                        }
                    }
                }

                // Ok - sync
                await dataREST.SyncAllLocalAsync(false);

                // The confirmation appears only after the sync call has finished.
                DialogService.MessageSimple("Pelican", AppResources.GroupReenterOK);

                return string.Empty;
            }
            catch (Exception)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                }

                return string.Format(AppResources.ErrorMessage, "97");
            }
        }

        /// <summary>
        /// Saves each image item of a folder to the device gallery: Android reads the bytes and
        /// saves them as "&lt;key&gt;_&lt;ItemSource&gt;" with the extension after the last dot,
        /// iOS passes the path. Non-image items are skipped, a missing media service returns
        /// silently, and any error shows code "100".
        /// </summary>
        public static void ExportImages(Folder folder)
        {
            if (folder == null)
            {
                return;
            }

            try
            {
                IMediaService mediaImplementation = MediaService.MediaImplementation;

                if (mediaImplementation == null)
                {
                    return;
                }

                var folderItems = JsonConvert.DeserializeObject<List<FolderItem>>(folder.JsonItems);

                foreach (var item in folderItems)
                {
                    if (item.TypeItem == FolderItemEnum.GetFolderItemImageId())
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            item.ItemSourceLocal = Path.Combine(DirectoryImagesFolder(folder.KeyGroup), item.ItemSource);
                            byte[] imageAsBytes = File.ReadAllBytes(item.ItemSourceLocal);

                            int pos = item.ItemSource.LastIndexOf('.');

                            // A name whose only dot is at index 0, or that has no dot, is not
                            // saved; "3.jpg" gives extension "jpg".
                            if (pos > 0)
                            {
                                string ext = item.ItemSource.Substring(pos + 1);

                                mediaImplementation.SavePicture(folder.KeyGroup + "_" + item.ItemSource, ext, imageAsBytes);
                            }
                        }
                        else if (Device.RuntimePlatform == Device.iOS)
                        {
                            item.ItemSourceLocal = Path.Combine(DirectoryImagesFolder(folder.KeyGroup), item.ItemSource);
                            mediaImplementation.SavePicture2(item.ItemSourceLocal);
                        }
                    }
                }

                DialogService.MessageSimple(folder.Name, AppResources.FolderExportImagesMessage);
            }
            catch (Exception)
            {
                DialogService.MessageSimple(folder.Name, string.Format(AppResources.ErrorMessage, "100"));
            }
        }

        /// <summary>
        /// Single-image export with the same platform split; on Android the file name is used as
        /// is, and the error code is "100".
        /// </summary>
        public static void ExportImage(string imageSourceLocal)
        {
            if (string.IsNullOrEmpty(imageSourceLocal))
            {
                return;
            }

            try
            {
                IMediaService mediaImplementation = MediaService.MediaImplementation;

                if (mediaImplementation == null)
                {
                    return;
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    byte[] imageAsBytes = File.ReadAllBytes(imageSourceLocal);

                    int pos = imageSourceLocal.LastIndexOf('.');

                    if (pos > 0)
                    {
                        string ext = imageSourceLocal.Substring(pos + 1);

                        mediaImplementation.SavePicture(Path.GetFileName(imageSourceLocal), ext, imageAsBytes);
                    }

                    DialogService.MessageSimple("Pelican", AppResources.FolderExportImagesMessage);
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    mediaImplementation.SavePicture2(imageSourceLocal);
                    DialogService.MessageSimple("Pelican", AppResources.FolderExportImageMessage);
                }
            }
            catch (Exception)
            {
                DialogService.MessageSimple("Pelican", string.Format(AppResources.ErrorMessage, "100"));
            }
        }

        /// <summary>
        /// Stores the folder as current with parameter "3" and opens the selection page; a failure
        /// shows code "108".
        /// </summary>
        public static async Task ExportFolder(Folder folder)
        {
            try
            {
                AppShellViewModel.SetGroup(folder.IdTypeGroup, folder.KeyGroup, string.Empty);
                AppShellViewModel.SetParameterTxt("3");
                await Shell.Current.GoToAsync(nameof(IGroupSelectPage));
            }
            catch (Exception)
            {
                DialogService.MessageSimple(folder.Name, string.Format(AppResources.ErrorMessage, "108"));
            }
        }

        /// <summary>
        /// Return: select option / cancel
        /// </summary>
        /// <param name="listFolderItem">folder items to copy</param>
        /// <param name="listMessages">messages to copy when listFolderItem is null</param>
        public static async Task<string> CopyListFolderItems(List<FolderItem> listFolderItem, List<Message> listMessages, string idTypeGroup, string keyGroup)
        {
            try
            {
                string[] options = new string[] { AppResources.Groups, AppResources.Folders };
                string result = await DialogService.MessageActionSheetAsync(AppResources.FolderExport, options);

                if (string.IsNullOrEmpty(result))
                {
                    GroupNewViewModel.CleanDirectoryAppGroup();
                    return string.Empty;
                }
                else if (result == AppResources.Groups) // groups or task
                {
                    AppShellViewModel.SetParameterTxt("2");
                    AppShellViewModel.SetGroup(idTypeGroup, keyGroup, string.Empty);
                    if (listFolderItem != null)
                    {
                        AppShellViewModel.SetParameterObject(listFolderItem);
                    }

                    await Shell.Current.GoToAsync(nameof(IGroupSelectPage));
                }
                else if (result == AppResources.Folders) // new folder
                {
                    List<FolderItem> folderItems;
                    if (listFolderItem == null)
                    {
                        folderItems = new List<FolderItem>();

                        foreach (var item in listMessages)
                        {
                            FolderItem folderItem = new FolderItem()
                            {
                                OrderItem = 0, // not used to folderItemSave
                                ItemSourceLocal = string.Empty,
                            };

                            if (item.TypeMessage == MessageEnum.Text)
                            {
                                folderItem.TypeItem = FolderItemEnum.GetFolderItemTextId();
                                folderItem.ItemSource = item.Body;
                            }
                            else if (item.TypeMessage == MessageEnum.Document)
                            {
                                folderItem.TypeItem = FolderItemEnum.GetFolderItemDocumentId();
                                folderItem.ItemSource = string.Empty;
                                folderItem.ItemSourceLocal = item.ImageSourceLocal;
                                folderItem.ItemSourceComplement = item.Body;
                            }
                            else if (item.TypeMessage == MessageEnum.Audio)
                            {
                                folderItem.TypeItem = FolderItemEnum.GetFolderItemAudioId();
                                folderItem.ItemSource = string.Empty;
                                folderItem.ItemSourceLocal = item.ImageSourceLocal;
                                folderItem.ItemSourceComplement = item.VideoSource;
                            }
                            else if (item.TypeMessage == MessageEnum.Image)
                            {
                                folderItem.TypeItem = FolderItemEnum.GetFolderItemImageId();
                                folderItem.ItemSource = string.Empty;
                                folderItem.ItemSourceLocal = item.ImageSourceLocal;
                                folderItem.ItemSourceComplement = string.Empty;
                            }
                            else if (item.TypeMessage == MessageEnum.Location)
                            {
                                folderItem.TypeItem = FolderItemEnum.GetFolderItemLocationId();
                                folderItem.ItemSource = item.Body;
                                folderItem.ItemSourceLocal = string.Empty;
                                folderItem.ItemSourceComplement = item.VideoSource;
                            }
                            else
                            {
                                // One unsupported message aborts the whole conversion before any
                                // navigation.
                                throw (new Exception("Type not defined"));
                            }

                            folderItems.Add(folderItem);
                        }
                    }
                    else
                    {
                        folderItems = listFolderItem;
                    }

                    // The current group is cleared so the selection page starts without a group,
                    // with the items passed and parameter "4".
                    AppShellViewModel.SetGroup(string.Empty, string.Empty, string.Empty);
                    AppShellViewModel.SetParameterObject(folderItems);
                    AppShellViewModel.SetParameterTxt("4");
                    await Shell.Current.GoToAsync(nameof(IGroupSelectPage));
                }

                return result;
            }
            catch (Exception)
            {
                DialogService.MessageSimple("Pelican", string.Format(AppResources.ErrorMessage, "108"));
                GroupNewViewModel.CleanDirectoryAppGroup();
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the target path in the phone file system after deleting any existing file there;
        /// empty when no directory is available.
        /// </summary>
        public static async Task<string> GetDirExportFileSystem(string fileNameToExport)
        {
            string pathDir = await MediaService.GetFileSystemPhone();
            if (string.IsNullOrEmpty(pathDir))
            {
                return string.Empty;
            }

            string fileNameToSave = Path.Combine(pathDir, fileNameToExport);
            if (File.Exists(fileNameToSave))
            {
                File.Delete(fileNameToSave); // delete if it already exists
            }

            return fileNameToSave;
        }

        /// <summary>
        /// Wraps one new item for the selection page: a text item needs non-empty text, otherwise
        /// the iOS shared directory is cleaned and it returns; other items carry the local path,
        /// and documents also their file name. It passes parameter "15" and no current group.
        /// </summary>
        public static async Task SendNewItem(int typeItem, string imageOrDocPath, string text)
        {
            FolderItem folderItem = new FolderItem()
            {
                TypeItem = typeItem,
                OrderItem = 0, // not used to folderItemSave
                ItemSourceLocal = string.Empty,
            };

            if (typeItem == FolderItemEnum.GetFolderItemTextId())
            {
                if (string.IsNullOrEmpty(text))
                {
                    GroupNewViewModel.CleanDirectoryAppGroup();
                    return;
                }

                folderItem.ItemSource = text;
            }
            else
            {
                folderItem.ItemSource = string.Empty;
                folderItem.ItemSourceLocal = imageOrDocPath;

                if (typeItem == FolderItemEnum.GetFolderItemDocumentId())
                {
                    folderItem.ItemSourceComplement = Path.GetFileName(imageOrDocPath);
                }
            }

            var folderItems = new List<FolderItem>
            {
                folderItem
            };

            AppShellViewModel.SetParameterTxt("15");
            AppShellViewModel.SetGroup(string.Empty, string.Empty, string.Empty);
            if (folderItems != null)
            {
                AppShellViewModel.SetParameterObject(folderItems);
            }

            await Shell.Current.GoToAsync(nameof(IGroupSelectPage));
        }

        /// <summary>
        /// Only on iOS and with APPGROUPPATH set: deletes files in that directory whose name equals
        /// the fixed text file name or starts with either fixed prefix, keeps every other file, and
        /// ignores all errors.
        /// </summary>
        public static void CleanDirectoryAppGroup()
        {
            try
            {
                if (Device.RuntimePlatform != Device.iOS)
                {
                    return;
                }

                if (string.IsNullOrEmpty(APPGROUPPATH))
                {
                    return;
                }

                var files = Directory.GetFiles(APPGROUPPATH);

                foreach (var file in files)
                {
                    var nameFile = Path.GetFileName(file);

                    if (nameFile == "PelicanTextFile.txt")
                    {
                        File.Delete(file);
                    }
                    else if ((nameFile.Length > 19) && (nameFile.Substring(0, 19) == "PelicanDocumentX476"))
                    {
                        File.Delete(file);
                    }
                    else if ((nameFile.Length > 16) && (nameFile.Substring(0, 16) == "PelicanImageX476"))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                var text = ex.Message;
            }
        }
    }
}
