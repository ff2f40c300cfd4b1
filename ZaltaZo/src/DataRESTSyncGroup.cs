/*
 * Applies group operations received from the server (create, update, delete, images, annexes) to
 * the local store in three phases that share per-operation state keyed by an index `ind`.
 * ProcessOperationGroup1Async deserializes the JSON for the group type, keeps the group under
 * `ind`, downloads images and touches the device calendar. ProcessOperationGroup2Async writes to
 * the database, records which action `ind` needs and queues messages and things to delete.
 * ProcessOperationGroup3Async then refreshes in-memory objects, commits queued messages and
 * removes images, folders, repeated tasks and phone alarms. UpdateGroupsState separately advances
 * meeting and task states and archives groups.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZaltaZo
{
    /// <summary>
    /// Métodos para procesar los grupos
    /// </summary>
    public class DataRESTSyncGroup
    {
        /// <summary>
        /// Action chosen in phase 2 and read in phase 3; implicit numbering gives UpdateGroup = 1,
        /// AddGroup = 2, DeleteGroup = 3.
        /// </summary>
        public enum ActionSyncGroup { UpdateGroup = 1, AddGroup, DeleteGroup };
        /// <summary>
        /// Data service set once in the constructor and used for every read, write, transaction and
        /// message step in this class.
        /// </summary>
        private IDataService _database;

        /// <summary>
        /// Group per operation index, filled in phase 1, replaced in phase 2 for repeated tasks,
        /// and read in phase 3. Because entries are added with Add, using the same index twice
        /// before InitProcess throws ArgumentException.
        /// </summary>
        private Dictionary<int, IGroup> _listGroupsToProcess = new Dictionary<int, IGroup>();
        /// <summary>
        /// Phase 3 only acts on indexes that have an entry here, so an operation that phase 2
        /// skipped does nothing in phase 3.
        /// </summary>
        private Dictionary<int, ActionSyncGroup> _listGroupAction = new Dictionary<int, ActionSyncGroup>();

        /// <summary>
        /// Result of AddMessageStep1 per index, kept only when its string is non-empty; phase 3
        /// passes both parts to AddMessageStep2 to finish the message.
        /// </summary>
        private Dictionary<int, (string, bool)> _listMessages = new Dictionary<int, (string, bool)>();
        /// <summary>
        /// Image list per index, gathered in phase 1 for deletions made by another install and
        /// deleted in phase 3 after the group object is removed.
        /// </summary>
        private Dictionary<int, List<(string, bool)>> _listImagesToDelete = new Dictionary<int, List<(string, bool)>>();
        /// <summary>
        /// Folder keys returned by DeleteGroupOperationTransaction; phase 3 removes each one as
        /// type "4".
        /// </summary>
        private Dictionary<int, List<string>> _listFoldersToDelete = new Dictionary<int, List<string>>();
        /// <summary>
        /// Keys of repeated tasks returned by DeleteGroupOperationTransaction; phase 3 removes each
        /// as type "3", except the key of the deleted group itself.
        /// </summary>
        private Dictionary<int, List<string>> _listTaskRepeat = new Dictionary<int, List<string>>();
        /// <summary>
        /// Phone notification ids returned by DeleteGroupOperationTransaction, cancelled in phase 3
        /// through AlarmsViewModel.DeleteAlarmFromPhone.
        /// </summary>
        private Dictionary<int, List<int>> _listNotificationsToDelete = new Dictionary<int, List<int>>();

        public DataRESTSyncGroup(IDataService database)
        {
            _database = database;
        }

        /// <summary>
        /// Empties all seven per-index dictionaries; it must run between batches, because every
        /// dictionary is filled with Add and a reused index would throw.
        /// </summary>
        public void InitProcess()
        {
            _listGroupsToProcess.Clear();
            _listGroupAction.Clear();
            _listMessages.Clear();
            _listImagesToDelete.Clear();
            _listFoldersToDelete.Clear();
            _listTaskRepeat.Clear();
            _listNotificationsToDelete.Clear();
        }

        /// <summary>
        /// Phase 1: picks the concrete type from IdTypeGroup, deserializes JsonOperation into it,
        /// stores it under `ind`, then runs file and calendar work for TypeOperation. It returns an
        /// empty string except for POST. Example: a POST task with CreatedBy "a", FinishedBy "b",
        /// AssignedTo "c" and KeyUserProfileAdmin "d" returns "a_1,b_1,c_1,d".
        /// </summary>
        public async Task<string> ProcessOperationGroup1Async(Operation item, int ind)
        {
            // Only the folder branch sets this; it is passed to both image downloads.
            string jsonItems = string.Empty;
            IGroup group;
            //Punto de partida
            if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                // A normal group flagged IsPersonalGroup is written to the database already in
                // phase 1. If a stored copy exists, it is updated with firstTime true, so
                // UpdateGroup queues no change message; otherwise it is inserted.
                group = JsonConvert.DeserializeObject<Group>(item.JsonOperation);
                _listGroupsToProcess.Add(ind, group);
                var i = group as Group;
                if (i != null && i.IsPersonalGroup)
                {
                    //Actualizar el grupo Personal
                    var grpi = _database.DataServiceGroups.GetIGroup(group.IdTypeGroup, group.KeyGroup);
                    if (grpi != null)
                    {
                        //Actualizar la versión anterior del grupo
                        UpdateGroup(i, true, ind);
                    }
                    else
                    {
                        _database.Insert(i);
                    }
                }
            }
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                // Meetings, tasks, folders and contacts only deserialize and store here; their
                // database writes happen in phase 2.
                group = JsonConvert.DeserializeObject<Meeting>(item.JsonOperation);
                _listGroupsToProcess.Add(ind, group);
            }
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                group = JsonConvert.DeserializeObject<TaskObj>(item.JsonOperation);
                _listGroupsToProcess.Add(ind, group);
            }
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
            {
                group = JsonConvert.DeserializeObject<Folder>(item.JsonOperation);
                // The folder's JsonItems travels with the image download below.
                jsonItems = ((Folder)group).JsonItems;
                _listGroupsToProcess.Add(ind, group);
            }
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
            {
                group = JsonConvert.DeserializeObject<GroupDialog2>(item.JsonOperation);
                _listGroupsToProcess.Add(ind, group);
            }
            else if (item.IdTypeGroup == "3_1")
            {
                // A "3_1" operation carries a TaskObjRepeat. The stored type "3" task is looked up
                // under the key from GetKeyGroupOriginal and the repeat data is copied onto it. If
                // no such task exists, nothing is stored for `ind`, so phase 2 returns at once for
                // this index.
                var tobj = JsonConvert.DeserializeObject<TaskObjRepeat>(item.JsonOperation);
                var othertasks = TaskObjRepeat.GetKeyGroupOriginal(tobj.KeyGroup); //el valor anterior original del grupo si se ha repetido
                group = _database.DataServiceGroups.GetIGroup("3", othertasks);
                if (group != null)
                {
                    TaskObjRepeat.CopyToTaskObj(tobj, group as TaskObj);
                    _listGroupsToProcess.Add(ind, group);
                }
            }
            else
            {
                // An unknown type shows a dialog and then throws, so nothing is stored for `ind`
                // and the caller sees the exception.
                DialogService.MessageSimple("SyncGroup", "Al grupo le falta el id de tipo de grupo");
                throw new Exception("Al grupo le falta el id de tipo de grupo");
            }

            // Each TypeOperation branch below returns; only POST returns a non-empty value, and an
            // unlisted operation falls through to an empty string.
            if (item.TypeOperation == "PUTIMAGE")
            {
                // For a "3_1" operation with no stored original, group is null here, so the
                // download is skipped, as are the calendar checks below.
                if (group != null)
                {
                    // Unlike POST, PUTIMAGE downloads even when PhotoGroup is empty, and it passes
                    // false as the fourth argument. Decompress then acts only on folder zip files.
                    await GroupNewViewModel.DownloadImageAsync(group.IdTypeGroup, group.KeyGroup, group.PhotoGroup, false, jsonItems);
                    Decompress(group);
                }
                if (_database.Settings.UpdateLocalCalendar && group != null)
                {
                    // When the user setting UpdateLocalCalendar is on, the device calendar entry
                    // for the group is refreshed; null is passed as the second argument.
                    await CalendarMainService.UpdateInCalendar(_database, null, group);
                }
                return string.Empty;
            }
            else if (item.TypeOperation == "PUT" || item.TypeOperation == "PUTANNEXE")
            {
                // PUT and PUTANNEXE need no file work here; their data is saved in phase 2.
                if (_database.Settings.UpdateLocalCalendar && group != null)
                {
                    await CalendarMainService.UpdateInCalendar(_database, null, group);
                }
                return string.Empty;
            }
            else if (item.TypeOperation == "POST")
            {
                // POST downloads only when the group names a photo, passing true instead of the
                // false used by PUTIMAGE.
                if (group != null && !string.IsNullOrEmpty(group.PhotoGroup))
                {
                    await GroupNewViewModel.DownloadImageAsync(group.IdTypeGroup, group.KeyGroup, group.PhotoGroup, true, jsonItems);
                    Decompress(group);
                }
                // For tasks the result joins CreatedBy, FinishedBy and AssignedTo, each suffixed
                // "_1", with the operation's KeyUserProfileAdmin; other types return
                // KeyUserProfileAdmin alone.
                if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    var task = group as TaskObj;
                    return task.CreatedBy + "_1," +
                        task.FinishedBy + "_1," +
                        task.AssignedTo + "_1," +
                        item.KeyUserProfileAdmin;
                }
                return item.KeyUserProfileAdmin;
            }
            else if (item.TypeOperation == "POSTANNEXE")
            {
                // The lookup runs in phase 1, before phase 2 inserts the annex, so a calendar
                // entry is added only for an annex not yet stored locally.
                if (_database.Settings.UpdateLocalCalendar && group != null)
                {
                    var exists = _database.DataServiceGroups.GetIGroup(group.IdTypeGroup, group.KeyGroup);
                    if (exists == null)
                    {
                        await CalendarMainService.AddToCalendar(_database, group);
                    }
                }
                return string.Empty;
            }
            else if (item.TypeOperation == "DELETE" || item.TypeOperation == "DELETEANNEXE" || item.TypeOperation == "DELETEUSER")
            {
                // Deletions whose Author equals this install's CodeInstall are skipped here and in
                // phase 2, so they leave no images, calendar changes or actions.
                if (item.Author != _database.CurrentUser.CodeInstall)
                {
                    if (group != null)
                    {
                        // Image names are collected in phase 1, before phase 2 runs
                        // DeleteGroupOperationTransaction; the files themselves are removed in
                        // phase 3.
                        _listImagesToDelete.Add(ind, GroupNewViewModel.GetImagesGroup(_database, item.IdTypeGroup, group.KeyGroup, item.TypeOperation == "DELETEANNEXE"));
                    }
                    if (_database.Settings.UpdateLocalCalendar && group != null)
                    {
                        var isAnnexe = item.TypeOperation == "DELETEANNEXE";
                        // DELETEANNEXE is passed as the annex flag; DELETE and DELETEUSER pass
                        // false.
                        await CalendarMainService.DeleteFromCalendar(_database, group, isAnnexe, null);
                    }
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Si el archivo es un conjunto comprimido, lo descomprime y lo borra
        /// </summary>
        /// <param name="group"></param>
        private void Decompress(IGroup group)
        {
            // Extracts a folder's zip into a subdirectory named after KeyGroup inside the images
            // directory, then deletes the zip. Three containment checks come first: the zip path,
            // the target folder, and every archive entry must resolve inside their base directory,
            // or the method returns without touching the disk.
            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER && !string.IsNullOrEmpty(group.PhotoGroup) &&
                    FuncUtil.HasExtensionZip(group.PhotoGroup))
            {
                try
                {
                    // Any exception inside this block is caught and ignored below, so a bad
                    // archive does not stop the sync.
                    var dirImages = GroupNewViewModel.DirectoryImages();
                    var file = System.IO.Path.Combine(dirImages, group.PhotoGroup);
                    // Rejects PhotoGroup values whose full path leaves the images directory.
                    // Example: with images in /data/img, "../x.zip" resolves to /data/x.zip, which
                    // does not start with "/data/img/", so the method returns.
                    if (!IsInsideDirectory(dirImages, file))
                    {
                        return;
                    }
                    if (System.IO.File.Exists(file))
                    {
                        // The `?? string.Empty` keeps Path.Combine from throwing
                        // ArgumentNullException on a null key.
                        var dirCarp = System.IO.Path.Combine(dirImages, group.KeyGroup ?? string.Empty);
                        if (!IsInsideDirectory(dirImages, dirCarp))
                        {
                            return;
                        }
                        // All entries are scanned before anything is deleted or extracted. One
                        // entry such as "../a.txt" that resolves outside the target folder makes
                        // the method return, with the zip and any existing folder left as they
                        // were.
                        using (var archive = System.IO.Compression.ZipFile.OpenRead(file))
                        {
                            foreach (var entry in archive.Entries)
                            {
                                if (!IsInsideDirectory(dirCarp, System.IO.Path.Combine(dirCarp, entry.FullName)))
                                {
                                    return;
                                }
                            }
                        }
                        // An existing folder is removed recursively because ExtractToDirectory
                        // without overwrite throws if a target file already exists.
                        if (System.IO.Directory.Exists(dirCarp))
                        {
                            System.IO.Directory.Delete(dirCarp, true);
                        }
                        System.IO.Compression.ZipFile.ExtractToDirectory(file, dirCarp);
                        // The zip is deleted only after extraction succeeds; if extraction throws,
                        // the catch skips this line and the zip stays.
                        System.IO.File.Delete(file);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Resolves both paths with GetFullPath and tests that the path starts with the base plus a
        /// trailing separator, using a case-sensitive ordinal comparison. The added separator stops
        /// "/data/img2/x" from matching base "/data/img", and it makes the base itself count as
        /// outside. An empty base means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            var full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Phase 2: does nothing unless phase 1 stored a group for `ind`. It writes the group to
        /// the database according to TypeOperation and, for every branch except DELETEFROMSERVER on
        /// non-normal groups and deletions by this install, records an ActionSyncGroup for phase 3.
        /// firstTime suppresses the automatic change messages.
        /// </summary>
        public void ProcessOperationGroup2Async(Operation item, int ind, bool firstTime)
        {
            if (!_listGroupsToProcess.TryGetValue(ind, out IGroup group))
            {
                return;
            }
            IGroup groupInDatabase = null;
            // An annex with an empty KeyGroup is treated as a repeated task. The task is found by
            // the exact key, or else as the first repeat of the original key, and it replaces the
            // stored entry, so phase 3 works on the database object. If neither lookup finds it,
            // nothing else happens for `ind`.
            if (item.TypeOperation == "POSTANNEXE" && string.IsNullOrEmpty(group.KeyGroup)) //Las tareas que se repiten
            {
                var tobj = JsonConvert.DeserializeObject<TaskObjRepeat>(item.JsonOperation);
                group = _database.DataServiceGroups.GetIGroup("3", tobj.KeyGroup);
                if (group == null)
                {
                    group = _database.DataServiceGroups.GetAllTasksRepeat(TaskObjRepeat.GetKeyGroupOriginal(tobj.KeyGroup)).FirstOrDefault();
                }
                if (group == null)
                {
                    return;
                }
                TaskObjRepeat.CopyToTaskObj(tobj, group as TaskObj);
                _listGroupsToProcess[ind] = group;
            }

            // A null or empty KeyGroup skips the lookup, so groupInDatabase stays null and POST or
            // POSTANNEXE take the insert branches.
            if (!string.IsNullOrEmpty(group.KeyGroup))
            {
                groupInDatabase = _database.DataServiceGroups.GetIGroup(group.IdTypeGroup, group.KeyGroup);
            }

            // PUT, PUTIMAGE and PUTANNEXE always update. POST and POSTANNEXE also update when a
            // copy is already stored, so the same group is not inserted twice.
            if (item.TypeOperation == "PUT" || item.TypeOperation == "PUTIMAGE" || item.TypeOperation == "PUTANNEXE" ||
                (item.TypeOperation == "POST" && groupInDatabase != null) || (item.TypeOperation == "POSTANNEXE" && groupInDatabase != null))
            {
                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    // Normal groups compare against the stored copy and may queue a message;
                    // contacts save nothing but still get the UpdateGroup action below.
                    UpdateGroup(group as Group, firstTime, ind);
                }
                else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    //No hay nada que guardar
                }
                else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    var folder = (Folder)group;
                    // SawIt is reset on every folder update. A notice goes to the folder's source
                    // group only when the folder is not named "#PELICAN#", is owned by someone
                    // other than the current user, and this is not the first sync.
                    folder.SawIt = false;
                    _database.DataServiceGroups.UpdateFolder(folder, false);
                    if (folder.Name != "#PELICAN#" && folder.Owner != _database.CurrentUser.KeyUser && !firstTime)
                    {
                        var mess = (string.Empty, false);
                        var text = string.Format(Resx.AppResources.FolderUpdated, folder.Name);
                        // The message refers to the folder as "type:key"; its result is queued
                        // only when Item1 is non-empty and is completed by AddMessageStep2 in
                        // phase 3.
                        mess = _database.AddMessageStep1(folder.IdTypeGroupSource, folder.KeyGroupSource, text, folder.IdTypeGroup + ":" + folder.KeyGroup,
                            false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                        if (!string.IsNullOrEmpty(mess.Item1))
                        {
                            _listMessages.Add(ind, mess);
                        }
                    }
                }
                else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    UpdateMeeting(item, group, ind, firstTime);
                }
                else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    UpdateTask(item, group, ind, firstTime);
                }
                // Every update branch, contacts included, records UpdateGroup, so phase 3
                // refreshes the object for all of them.
                _listGroupAction.Add(ind, ActionSyncGroup.UpdateGroup);
            }
            else if (item.TypeOperation == "POST")
            {
                // For a new group, SetDataLocal receives the profile of the operation's admin key
                // and returns a creation text, which is posted below when it is non-empty.
                var creator = _database.DataServiceUserProfile.GetUserProfile(item.KeyUserProfileAdmin);
                var messCreated = GroupNewViewModel.SetDataLocal(_database, group, creator, _database.CurrentUser.KeyUser, true);
                if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    var folder = group as Folder;
                    folder.SawIt = false;
                    UserProfile user = null;
                    // The owner nickname comes from one of three places. For a "Profile" source,
                    // the profile keyed by KeyMembers is used. If the owner equals the key user of
                    // the operation's admin profile, that admin profile is used. Otherwise the
                    // owner's membership record gives the profile. If none is found, OwnerText is
                    // left unchanged.
                    if (folder.IdTypeGroupSource == "Profile")
                    {
                        user = _database.DataServiceUserProfile.GetUserProfile(folder.KeyMembers);
                    }
                    else
                    {
                        if (folder.Owner == UserProfile.GetKeyUser(item.KeyUserProfileAdmin))
                        {
                            user = _database.DataServiceUserProfile.GetUserProfile(item.KeyUserProfileAdmin);
                        }
                        else
                        {
                            var me = _database.DataServiceGroups.GetGroupMember(folder.KeyMembers, folder.Owner);
                            if (me != null)
                            {
                                user = _database.DataServiceUserProfile.GetUserProfile(me.KeyUserProfile);
                            }
                        }
                    }
                    if (user != null)
                    {
                        folder.OwnerText = user.Nickname;
                    }
                }
                _database.Insert(group);
                // Each inserted group gets a fresh GroupLocal row with Next 0. The annex branch
                // below creates one only when it is missing.
                var groupLocal = new GroupLocal { KeyGroup = group.KeyGroup, Next = 0 };
                _database.Insert(groupLocal);
                _listGroupAction.Add(ind, ActionSyncGroup.AddGroup);
                // The folder-added notice uses the same owner, first-sync and "#PELICAN#"
                // conditions as the update notice, and it goes to the folder's source group.
                if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER && ((Folder)group).Owner != _database.CurrentUser.KeyUser && !firstTime && groupInDatabase == null)
                {
                    //si se ha creado la carpeta entonces pongo este aviso
                    var folder = ((Folder)group);
                    if (folder.Name != "#PELICAN#")
                    {
                        var mess = (string.Empty, false);
                        var text = string.Format(Resx.AppResources.FolderAdded, folder.Name);
                        mess = _database.AddMessageStep1(folder.IdTypeGroupSource, folder.KeyGroupSource, text, folder.IdTypeGroup + ":" + folder.KeyGroup,
                            false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                        if (!string.IsNullOrEmpty(mess.Item1))
                        {
                            _listMessages.Add(ind, mess);
                        }
                    }
                }

                // The creation text from SetDataLocal is posted to the new group itself.
                if (!string.IsNullOrEmpty(messCreated))
                {
                    var mess = (string.Empty, false);
                    mess = _database.AddMessageStep1(group.IdTypeGroup, group.KeyGroup, messCreated, string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                    if (!string.IsNullOrEmpty(mess.Item1))
                    {
                        _listMessages.Add(ind, mess);
                    }
                }
            }
            else if (item.TypeOperation == "POSTANNEXE")
            {
                // The annex is inserted after SetDataLocalAnnexe prepares it, and it is then
                // handled as a TaskObj for the alarm check.
                GroupNewViewModel.SetDataLocalAnnexe(group);
                _database.Insert(group);
                var groupLocal = _database.DataServiceGroups.GetGroupLocal(group.KeyGroup);
                if (groupLocal == null)
                {
                    groupLocal = new GroupLocal { KeyGroup = group.KeyGroup, Next = 0 };
                    _database.Insert(groupLocal);
                }
                _listGroupAction.Add(ind, ActionSyncGroup.AddGroup);
                var tobj = group as TaskObj;
                // Start alarms are rescheduled only for a repeated occurrence whose key differs
                // from RepeatOriginalKeyGroup, that has AlarmsStartIds and a WhenStart. IsStarting
                // is true only for appointments.
                if (!string.IsNullOrEmpty(tobj.RepeatOriginalKeyGroup) && tobj.KeyGroup != tobj.RepeatOriginalKeyGroup && !string.IsNullOrEmpty(tobj.AlarmsStartIds))
                {
                    if (tobj.WhenStart.HasValue)
                    {
                        var alarmDb = new AlarmParam
                        {
                            DateAlarm = tobj.WhenStart.Value,
                            Group = tobj,
                            IdAlarms = tobj.AlarmsStartIds,
                            IsStarting = tobj.TypeWF == TaskTypeWFEnum.Appointment,
                            SaveChanges = true,
                            NameColumnAlarmsId = nameof(TaskObj.AlarmsStartIds),
                        };
                        AlarmsViewModel.UpdateNotifications(_database, alarmDb);
                    }
                }
            }
            else if (item.TypeOperation == "DELETE" || item.TypeOperation == "DELETEANNEXE" || item.TypeOperation == "DELETEUSER")
            {
                // DeleteGroupOperationTransaction returns a tuple. Item1 holds folder keys, Item2
                // repeated-task keys and Item4 notification ids, and each is queued for phase 3;
                // Item3 is not used here.
                if (item.Author != _database.CurrentUser.CodeInstall)
                {
                    var listToRemove = GroupNewViewModel.DeleteGroupOperationTransaction(_database, group, item.TypeOperation == "DELETEANNEXE");
                    _listFoldersToDelete.Add(ind, listToRemove.Item1);
                    _listTaskRepeat.Add(ind, listToRemove.Item2);
                    _listGroupAction.Add(ind, ActionSyncGroup.DeleteGroup);
                    _listNotificationsToDelete.Add(ind, listToRemove.Item4);
                    // For a folder deleted by another owner after the first sync, a type "4"
                    // deletion text is posted to the folder's source group, unless the folder is
                    // named "#PELICAN#".
                    if (item.TypeOperation == "DELETE" && item.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER && ((Folder)group).Owner != _database.CurrentUser.KeyUser && !firstTime)
                    {
                        if (((Folder)group).Name != "#PELICAN#")
                        {
                            (string, bool) mess = (string.Empty, false);
                            var text = TypeGroupViewModel.GetGroupDeletedText("4", string.Empty);
                            mess = _database.AddMessageStep1(((Folder)group).IdTypeGroupSource, ((Folder)group).KeyGroupSource, text, string.Empty, false, string.Empty,
                                DataServiceUserProfile.USER_AUTOMATIC2);
                            if (!string.IsNullOrEmpty(mess.Item1))
                            {
                                _listMessages.Add(ind, mess);
                            }
                        }
                    }
                }
            }
            else if (item.TypeOperation == "DELETEFROMSERVER")
            {
                //Marcarlo como borrado en el servidor
                _database.DataServiceGroups.UpdateIsDeletedFromServer(TypeGroupViewModel.GetNameTable(group.IdTypeGroup), group.KeyGroup, true);
                // After the deleted-on-server mark, only normal groups get state 1 and an
                // UpdateGroup action; other types get no action, so phase 3 skips them.
                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    _database.DataServiceGroups.UpdateGroupStateGroup(group.KeyGroup, TypeGroupViewModel.GetNameTable(group.IdTypeGroup),
                        1);
                    _listGroupAction.Add(ind, ActionSyncGroup.UpdateGroup);
                }
            }
        }

        /// <summary>
        /// Reads the stored copy before overwriting it so the two can be compared. With no stored
        /// copy, only the write happens. A flip of MembershipListIsPrivate or OnlyAdminCanWrite
        /// adds its text, joined by newlines; for example, both flags turning on gives the
        /// private-list text, a newline, then the only-admin text. The message is queued only when
        /// firstTime is false.
        /// </summary>
        private void UpdateGroup(Group groupAfter, bool firstTime, int ind)
        {
            var message = string.Empty;
            var before = _database.DataServiceGroups.GetGroup(groupAfter.KeyGroup);
            _database.DataServiceGroups.UpdateGroup(groupAfter);
            if (before != null)
            {
                //Para ver si ha cambiado la configuración de su estado aviso
                if (before.MembershipListIsPrivate != groupAfter.MembershipListIsPrivate)
                {
                    if (groupAfter.MembershipListIsPrivate)
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            message = Resx.AppResources.GroupMemberListPrivateGroup;
                        }
                        else
                        {
                            message += Environment.NewLine + Resx.AppResources.GroupMemberListPrivateGroup;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            message = Resx.AppResources.GroupMemberListPublicGroup;
                        }
                        else
                        {
                            message += Environment.NewLine + Resx.AppResources.GroupMemberListPublicGroup;
                        }
                    }
                }
                if (before.OnlyAdminCanWrite != groupAfter.OnlyAdminCanWrite)
                {
                    if (groupAfter.OnlyAdminCanWrite)
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            message = Resx.AppResources.GroupMemberOnlyAdminGroup;
                        }
                        else
                        {
                            message += Environment.NewLine + Resx.AppResources.GroupMemberOnlyAdminGroup;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            message = Resx.AppResources.GroupMemberAllCanWriteGroup;
                        }
                        else
                        {
                            message += Environment.NewLine + Resx.AppResources.GroupMemberAllCanWriteGroup;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(message) && !firstTime)
                {
                    var mess = (string.Empty, false);
                    mess = _database.AddMessageStep1(groupAfter.IdTypeGroup, groupAfter.KeyGroup, message, string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                    if (!string.IsNullOrEmpty(mess.Item1))
                    {
                        _listMessages.Add(ind, mess);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the meeting and compares it with the copy read just before. A date change or
        /// firstTime reschedules alarms using the old AlarmsIds. State, place or address, and
        /// member-list or write-permission changes add their texts on new lines. On firstTime the
        /// date text is built but never queued, because the final check requires firstTime to be
        /// false.
        /// </summary>
        private void UpdateMeeting(Operation item, IGroup group, int ind, bool firstTime)
        {
            //Cargo la versión que hay en database
            var before = _database.DataServiceGroups.GetMeeting(group.KeyGroup);
            var meetingAfter = (Meeting)group;
            _database.DataServiceGroups.UpdateMeeting(meetingAfter);
            if (before != null)
            {
                var message = string.Empty;
                //Para ver si tiene cambios notables y poder enviar mensajes automáticos
                if (before.WhenDateTime != meetingAfter.WhenDateTime || firstTime)
                {
                    // The date text replaces the empty message; every later text is appended after
                    // a newline.
                    message = GroupOperationsEnum.GetTextDateHourChanged(meetingAfter.IdTypeGroup, TaskTypeWFEnum.Appointment, before.WhenDateTime, meetingAfter.WhenDateTime);
                    var alarmDb = new AlarmParam
                    {
                        DateAlarm = meetingAfter.WhenDateTime,
                        Group = meetingAfter,
                        IdAlarms = before.AlarmsIds,
                        IsStarting = true,
                        SaveChanges = true,
                        NameColumnAlarmsId = nameof(Meeting.AlarmsIds),
                    };
                    AlarmsViewModel.UpdateNotifications(_database, alarmDb);
                }
                if (before.StateMeeting != meetingAfter.StateMeeting)
                {
                    // A state change with an empty text adds nothing.
                    var onTimemessage = StateMeetingEnum.GetChangeStateText(meetingAfter.StateMeeting);
                    if (!string.IsNullOrEmpty(onTimemessage) && string.IsNullOrEmpty(message))
                    {
                        message = onTimemessage;
                    }
                    else if (!string.IsNullOrEmpty(onTimemessage))
                    {
                        message += Environment.NewLine + onTimemessage;
                    }

                }
                if (before.Place != meetingAfter.Place || before.Address != meetingAfter.Address)
                {
                    if (string.IsNullOrEmpty(message))
                    {
                        message = Resx.AppResources.MeetingChangedPlace;
                    }
                    else
                    {
                        message += Environment.NewLine + Resx.AppResources.MeetingChangedPlace;
                    }
                }
                if (before.MembershipListIsPrivate != meetingAfter.MembershipListIsPrivate)
                {
                    if (meetingAfter.MembershipListIsPrivate)
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            message = Resx.AppResources.GroupMemberListPrivateEvent;
                        }
                        else
                        {
                            message += Environment.NewLine + Resx.AppResources.GroupMemberListPrivateEvent;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            message = Resx.AppResources.GroupMemberListPublicEvent;
                        }
                        else
                        {
                            message += Environment.NewLine + Resx.AppResources.GroupMemberListPublicEvent;
                        }
                    }
                }
                if (before.OnlyAdminCanWrite != meetingAfter.OnlyAdminCanWrite)
                {
                    if (meetingAfter.OnlyAdminCanWrite)
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            message = Resx.AppResources.GroupMemberOnlyAdminEvent;
                        }
                        else
                        {
                            message += Environment.NewLine + Resx.AppResources.GroupMemberOnlyAdminEvent;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(message))
                        {
                            message = Resx.AppResources.GroupMemberAllCanWriteEvent;
                        }
                        else
                        {
                            message += Environment.NewLine + Resx.AppResources.GroupMemberAllCanWriteEvent;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(message) && !firstTime)
                {
                    var mess = (string.Empty, false);
                    mess = _database.AddMessageStep1(meetingAfter.IdTypeGroup, meetingAfter.KeyGroup, message, string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                    if (!string.IsNullOrEmpty(mess.Item1))
                    {
                        _listMessages.Add(ind, mess);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the task and compares it with the copy read before. A start change on a task not
        /// in the ended state, or firstTime, reschedules start alarms. A TypeWF change reschedules
        /// them again with the new type. Texts are appended with a leading space and trimmed before
        /// posting; for example, " X" is posted as "X".
        /// </summary>
        private void UpdateTask(Operation item, IGroup group, int ind, bool firstTime)
        {
            //Cargo la versión que hay en database
            var before = _database.DataServiceGroups.GetTaskObj(group.KeyGroup);
            var taskAfter = (TaskObj)group;
            _database.DataServiceGroups.UpdateTaskObj(taskAfter);
            if (before != null)
            {
                var message = string.Empty;
                //Para ver si tiene cambios notables y poder enviar mensajes automáticos
                if ((before.WhenStart != taskAfter.WhenStart && taskAfter.StateTaskObj != StateTaskObjEnum.GetStateEndedId()) || firstTime)
                {
                    message = GroupOperationsEnum.GetTextDateHourChanged(taskAfter.IdTypeGroup, taskAfter.TypeWF, before.WhenStart,
                        taskAfter.WhenStart);

                    var alarmDb = new AlarmParam
                    {
                        DateAlarm = taskAfter.WhenStart,
                        Group = taskAfter,
                        IdAlarms = before.AlarmsStartIds,
                        IsStarting = taskAfter.TypeWF == TaskTypeWFEnum.Appointment,
                        SaveChanges = true,
                        NameColumnAlarmsId = nameof(TaskObj.AlarmsStartIds),
                    };
                    AlarmsViewModel.UpdateNotifications(_database, alarmDb);
                }
                if (before.TypeWF != taskAfter.TypeWF)
                {
                    //Si ha cambiado de estado Cita a estado Tarea, borrar la notificación
                    var alarmDb = new AlarmParam
                    {
                        DateAlarm = taskAfter.WhenStart,
                        Group = taskAfter,
                        IdAlarms = before.AlarmsStartIds,
                        IsStarting = taskAfter.TypeWF == TaskTypeWFEnum.Appointment,
                        SaveChanges = true,
                        NameColumnAlarmsId = nameof(TaskObj.AlarmsStartIds),
                    };
                    AlarmsViewModel.UpdateNotifications(_database, alarmDb);
                }
                // The in-control text is added only when the task has just entered that state and
                // is assigned to the current user.
                if (before.StateTaskObj != taskAfter.StateTaskObj && taskAfter.StateTaskObj == StateTaskObjEnum.GetStateInControlId() && taskAfter.AssignedTo == _database.CurrentUser.KeyUser)
                {
                    message += " " + Resx.AppResources.TaskInControl;
                }
                // A reassignment is announced only when the state did not change at the same time,
                // and only when the new assignee's member profile is found.
                if (before.AssignedTo != taskAfter.AssignedTo && before.StateTaskObj == taskAfter.StateTaskObj)
                {
                    UserProfile assignedTo = _database.DataServiceUserProfile.GetGroupMemberUserProfileMy(taskAfter.KeyMembers, taskAfter.AssignedTo);
                    if (assignedTo != null)
                    {
                        message += " " + string.Format(Resx.AppResources.TaskChangedAssignedTo, assignedTo.Nickname, TaskObj.GetTheTaskText(taskAfter.TypeWF, false));
                    }
                }
                if (!string.IsNullOrEmpty(message.Trim()) && !firstTime)
                {
                    var mess = (string.Empty, false);
                    mess = _database.AddMessageStep1(taskAfter.IdTypeGroup, taskAfter.KeyGroup, message.Trim(), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                    if (!string.IsNullOrEmpty(mess.Item1))
                    {
                        _listMessages.Add(ind, mess);
                    }
                }
            }
        }

        /// <summary>
        /// Phase 3: runs the recorded action for `ind`. It returns true when an update committed a
        /// queued message, or for any add that is neither POSTANNEXE nor a folder, even if no
        /// message was queued. An action without a stored group throws "Process Bad".
        /// </summary>
        public bool ProcessOperationGroup3Async(Operation item, int ind)
        {
            var viewModel = new GroupNewViewModel();
            bool hasMessages = false;
            if (_listGroupAction.TryGetValue(ind, out ActionSyncGroup actionSyncGroup))
            {
                if (!_listGroupsToProcess.TryGetValue(ind, out IGroup group))
                {
                    throw new Exception("Process Bad");
                }
                switch (actionSyncGroup)
                {
                    case ActionSyncGroup.UpdateGroup:
                        try
                        {
                            // Exceptions while refreshing or committing an update are swallowed,
                            // so hasMessages stays false for that index.
                            GroupNewViewModel.UpdateGroupObj(this, group.IdTypeGroup, group.KeyGroup);
                            if (_listMessages.TryGetValue(ind, out (string, bool) messageInserted))
                            {
                                _database.AddMessageStep2(messageInserted.Item1, messageInserted.Item2);
                                hasMessages = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case ActionSyncGroup.AddGroup:
                        // For adds, the queued message is committed unless this was an annex.
                        GroupNewViewModel.AddGroupObj(this, group.IdTypeGroup, group.KeyGroup);
                        if (item.TypeOperation != "POSTANNEXE")
                        {
                            if (_listMessages.TryGetValue(ind, out (string, bool) messageInserted))
                            {
                                _database.AddMessageStep2(messageInserted.Item1, messageInserted.Item2);
                            }
                            if (item.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                            {
                                hasMessages = true;
                            }
                        }
                        break;
                    case ActionSyncGroup.DeleteGroup:
                        // Deletion runs in a fixed order: the group object, its images, its nested
                        // folders, its other repeated tasks, then its phone notifications.
                        GroupNewViewModel.DeleteGroupObj(viewModel, group.IdTypeGroup, group.KeyGroup);
                        if (_listImagesToDelete.TryGetValue(ind, out List<(string, bool)> imagesToDelete))
                        {
                            GroupNewViewModel.DeleteImages(imagesToDelete);
                        }
                        if (_listFoldersToDelete.TryGetValue(ind, out List<string> foldersToDelete))
                        {
                            foreach (var folder in foldersToDelete)
                            {
                                GroupNewViewModel.DeleteGroupObj(viewModel, "4", folder);
                            }
                        }
                        if (_listTaskRepeat.TryGetValue(ind, out List<string> keyGroupsRepeat))
                        {
                            foreach (var k in keyGroupsRepeat)
                            {
                                if (k != group.KeyGroup)
                                {
                                    GroupNewViewModel.DeleteGroupObj(viewModel, "3", k);
                                }
                            }
                        }
                        if (_listNotificationsToDelete.TryGetValue(ind, out List<int> notificationsToDelete))
                        {
                            AlarmsViewModel.DeleteAlarmFromPhone(notificationsToDelete.ToArray());
                        }
                        break;
                }
            }
            return hasMessages;
        }

        /// <summary>
        /// Each step is awaited into its own variable before the results are combined, so the ||
        /// short-circuit never skips a step. They run in order: meetings finished, tasks expired,
        /// tasks finished, groups archived. The result is true if any step changed something.
        /// </summary>
        public async Task<bool> UpdateGroupsState()
        {
            //El estado de las reuniones
            bool sync1 = await UpdateMeetingsToFinish();
            //Las tareas que hay que marcar como caducadas
            bool sync3 = await UpdateTaskExpire();
            //Las tareas que hay que marcar como finalizadas
            bool sync4 = await UpdateTaskToFinish();
            //Archivar los grupos que se desactivaron hace tiempo
            bool sync2 = await UpdateToArchive();
            return sync1 || sync3 || sync4 || sync2;
        }

        /// <summary>
        /// Comprueba si hay que marcar una reunión como finalizada
        /// </summary>
        /// <returns>true si se han aplicado cambios</returns>
        private async Task<bool> UpdateMeetingsToFinish()
        {
            // Only the admin of a meeting's member list finishes it, once start plus duration plus
            // 15 minutes has passed; for example, a 10:00 start with 60 minutes finishes after
            // 11:15. A missing date uses now, which never passes the check when the duration is
            // non-negative.
            var meetings = _database.DataServiceGroups.GetMeetingsToFinish();
            bool changes = false;
            foreach (var m in meetings)
            {
                var dateMeet = m.WhenDateTime.HasValue && m.WhenDateTime.HasValue ? m.WhenDateTime.Value : DateTime.Now;
                if (_database.DataServiceGroups.GetAdminKeyUser(m.KeyMembers) == _database.CurrentUser.KeyUser)
                {
                    if (dateMeet.AddMinutes(DurationEnum.GetDurationMinutes(m.Duration)).AddMinutes(15) < DateTime.Now)
                    {
                        changes = true;
                        m.StateMeeting = StateMeetingEnum.GetStateFinishedId();
                        m.WhenIsWasArchived = DateTime.Now;
                        await SaveObj(m, true, false);
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Guarda un objeto IGroup
        /// </summary>
        /// <param name="group"></param>
        /// <param name="deleteAlarms"></param>
        /// <param name="controlMessagesAlert"></param>
        /// <returns></returns>
        private async Task SaveObj(IGroup group, bool deleteAlarms, bool controlMessagesAlert)
        {
            // GroupNewViewModel.UpdateGroup returns error text; if it is non-empty, the text is
            // logged under "UpdateStates" and no alarms, alerts or object refresh follow.
            string messages = await GroupNewViewModel.UpdateGroup(_database, group, string.Empty, false, string.Empty, null, string.Empty, false, null, false, true);
            if (!string.IsNullOrEmpty(messages))
            {
                _database.AddException("UpdateStates", messages);
                return;
            }

            if (deleteAlarms)
            {
                // Alarms are removed from the database and then from the phone, using the ids
                // DeleteAlarms returns.
                AlarmsViewModel.DeleteAlarmFromPhone(AlarmsViewModel.DeleteAlarms(_database, group.KeyGroup).ToArray());
            }
            if (controlMessagesAlert)
            {
                GroupMessagesViewModel.SendMessagesReadAlerts(this, _database, group.IdTypeGroup, group.KeyGroup);
            }
            GroupNewViewModel.UpdateGroupObj(this, group.IdTypeGroup, group.KeyGroup);
        }

        /// <summary>
        /// Comprueba si hay que marcar una tarea como caducada
        /// </summary>
        /// <returns>true si se han aplicado cambios</returns>
        private async Task<bool> UpdateTaskExpire()
        {
            // Only tasks assigned to the current user are marked expired, and their alarms are
            // kept because deleteAlarms is false.
            var taskobjs = _database.DataServiceGroups.GetTaskToExpire();
            bool changes = false;
            foreach (var t in taskobjs)
            {
                if (t.AssignedTo == _database.CurrentUser.KeyUser)
                {
                    t.StateTaskObj = StateTaskObjEnum.GetStateExpiredId();
                    await SaveObj(t, false, false);
                    changes = true;
                }
            }
            return changes;
        }

        /// <summary>
        /// Comprueba si hay que marcar una tarea como finalizada
        /// </summary>
        /// <returns>true si se han aplicado cambios</returns>
        private async Task<bool> UpdateTaskToFinish()
        {
            var taskobjs = _database.DataServiceGroups.GetTaskToFinish();
            bool changes = false;
            foreach (var t in taskobjs)
            {
                if (t.AssignedTo == _database.CurrentUser.KeyUser)
                {
                    // The deadline is start plus duration plus 15 minutes; for example, a 9:00
                    // start with 30 minutes finishes after 9:45. FinishTask runs before saving,
                    // and saving then deletes alarms and sends read alerts.
                    var dateStart = t.WhenStart.Value.AddMinutes(DurationEnum.GetDurationMinutes(t.Duration));
                    if (dateStart.AddMinutes(15) < DateTime.Now)
                    {
                        TaskParams.FinishTask(_database, t);
                        await SaveObj(t, true, true);
                        changes = true;
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Marca como borrados en el servidor los grupos pendientes y guarda la operación para enviarla al servidor
        /// </summary>
        /// <returns>true si se han aplicado cambios</returns>
        private async Task<bool> UpdateToArchive()
        {
            //Pongo una lista con las operaciones para poder enviar al servidor
            var operations = new List<OperationToSend>();

            // Each entry's Value pairs a group (Item1) with the table name (Item2) used to mark
            // it. With no entries, the method returns false before any write.
            var result = _database.DataServiceGroups.GetAllIGroupsToDeleteFromServer(_database.CurrentUser.KeyUser, _database.DataServiceUserProfile.GetAllUserProfile(_database.CurrentUser.KeyUser));

            if (result.Count < 1)
            {
                return false;
            }

            // One DELETEFROMSERVER operation is built per entry, with notification off and the
            // group serialized as its JSON, before any database write.
            foreach (var item in result)
            {
                OperationToSend dev;
                dev = new OperationToSend
                {
                    HasToSendNotification = false,
                    IdTypeGroup = item.Value.Item1.IdTypeGroup,
                    JsonOperation = JsonConvert.SerializeObject(item.Value.Item1),
                    KeyMembers = item.Value.Item1.KeyMembers,
                    KeyObject = item.Value.Item1.KeyGroup,
                    KeyGroup = item.Value.Item1.KeyGroup,
                    ObjectName = "Groups",
                    TypeOperation = "DELETEFROMSERVER"
                };
                dev.SetKey(item.Value.Item1.KeyGroup, _database);
                operations.Add(dev);
            }

            bool transaction = false;
            int c = 0;
            // Both loops enumerate the same unchanged collection in the same order, so
            // operations[c] belongs to the current item. Each entry has its own transaction: mark,
            // insert the operation, commit. On failure the open transaction is rolled back and the
            // exception rethrown; entries already committed stay.
            foreach (var item in result)
            {
                try
                {
                    await _database.TransactionInit();
                    transaction = true;
                    _database.DataServiceGroups.UpdateIsDeletedFromServer(item.Value.Item2, item.Value.Item1.KeyGroup, true);
                    _database.Insert(operations[c]);
                    _database.TransactionCommit();
                    transaction = false;
                    c++;
                }
                catch (Exception ex)
                {
                    if (transaction)
                    {
                        _database.TransactionRollback();
                        transaction = false;
                    }
                    throw ex;
                }
            }
            return true;
        }
    }
}
