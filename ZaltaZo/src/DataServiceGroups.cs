/*
 * Reads and writes a local SQLite store of group-like records: Groups, GroupDialog2s, Meetings,
 * TaskObjs and Folders, together with their GroupMembers, TopicGroups, alarm and local rows. Every
 * method runs on the single _database connection, so SetNewDB must be called before anything else.
 * List, inbox and search methods start from a base SELECT and append optional fragments, such as
 * the topic subquery from SelectTopicGroup, then bind dates, states and keys as parameters.
 * Cleanup methods combine lookups such as GetFolders and GetAllTasksRepeat with DELETE or UPDATE
 * statements across related tables, and return the affected keys to the caller.
 */
using Newtonsoft.Json;
using Plugin.LocalNotification;
using ZaltaZo.Common;
using ZaltaZo;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaltaZo
{
    /// <summary>
    /// Holds no state except the connection, so a method's result depends only on its arguments,
    /// the current clock and the rows stored at the time of the call.
    /// </summary>
    public class DataServiceGroups
    {

        /// <summary>
        /// Assigned only by SetNewDB and used without a null check, so calling any query before
        /// SetNewDB throws a NullReferenceException.
        /// </summary>
        private SQLiteConnection _database;
        /// <summary>
        /// Age threshold in days for the pending-acceptance and task reminder queries. For example,
        /// on the 10th the cutoff is midnight of the 7th, and only rows whose AcceptedDateAlert is
        /// earlier than that are returned.
        /// </summary>
        private const int PENDINGACCEPT_DAYS = 3;

        /// <summary>
        /// Replaces the connection for all later calls. Nothing read earlier is cached, so the next
        /// query after a swap already reads the new database.
        /// </summary>
        public void SetNewDB(SQLiteConnection db)
        {
            _database = db;
        }

        public int GetInboxCountDays()
        {
            // Reads InboxCountDays from the first SettingApp row. The inbox methods subtract this
            // many days from today's midnight: a value of 7 on the 20th gives a cutoff of the 13th
            // at 00:00.
            return _database.ExecuteScalar<int>("SELECT InboxCountDays FROM SettingApp LIMIT 1");
        }

        private string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a single-quoted SQL literal,
            // so O'Neil becomes O''Neil. A null input stays null, and concatenating null into the
            // SQL text produces an empty literal ''.
            return value?.Replace("'", "''");
        }

        private string SelectTopicGroup(string idTopic)
        {
            // Returns a condition that keeps rows whose KeyGroup is linked to the topic in
            // TopicGroups. KeyGroup is left unqualified, so it binds to whichever table the outer
            // query reads. For idTopic t1 it gives (KeyGroup IN (SELECT KeyGroup FROM TopicGroups
            // WHERE KeyTopic = 't1')).
            return "(KeyGroup IN (SELECT KeyGroup FROM TopicGroups WHERE KeyTopic = '" + EscapeSqlText(idTopic) + "'))";
        }

        private string SelectTopicGroupList(string listTopics)
        {
            // Inserts listTopics verbatim inside IN (...), so the caller must pass an already
            // quoted, comma-separated list such as 'a','b'. The column carries the g. prefix, so
            // the fragment only fits the search queries that alias their main table as g.
            return "(g.KeyGroup IN (SELECT KeyGroup FROM TopicGroups WHERE KeyTopic IN (" + listTopics + ")))";
        }

        /// <summary>
        /// Builds the inbox or archive list of Groups. The topic, type and admin conditions are
        /// collected first and appended after the state condition chosen below, so each of the four
        /// queries gets the same extra filters.
        /// </summary>
        public List<Group> GetAllGroupsInbox(bool hasRecentMessage, int stateGroup, string idTopic, int typeGroup = 0, string admin = "")
        {
            string AddTopicFilter = string.Empty;
            if (!string.IsNullOrEmpty(idTopic))
            {
                AddTopicFilter = " AND " + SelectTopicGroup(idTopic);
            }

            // A typeGroup of zero or less adds no type condition. The value is an int formatted
            // straight into the SQL text.
            if (typeGroup  > 0) 
            {
                AddTopicFilter += string.Format(" AND TypeGroup = {0}", typeGroup);
            }

            string tableGroupMembers = string.Empty;
            string addAdmin = string.Empty;
            // A non-empty admin adds GroupMembers to the FROM list as an implicit join and keeps
            // only groups in which that user's membership row has IsAdmin set. Without admin, both
            // added strings stay empty and the query reads Groups alone.
            if (!string.IsNullOrEmpty(admin))
            {
                tableGroupMembers = ", GroupMembers";
                addAdmin = " AND Groups.KeyMembers = GroupMembers.KeyMembers  AND GroupMembers.IsAdmin "
                           + " AND GroupMembers.KeyUser = '" + EscapeSqlText(admin) + "'";

            }
            // In recent-message mode, state 0 lists groups with unread messages, groups not yet
            // accepted, and groups still in state 0 whose last message falls on or after today
            // minus InboxCountDays. Any other state lists only fully read, accepted groups in that
            // state, so unread or unaccepted groups never appear in an archive view.
            if (hasRecentMessage)
            {
                if (stateGroup == 0)//Inbox
                      return _database.Query<Group>("SELECT * FROM Groups" + tableGroupMembers + " WHERE (CountMessagesNew > 0 OR NOT Accepted OR ((NOT DateLastMessage IS NULL AND DateLastMessage >= ?) AND (StateGroup = 0)))" + AddTopicFilter + addAdmin, DateTime.Today.AddDays(-1 * GetInboxCountDays()));
                else //Archived
                    return _database.Query<Group>("SELECT * FROM Groups" + tableGroupMembers + " WHERE CountMessagesNew <= 0 AND Accepted AND StateGroup = ?" + AddTopicFilter + addAdmin, stateGroup);
            }
            else
            {
                // Without recent-message mode, state 0 returns every group in state 0 plus any
                // group with unread messages, whatever its state. Other states exclude groups with
                // unread messages, so an unread archived group shows only in the inbox list.
                if (stateGroup == 0)//Inbox
                    return _database.Query<Group>("SELECT * FROM Groups" + tableGroupMembers + " WHERE ((StateGroup = ?) OR (CountMessagesNew > 0))" + AddTopicFilter + addAdmin, stateGroup);
                else
                    return _database.Query<Group>("SELECT * FROM Groups" + tableGroupMembers + " WHERE (StateGroup = ?) AND (CountMessagesNew <= 0)" + AddTopicFilter + addAdmin, stateGroup);
            }

        }

        public List<Group> GetAllGroups()
        {
            return _database.Query<Group>("SELECT * FROM Groups");
        }

        /// <summary>
        /// Builds the meetings inbox. Two topic fragments are kept because one branch appends to an
        /// existing WHERE and another starts from a bare table.
        /// </summary>
        public List<Meeting> GetAllMeetingsInbox(bool hasRecentMessage, bool plusOneMemeber, string idTopic)
        {
            string AddTopicFilter = string.Empty;
            string AddTopicFilterWhere = string.Empty;
            if (!string.IsNullOrEmpty(idTopic))
            {
                AddTopicFilter = " AND " + SelectTopicGroup(idTopic);
                AddTopicFilterWhere = " WHERE " + SelectTopicGroup(idTopic);
            }

            // Keeps meetings that have unread messages, are not yet accepted, or have a last
            // message on or after today minus InboxCountDays. Unlike the group inbox, StateGroup
            // is not checked.
            if (hasRecentMessage)
            {
                return _database.Query<Meeting>("SELECT * FROM Meetings WHERE (CountMessagesNew > 0 OR NOT Accepted OR (NOT DateLastMessage IS NULL AND DateLastMessage >= ?))" + AddTopicFilter, DateTime.Today.AddDays(-1 * GetInboxCountDays()));
            }
            else
            {

                // This branch ignores idTopic. It returns meetings dated from 18 months before
                // today onward whose member set has more than two GroupMembers rows, one row per
                // KeyMembers because of GROUP BY. A meeting with 3 member rows is kept and one
                // with 2 is dropped.
                if (plusOneMemeber)
                {
                    string sql = "SELECT Meetings.* FROM Meetings, GroupMembers WHERE (Meetings.WhenDateTime >= ?) AND (Meetings.KeyMembers = GroupMembers.KeyMembers) GROUP BY Meetings.KeyMembers HAVING COUNT(GroupMembers.KeyMembers) > 2";
                    return _database.Query<Meeting>(sql, DateTime.Today.AddMonths(-18));
                }
                else
                {
                    // AddTopicFilterWhere is empty when no topic is given, so this returns every
                    // meeting.
                    return _database.Query<Meeting>("SELECT * FROM Meetings" + AddTopicFilterWhere);
                }
            }
        }

        public List<Meeting> GetAllMeetings()
        {
            return _database.Query<Meeting>("SELECT * FROM Meetings");
        }

        /// <summary>
        /// Builds the task inbox. The topic fragments are chosen the same way as in
        /// GetAllMeetingsInbox.
        /// </summary>
        public List<TaskObj> GetAllTasksInbox(bool hasRecentMessage, string idTopic)
        {
            string AddTopicFilter = string.Empty;
            string AddTopicFilterWhere = string.Empty;
            if (!string.IsNullOrEmpty(idTopic))
            {
                AddTopicFilter = " AND " + SelectTopicGroup(idTopic);
                AddTopicFilterWhere = " WHERE " + SelectTopicGroup(idTopic); ;
            }

            // Adds a fourth condition to the usual unread, unaccepted and recent tests: any task
            // whose state is neither ended nor cancelled stays listed, however old its last
            // message. The bound values follow the placeholders left to right: cutoff date, ended
            // id, cancel id.
            if (hasRecentMessage)
            {
                return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE ((CountMessagesNew > 0) OR (NOT Accepted) OR (NOT DateLastMessage IS NULL AND DateLastMessage >= ?) OR (StateTaskObj <> ? AND StateTaskObj <> ?)) " + AddTopicFilter, DateTime.Today.AddDays(-1 * GetInboxCountDays()), StateTaskObjEnum.GetStateEndedId(), StateTaskObjEnum.GetStateCancelId());
            }
            else
            {
                return _database.Query<TaskObj>("SELECT * FROM TaskObjs" + AddTopicFilterWhere);
            }
        }

        public List<TaskObj> GetAllTasks()
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs");
        }

        /// <summary>
        /// Returns every task whose RepeatOriginalKeyGroup equals the given key.
        /// GetAllIGroupsToDeleteFromServer uses it to judge a whole series at once.
        /// </summary>
        public List<TaskObj> GetAllTasksRepeat(string keyGroupOriginal)
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE RepeatOriginalKeyGroup = ?", keyGroupOriginal);
        }

        public List<GroupLocal> GetAllGroupLocal()
        {
            return _database.Query<GroupLocal>("SELECT * FROM GroupsLocal");
        }

        /// <summary>
        /// Returns the first matching row, or null when no Groups row has this key.
        /// </summary>
        public Group GetGroup(string keyGroup)
        {
            return _database.Query<Group>("SELECT * FROM Groups WHERE KeyGroup = ?", keyGroup).FirstOrDefault();
        }

        public GroupLocal GetGroupLocal(string keyGroup)
        {
            return _database.Query<GroupLocal>("SELECT * FROM GroupsLocal WHERE KeyGroup = ?", keyGroup).FirstOrDefault();
        }



        /// <summary>
        /// Prefers a member flagged IsAdmin and otherwise falls back to any member of the set. The
        /// query has no ORDER BY, so which member the fallback picks is not fixed. Returns an empty
        /// string when the set has no members.
        /// </summary>
        public string GetAdminKeyUser(string keyMembers)
        {
            GroupMember item = _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyMembers = ? AND IsAdmin", keyMembers).FirstOrDefault();
            if (item != null)
                return item.KeyUser;

            item = _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyMembers = ?", keyMembers).FirstOrDefault();
            if (item != null)
                return item.KeyUser;

            return string.Empty;
        }

        /// <summary>
        /// Same two-step lookup as GetAdminKeyUser, but returns the member's profile key instead of
        /// the user key.
        /// </summary>
        public string GetAdminKeyUserProfile(string keyMembers)
        {
            GroupMember item = _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyMembers = ? AND IsAdmin", keyMembers).FirstOrDefault();
            if (item != null)
                return item.KeyUserProfile;
            item = _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyMembers = ?", keyMembers).FirstOrDefault();
            if (item != null)
                return item.KeyUserProfile;

            return string.Empty;
        }

        /// <summary>
        /// GroupMembers rows are keyed by keyMembers, an underscore and keyUser, so m1 and u7 give
        /// m1_u7. The membership and admin change methods below build the same composite key.
        /// </summary>
        public GroupMember GetGroupMember(string keyMembers, string keyUser)
        {
            return GetGroupMemberByKey(keyMembers + "_" + keyUser);
        }
        /// <summary>
        /// A user named in assignedTo counts as a participant without any query. Otherwise the user
        /// needs a membership row with IsParticipant set, and a missing row yields false.
        /// </summary>
        public bool GetIfIsParticipant(string keyMembers, string keyUser, string assignedTo)
        {
            if (assignedTo == keyUser)
                return true;

            var gm = GetGroupMember(keyMembers, keyUser);

            return gm != null && gm.IsParticipant;
        }

        /// <summary>
        /// Sets the IsParticipant column on the TaskObjs row with this KeyGroup. The next method
        /// sets it on every task that shares a member set instead.
        /// </summary>
        public void UpdateIsParticipantByKeyGroup(string keyGroup, bool isParticipant)
        {
            _database.Execute("UPDATE TaskObjs SET IsParticipant = ? WHERE KeyGroup = ?", isParticipant, keyGroup);
        }

        public void UpdateIsParticipantByKeyMembers(string keyMembers, bool isParticipant)
        {
            _database.Execute("UPDATE TaskObjs SET IsParticipant = ? WHERE KeyMembers = ?", isParticipant, keyMembers);
        }

        /// <summary>
        /// Matches the composite key built in GetGroupMember.
        /// </summary>
        public GroupMember GetGroupMemberByKey(string key)
        {
            return _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE Key = ?", key).FirstOrDefault();
        }

        /// <summary>
        /// The ORDER BY keeps the rows of each member set together in the full listing.
        /// </summary>
        public List<GroupMember> GetGroupMembers(string keyMembers)
        {
            //Al pasar un keyMembers vacio, será para sincronizar todos.
            if (string.IsNullOrEmpty(keyMembers))
                return _database.Query<GroupMember>("SELECT * FROM GroupMembers ORDER BY KeyMembers");
            else
                return _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyMembers = ?", keyMembers);
        }

        /// <summary>
        /// Counts every membership row of the set, whatever its acceptance state.
        /// </summary>
        public int GetGroupMembersCount(string keyMembers)
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM GroupMembers WHERE KeyMembers = ?", keyMembers);
        }

        /// <summary>
        /// Removes the local data of one item and returns the KeyGroups of folders it deleted. The
        /// local, message and pending-operation rows keyed by keyGroup go first, for every type.
        /// </summary>
        public List<string> DeleteIGroup(string idTypeGroup, string keyGroup, string keyMembers)
        {
            List<string> returnGroupsFolders = new List<string>();

            _database.Execute("DELETE FROM GroupsLocal WHERE KeyGroup = ?", keyGroup);
            _database.Execute("DELETE FROM Messages WHERE KeyGroup = ?", keyGroup);

            _database.Execute("DELETE FROM OperationsToSend WHERE KeyGroup = ?", keyGroup);

            // Folder branch. Only the folder's own rows are touched here; the source group it
            // hangs from is left in place.
            if (idTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
            { //Publications

                // A folder whose KeyGroup equals its KeyMembers has its own member set, so those
                // membership rows are deleted and its key is not returned. Any other folder's key
                // is returned instead.
                if (keyGroup == keyMembers)
                {

                    if (!string.IsNullOrEmpty(keyMembers))
                        //Es el Propio
                        _database.Execute("DELETE FROM GroupMembers WHERE KeyMembers = ?", keyMembers);
                }
                else
                { //Both, active Folders
                    returnGroupsFolders.Add(keyGroup);
                }
                // Runs for both folder cases, after the membership decision.
                _database.Execute("DELETE FROM Folders WHERE KeyGroup = ?", keyGroup);

            }
            else
            { //deleted all groups withs folders. 

                // Non-folder branch: removes the item's topic links first.
                _database.Execute("DELETE FROM TopicGroups WHERE KeyGroup = ?", keyGroup);


                // GetFolders returns the non-Pub folders whose KeyGroupSource is this item. Each
                // folder's local rows, messages, pending operations and Folders row are deleted
                // and its key added to the result. The lookup must run before anything that would
                // remove those Folders rows.
                foreach (Folder folderDelete in GetFolders(keyGroup))
                {
                    _database.Execute("DELETE FROM GroupsLocal WHERE KeyGroup = ?", folderDelete.KeyGroup);
                    _database.Execute("DELETE FROM Messages WHERE KeyGroup = ?", folderDelete.KeyGroup);
                    _database.Execute("DELETE FROM OperationsToSend WHERE KeyGroup = ?", folderDelete.KeyGroup);

                    _database.Execute("DELETE FROM Folders WHERE KeyGroup = ?", folderDelete.KeyGroup);
                    returnGroupsFolders.Add(folderDelete.KeyGroup);
                }

                // The guard keeps an empty keyMembers from deleting membership rows whose
                // KeyMembers is an empty string.
                if (!string.IsNullOrEmpty(keyMembers))
                    _database.Execute("DELETE FROM GroupMembers WHERE KeyMembers = ?", keyMembers);

                // The item's own row is deleted from the table that matches its type. A type
                // matching none of these four constants leaves the main row in place, even though
                // its related rows are already gone.
                if (idTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                { //Groups

                    _database.Execute("DELETE FROM Groups WHERE KeyGroup = ?", keyGroup);

                }
                else if (idTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                { //Chat, grupo de 2 personas

                    _database.Execute("DELETE FROM GroupDialog2s WHERE KeyGroup = ?", keyGroup);

                }
                else if (idTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                { //Meetings

                    _database.Execute("DELETE FROM Meetings WHERE KeyGroup = ?", keyGroup);

                }
                else if (idTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                { //Tasks

                    _database.Execute("DELETE FROM TaskObjs WHERE KeyGroup = ?", keyGroup);

                }

            }

            return returnGroupsFolders;
        }


        /// <summary>
        /// nomTable is spliced into the SQL, so it must name a table with Accepted, LastMessage,
        /// StateMessage, CountMessagesNew and KeyGroup columns. A count of zero or less clears the
        /// message preview and stores 0, so -2 is saved as 0. A positive count keeps the preview
        /// and stores the count.
        /// </summary>
        public void SetAccepted(string keyGroup, string nomTable, bool accepted, int countNewMessages)
        {
            if (countNewMessages <= 0)
            {
                 _database.Execute("UPDATE " + nomTable + " SET Accepted = ?, LastMessage = ?, StateMessage = ?, CountMessagesNew = ? WHERE KeyGroup = ?",
                                      accepted, string.Empty, string.Empty, 0, keyGroup);
            }
            else
            {
                _database.Execute("UPDATE " + nomTable + " SET Accepted = ?, CountMessagesNew = ? WHERE KeyGroup = ?", accepted, countNewMessages, keyGroup);
            }

        }

        /// <summary>
        /// Always clears the preview fields and sets DateLastMessage to NULL, then stores
        /// countMessages exactly as passed.
        /// </summary>
        public void SetAcceptedWithMessageNull(string keyGroup, string nomTable, bool accepted, int countMessages)
        {
            _database.Execute("UPDATE " + nomTable + " SET Accepted = ?, LastMessage = ?, StateMessage = ?, CountMessagesNew = ?, DateLastMessage = ? WHERE KeyGroup = ?",
                                      accepted, string.Empty, string.Empty, countMessages, null, keyGroup);
        }

        /// <summary>
        /// Writes only the descriptive and permission columns, matched by KeyGroup. Counters,
        /// Accepted, StateGroup and dates keep their stored values.
        /// </summary>
        public void UpdateGroup(Group group)
        {
            _database.Execute("UPDATE Groups SET Name = ?, NameToSearch = ?, Description = ?, PhotoGroup = ?,  OnlyAdminCanWrite = ?, MembershipListIsPrivate = ?,  IsPublic = ?, NeedAcceptance = ?, TypeGroup = ?,  Themes = ?,  Themes2 = ? WHERE KeyGroup = ?",
                               group.Name, group.NameToSearch, group.Description, group.PhotoGroup, group.OnlyAdminCanWrite, group.MembershipListIsPrivate, group.IsPublic, group.NeedAcceptance, group.TypeGroup, group.Themes, group.Themes2, group.KeyGroup);
        }

        /// <summary>
        /// columPermi is spliced in as a column name, so it must name a Groups column that holds a
        /// boolean.
        /// </summary>
        public void UpdateGroupPermis(string keyGroup, string columPermi, bool result)
        {
            _database.Execute("UPDATE Groups SET " + columPermi + " = ? WHERE KeyGroup = ?", result, keyGroup);
        }

        public Meeting GetMeeting(string keyGroup)
        {
            return _database.Query<Meeting>("SELECT * FROM Meetings WHERE KeyGroup = ?", keyGroup).FirstOrDefault();
        }

        /// <summary>
        /// Writes the editable meeting fields matched by KeyGroup. The argument order must follow
        /// the placeholders exactly, since sqlite-net binds them by position.
        /// </summary>
        public void UpdateMeeting(Meeting group)
        {
            _database.Execute("UPDATE Meetings SET Name = ?, NameToSearch = ?, Description = ?, PhotoGroup = ?, WhenDateTime = ?, Duration = ?, StateMeeting = ?, WhenIsWasArchived = ?, Place = ?, Address = ?, OnlyAdminCanWrite = ?, MembershipListIsPrivate = ?,  IsPublic = ?, NeedAcceptance = ? WHERE KeyGroup = ?",
                               group.Name, group.NameToSearch, group.Description, group.PhotoGroup, group.WhenDateTime, group.Duration, group.StateMeeting, group.WhenIsWasArchived, group.Place, group.Address, group.OnlyAdminCanWrite, group.MembershipListIsPrivate, group.IsPublic, group.NeedAcceptance, group.KeyGroup);
        }

        /// <summary>
        /// The topic filter depends on the view. The two topic views filter through TopicGroups,
        /// the two group views compare idTopic with KeyGroupParent, and every other view ignores
        /// idTopic.
        /// </summary>
        public List<Meeting> GetMeetingsList(MeetingsTasksTypeViewEnum idList, string idTopic)
        {
            string AddTopicFilter = string.Empty;
            if (!string.IsNullOrEmpty(idTopic))
            {
                if (idList == MeetingsTasksTypeViewEnum.ScheduleTopic ||
                    idList == MeetingsTasksTypeViewEnum.HistoricalEvents)
                    AddTopicFilter = " AND " + SelectTopicGroup(idTopic);
                else if (idList == MeetingsTasksTypeViewEnum.ScheduleEventsGroup ||
                    idList == MeetingsTasksTypeViewEnum.HistoricalEventsGroup)
                    AddTopicFilter = " AND KeyGroupParent = '" + EscapeSqlText(idTopic) + "'";
            }
            // Schedule views return meetings from today's midnight onward, earliest first.
            // Historical views return the 50 most recent meetings before today. HistoricalTasks,
            // Calendar and any other value return null rather than an empty list, so callers must
            // check for null.
            switch (idList)
            {
                case MeetingsTasksTypeViewEnum.ScheduleGeneral:
                case MeetingsTasksTypeViewEnum.ScheduleTopic:
                case MeetingsTasksTypeViewEnum.ScheduleEventsGroup:
                    return _database.Query<Meeting>($"SELECT * FROM Meetings WHERE (WhenDateTime >= ?) {AddTopicFilter} " +
                        "ORDER BY WhenDateTime ASC", DateTime.Today).ToList();

                case MeetingsTasksTypeViewEnum.HistoricalTasks:
                    return null;
                case MeetingsTasksTypeViewEnum.Calendar:
                    return null;
                case MeetingsTasksTypeViewEnum.HistoricalEvents:
                case MeetingsTasksTypeViewEnum.HistoricalEventsGroup:
                    return _database.Query<Meeting>($"SELECT * FROM Meetings WHERE (WhenDateTime < ?) {AddTopicFilter} " +
                        " ORDER BY WhenDateTime DESC LIMIT 50", DateTime.Today).ToList();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns meetings strictly between dateTime and today's midnight. For example, dateTime
        /// set to 30 days ago gives the past month, excluding today. A dateTime on or after today
        /// returns nothing.
        /// </summary>
        public List<Meeting> GetMeetingsIntervaleList(DateTime dateTime)
        {
            return _database.Query<Meeting>("SELECT * FROM Meetings WHERE (WhenDateTime < ?) AND (WhenDateTime > ?)  ORDER BY WhenDateTime ASC", DateTime.Today, dateTime).ToList();

        }

        /// <summary>
        /// Task version of the interval above. Tasks without a WhenStart are excluded.
        /// </summary>
        public List<TaskObj> GetTasksIntervaleList(DateTime dateTime)
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE NOT WhenStart IS NULL AND (WhenStart < ?) AND (WhenStart > ?)  ORDER BY WhenStart ASC", DateTime.Today, dateTime).ToList();

        }

        /// <summary>
        /// Window from date up to date plus one day, which spans one calendar day only if date is a
        /// midnight. Passing 10:00 would span 10:00 to 10:00 the next day.
        /// </summary>
        public List<Meeting> GetMeetingsListForDay(DateTime date)
        {
            return _database.Query<Meeting>("SELECT * FROM Meetings WHERE (WhenDateTime < ? AND WhenDateTime >= ?)  ORDER BY WhenDateTime ASC", date.AddDays(1), date).ToList();
        }

        /// <summary>
        /// Compares with DateTime.Now rather than today, so a meeting earlier today is returned
        /// once its start time has passed, while it is still confirmed or proposed.
        /// </summary>
        public List<Meeting> GetMeetingsToFinish()
        {
            return _database.Query<Meeting>("SELECT * FROM Meetings WHERE WhenDateTime < ? AND (StateMeeting = ? OR StateMeeting = ?)",
                DateTime.Now, StateMeetingEnum.GetStateConfirmedId(), StateMeetingEnum.GetStateProposedId());
        }

        /// <summary>
        /// onlysawIt writes just the SawIt flag. Otherwise all editable folder columns are written
        /// from the object.
        /// </summary>
        public void UpdateFolder(Folder folder, bool onlysawIt)
        {
            if (onlysawIt)
                _database.Execute("UPDATE Folders SET SawIt = ? WHERE KeyGroup = ?", folder.SawIt, folder.KeyGroup);
            else
                _database.Execute("UPDATE Folders SET Name = ?, NameToSearch = ?, Description = ?, PhotoGroup = ?,  OrderFolder = ?,  JsonItems = ?,  Owner= ?,  OwnerText= ?,  DateUpdated= ?,  SawIt= ?, IsGrid = ? WHERE KeyGroup = ?",
                                 folder.Name, folder.NameToSearch, folder.Description, folder.PhotoGroup, folder.OrderFolder, folder.JsonItems, folder.Owner, folder.OwnerText,
                                 folder.DateUpdated, folder.SawIt, folder.IsGrid, folder.KeyGroup);
        }

        public Folder GetFolder(string keyGroup)
        {
            return _database.Query<Folder>("SELECT * FROM Folders WHERE KeyGroup = ?", keyGroup).FirstOrDefault();
        }

        public TaskObj GetTaskObj(string keyGroup)
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE KeyGroup = ?", keyGroup).FirstOrDefault();
        }

        /// <summary>
        /// Writes every editable task column, matched by KeyGroup. The long argument list must stay
        /// in the same order as the placeholders.
        /// </summary>
        public void UpdateTaskObj(TaskObj group)
        {
            _database.Execute("UPDATE TaskObjs SET Name = ?, NameToSearch = ?, Description = ?, PhotoGroup = ?, WhenStart = ?, StateTaskObj = ?, AssignedTo = ?, FinishedBy = ?, WhenFinished = ?, CreatedBy = ?, "
                                 + "  WhenCreated = ?, WhenIsWasArchived = ?, Address = ?, Place = ?, Comments = ?, FinishAssigned = ?, FinishAutomatic = ?, TypeWF = ?, TypeSubWF = ?, JsonSubTasks = ?,"
                                 + " Priority = ?, Duration = ?, OnlyAdminCanWrite = ?, MembershipListIsPrivate = ?, IsPublic = ?, NeedAcceptance = ?, RepeatType = ?,  RepeatOriginalKeyGroup = ? WHERE KeyGroup = ?",
                               group.Name, group.NameToSearch, group.Description, group.PhotoGroup, group.WhenStart, group.StateTaskObj, group.AssignedTo,
                               group.FinishedBy, group.WhenFinished, group.CreatedBy, group.WhenCreated, group.WhenIsWasArchived, group.Address, group.Place, group.Comments,
                               group.FinishAssigned, group.FinishAutomatic, group.TypeWF,
                               group.TypeSubWF, group.JsonSubTasks, group.Priority, group.Duration, group.OnlyAdminCanWrite, group.MembershipListIsPrivate, group.IsPublic, group.NeedAcceptance, group.RepeatType, group.RepeatOriginalKeyGroup, group.KeyGroup);
        }

        /// <summary>
        /// idList 1 without a priority returns proposal, pending and in-control tasks that have no
        /// start date and are not Appointment type, oldest created first. With a priority it also
        /// includes expired tasks, keeps only that priority, allows any start date and orders by
        /// start. idList 2 returns expired tasks, optionally by priority.
        /// </summary>
        public List<TaskObj> GetTasksList(int idList, string priority, string idTopic)
        {
            string AddTopicFilter = string.Empty;
            if (!string.IsNullOrEmpty(idTopic))
            {
                AddTopicFilter = " AND " + SelectTopicGroup(idTopic);
            }
            if (idList == 1)
                if (string.IsNullOrEmpty(priority))
                    // CURRENT  PENDING  IN CONTROL
                    return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE (StateTaskObj = ? OR StateTaskObj = ? OR StateTaskObj = ?) AND (TypeWF <> ?) AND (WhenStart IS NULL) " + AddTopicFilter + " ORDER BY WhenCreated ASC",
                                            StateTaskObjEnum.GetStateProposalId(), StateTaskObjEnum.GetStatePendingId(), StateTaskObjEnum.GetStateInControlId(), TaskTypeWFEnum.Appointment).ToList();
                else
                    // CURRENT  PENDING  IN CONTROL
                    return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE (StateTaskObj = ? OR StateTaskObj = ? OR StateTaskObj = ? OR StateTaskObj = ?) AND (Priority = ?) AND (TypeWF <> ?) " + AddTopicFilter + " ORDER BY WhenStart ASC",
                                        StateTaskObjEnum.GetStateProposalId(), StateTaskObjEnum.GetStatePendingId(), StateTaskObjEnum.GetStateInControlId(), StateTaskObjEnum.GetStateExpiredId(), priority, TaskTypeWFEnum.Appointment).ToList();
            else
                if (idList == 2)
                if (string.IsNullOrEmpty(priority))
                    return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE (StateTaskObj = ?) " + AddTopicFilter + " ORDER BY WhenStart ASC",
                                        StateTaskObjEnum.GetStateExpiredId()).ToList();
                else
                    return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE (StateTaskObj = ?) AND (Priority = ?) " + AddTopicFilter + " ORDER BY WhenStart ASC",
                                        StateTaskObjEnum.GetStateExpiredId(), priority).ToList();
            // Reached for any idList other than 1 or 2.
            return null;
        }

        /// <summary>
        /// Schedule views return dated tasks from today onward. HistoricalTasks returns the 50
        /// latest cancelled or ended tasks that started before today, newest first. Every other
        /// view returns null.
        /// </summary>
        public List<TaskObj> GetTasksWithDateList(MeetingsTasksTypeViewEnum idList, string idTopic)
        {
            string AddTopicFilter = string.Empty;
            if (!string.IsNullOrEmpty(idTopic))
            {
                AddTopicFilter = " AND " + SelectTopicGroup(idTopic); ;
            }
            switch (idList)
            {
                case MeetingsTasksTypeViewEnum.ScheduleGeneral:
                case MeetingsTasksTypeViewEnum.ScheduleTopic:
                    return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE (NOT WhenStart IS NULL AND WhenStart >= ?) " + AddTopicFilter + " ORDER BY WhenStart ASC", DateTime.Today).ToList();
                case MeetingsTasksTypeViewEnum.HistoricalTasks:
                        return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE (NOT WhenStart IS NULL AND WhenStart < ?) AND (StateTaskObj = ? OR StateTaskObj = ?) " + AddTopicFilter + 
                            " ORDER BY WhenStart DESC LIMIT 50", 
                            DateTime.Today, StateTaskObjEnum.GetStateCancelId(), StateTaskObjEnum.GetStateEndedId()).ToList();
 
                case MeetingsTasksTypeViewEnum.Calendar:
                    return null;
                case MeetingsTasksTypeViewEnum.HistoricalEvents:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same one-day window as GetMeetingsListForDay, and it also needs date at midnight to
        /// cover one calendar day. Undated tasks are skipped.
        /// </summary>
        public List<TaskObj> GetTasksWithDateListForDay(DateTime date)
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE (NOT WhenStart IS NULL AND WhenStart < ? AND WhenStart >= ?) ORDER BY WhenStart ASC", date.AddDays(1), date).ToList();
        }

        /// <summary>
        /// Scheduled tasks whose start is before tomorrow's midnight, so anything due today or
        /// earlier.
        /// </summary>
        public List<TaskObj> GetTaskScheduled()
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE (NOT WhenStart IS NULL) AND (WhenStart < ?) AND (StateTaskObj = ?)",
                DateTime.Today.AddDays(1), StateTaskObjEnum.GetStateScheduledId()).ToList();
        }

        /// <summary>
        /// Tasks that do not finish automatically, in proposal, pending or scheduled state, whose
        /// start date is before today's midnight.
        /// </summary>
        public List<TaskObj> GetTaskToExpire()
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE NOT FinishAutomatic AND NOT (WhenStart IS NULL) AND (WhenStart < ?) AND (StateTaskObj = ? OR StateTaskObj = ? OR StateTaskObj = ?)",
                DateTime.Today, StateTaskObjEnum.GetStateProposalId(), StateTaskObjEnum.GetStatePendingId(), StateTaskObjEnum.GetStateScheduledId()).ToList();
        }

        /// <summary>
        /// Auto-finishing tasks whose start has passed by the current time and that are neither
        /// cancelled nor ended.
        /// </summary>
        public List<TaskObj> GetTaskToFinish()
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE NOT (WhenStart IS NULL) AND (WhenStart < ?) AND FinishAutomatic AND (StateTaskObj <> ? AND StateTaskObj <> ?)",
                DateTime.Now, StateTaskObjEnum.GetStateCancelId(), StateTaskObjEnum.GetStateEndedId()).ToList();
        }

        /// <summary>
        /// Both the table and the column names are spliced into the SQL. alarmsIds is stored as a
        /// single string value.
        /// </summary>
        public void UpdateAlarms(string nameTable, string nameColumnAlarms, string alarmsIds, string keyGroup)
        {
            _database.Execute("UPDATE " + nameTable + " SET " + nameColumnAlarms + " = ? WHERE KeyGroup = ?", alarmsIds, keyGroup);
        }


        public void UpdateCalendarId(string nameTable, string keyGroup, string calendarId)
        {
            _database.Execute("UPDATE " + nameTable + " SET CalendarId = ? WHERE KeyGroup = ?", calendarId, keyGroup);
        }

        /// <summary>
        /// Alarms due at or before the current time, earliest first.
        /// </summary>
        public List<AlarmStandBy> GetAlarms()
        {
            return _database.Query<AlarmStandBy>("SELECT * FROM AlarmStandBys WHERE WhenAlarm <= ? ORDER BY WhenAlarm ASC", DateTime.Now);
        }

        public List<AlarmStandBy> GetAlarmsGroup(string keyGroup)
        {
            return _database.Query<AlarmStandBy>("SELECT * FROM AlarmStandBys WHERE KeyGroup = ?", keyGroup);
        }

        public List<AlarmStandByRepeat> GetAlarmsRepeat(string keyAlarmOrigin)
        {
            return _database.Query<AlarmStandByRepeat>("SELECT * FROM AlarmStandByRepeats WHERE KeyOrigin = ?", keyAlarmOrigin);
        }

        public AlarmStandBy GetAlarm(string keyAlarm)
        {
            return _database.Query<AlarmStandBy>("SELECT * FROM AlarmStandBys WHERE Key = ?", keyAlarm).FirstOrDefault();
        }

        /// <summary>
        /// Chooses the lookup by the type constant. An unknown type returns null, just as a missing
        /// row does.
        /// </summary>
        public IGroup GetIGroup(string idTypeGroup, string keyGroup)
        {
            switch (idTypeGroup)
            {
                case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                    return GetGroup(keyGroup);
                case GroupBaseObj.TYPEGROUP_CONTACT:
                    return GetGroupDialog2(keyGroup);
                case GroupBaseObj.TYPEGROUP_MEETING:
                    return GetMeeting(keyGroup);
                case GroupBaseObj.TYPEGROUP_TASK:
                    return GetTaskObj(keyGroup);
                case GroupBaseObj.TYPEGROUP_FOLDER:
                    return GetFolder(keyGroup);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Excludes folders whose source type is Pub. Orders by OrderFolder, then by Name for ties.
        /// </summary>
        public List<Folder> GetFolders(string idGroup)
        {
            return _database.Query<Folder>("SELECT * FROM Folders WHERE IdTypeGroupSource <> ? AND KeyGroupSource = ? ORDER BY OrderFolder, Name", "Pub", idGroup);
        }
        /// <summary>
        /// Opposite filter to GetFolders: only folders of the given source type, such as Pub, that
        /// belong to one source key.
        /// </summary>
        public List<Folder> GetFoldersPubProfile(string idTypeProfile , string keyProfile)
        {
            return _database.Query<Folder>("SELECT * FROM Folders WHERE IdTypeGroupSource = ? AND KeyGroupSource = ? ORDER BY OrderFolder, Name", idTypeProfile, keyProfile);
        }

        /// <summary>
        /// At most 100 non-personal Pub folders, most recently updated first.
        /// </summary>
        public List<Folder> GetPublications(string keyPub)
        {
            string sql;
            if (string.IsNullOrEmpty(keyPub))
            {
                sql = "SELECT * FROM Folders WHERE IdTypeGroupSource = ? AND NOT IsPersonalGroup ORDER BY DateUpdated DESC LIMIT 100";
                return _database.Query<Folder>(sql, "Pub" );
            }
            else {

                // A key starting with u is matched against Owner, and any other key against
                // KeyGroupParent.
                if (keyPub.StartsWith("u"))
                {
                    sql = "SELECT * FROM Folders WHERE IdTypeGroupSource = ? AND Owner = ? AND NOT IsPersonalGroup ORDER BY DateUpdated DESC LIMIT 100";
                    return _database.Query<Folder>(sql, "Pub", keyPub);

                }
                else {
                    sql = "SELECT * FROM Folders WHERE IdTypeGroupSource = ? AND KeyGroupParent = ? AND NOT IsPersonalGroup ORDER BY DateUpdated DESC LIMIT 100";
                    return _database.Query<Folder>(sql, "Pub", keyPub);
                } 
            }

           
        }

        /// <summary>
        /// Because of LIMIT 1 the count is only ever 0 or 1, so the result works as a yes-or-no
        /// flag for any unread or unseen Pub folder.
        /// </summary>
        public int GetPublicationsCountNotSawIt()
        {
            string sql = "SELECT * FROM Folders WHERE (IdTypeGroupSource = ?) AND (NOT IsPersonalGroup) AND (CountMessagesNew > 0 OR NOT SawIt) LIMIT 1";
            return _database.Query<Folder>(sql, "Pub").Count;
        }

        /// <summary>
        /// Unlike GetFolders it does not filter on source type, so a Pub folder with the same
        /// source key can be returned.
        /// </summary>
        public Folder GetFirstFolder(string idGroup)
        {
            return _database.Query<Folder>("SELECT * FROM Folders WHERE KeyGroupSource = ? ORDER BY OrderFolder LIMIT 1", idGroup).FirstOrDefault();
        }

        /// <summary>
        /// MAX gives NULL when the source has no folders. That is read as a nullable int and turned
        /// into 0.
        /// </summary>
        public int GetFoldersMax(string idGroup)
        {
            int? max = _database.ExecuteScalar<int?>("SELECT MAX(OrderFolder) FROM Folders WHERE KeyGroupSource = ?", idGroup);
            if (max == null)
                return 0;
            else
                return (int)max;
        }

        /// <summary>
        /// Only private membership lists are trimmed. Every membership row except those of the new
        /// admin and the current user is deleted, and each removed member is returned as a
        /// (keyMembers, keyUser) pair. With members a, b and c, new admin a and current user b,
        /// only c is removed. When acceptance is needed and the new admin is the current user,
        /// nothing is removed.
        /// </summary>
        public List<(string, string)> ChangeMembershipList(string keyMembers, string keyUserNewAdmin, string keyUsercurrent, IGroup group)
        {
            List <(string, string)> returnList = new List<(string, string)>();

            if (group.MembershipListIsPrivate)
            {

                if (group.NeedAcceptance)
                {
                    if (keyUserNewAdmin != keyUsercurrent)
                    {
                        foreach (GroupMember member in GetGroupMembers(keyMembers))
                        {
                            if (member.Key != keyMembers + "_" + keyUserNewAdmin && member.Key != keyMembers + "_" + keyUsercurrent)
                            {
                                _database.Execute("DELETE FROM GroupMembers WHERE Key = ?", member.Key);
                                returnList.Add((keyMembers, member.KeyUser));
                            }
                        }
                    }
                }
                else
                {
                    foreach (GroupMember member in GetGroupMembers(keyMembers))
                    {
                        if (member.Key != keyMembers + "_" + keyUserNewAdmin && member.Key != keyMembers + "_" + keyUsercurrent)
                        {
                            _database.Execute("DELETE FROM GroupMembers WHERE Key = ?", member.Key);
                            returnList.Add((keyMembers, member.KeyUser));
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Sets IsAdmin on the new admin's row and clears it on the old admin's row in both
        /// branches. Only private lists are then trimmed through ChangeMembershipList; public lists
        /// return an empty list.
        /// </summary>
        public List<(string, string)> ChangeAdminGroup(string keyMembers, string keyUserNewAdmin, string keyUerOldAdmin, string keyUsercurrent, IGroup group)
        {
            List<(string, string)> returnList = new List<(string, string)>();

            if (group.MembershipListIsPrivate)
            {
                _database.Execute("UPDATE GroupMembers SET IsAdmin = ? WHERE Key = ?", true, keyMembers + "_" + keyUserNewAdmin);
                _database.Execute("UPDATE GroupMembers SET IsAdmin = ? WHERE Key = ?", false, keyMembers + "_" + keyUerOldAdmin);

                return ChangeMembershipList(keyMembers, keyUserNewAdmin, keyUsercurrent, group);
            }
            else
            {
                _database.Execute("UPDATE GroupMembers SET IsAdmin = ? WHERE Key = ?", true, keyMembers + "_" + keyUserNewAdmin);
                _database.Execute("UPDATE GroupMembers SET IsAdmin = ? WHERE Key = ?", false, keyMembers + "_" + keyUerOldAdmin);

                return returnList;
            }

        }

        /// <summary>
        /// Moves the user's membership row to the new profile and acceptance state. If a Pub
        /// folder's KeyGroup equals keyMembers, its source is repointed to the new profile key and
        /// its owner text to the profile description.
        /// </summary>
        public void ChangeProfileGroup(string keyMembers, UserProfile profileNew, string stateAcceptNew)
        {
            _database.Execute("UPDATE GroupMembers SET KeyUserProfile = ?, StateAccepted = ? WHERE Key = ?", 
                profileNew.Key, stateAcceptNew, keyMembers + "_" + profileNew.KeyUser);
            Folder folder = GetFolder(keyMembers);
            {
                if (folder != null && folder.IdTypeGroupSource == "Pub")
                    _database.Execute("UPDATE Folders SET KeyGroupSource = ?, OwnerText = ? WHERE KeyGroup = ?", 
                        profileNew.Key, profileNew.Description, keyMembers);
            }
        }

        /// <summary>
        /// nameTable is spliced in and must have StateGroup and KeyGroup columns.
        /// </summary>
        public void UpdateGroupStateGroup(string keyGroup, string nameTable, int state)
        {
            _database.Execute("UPDATE " + nameTable + " SET StateGroup = ? WHERE KeyGroup = ?", state, keyGroup);
        }


        public GroupDialog2 GetGroupDialog2(string keyGroup)
        {
            return _database.Query<GroupDialog2>("SELECT * FROM GroupDialog2s WHERE KeyGroup = ?", keyGroup).FirstOrDefault();
        }

        public List<GroupDialog2> GetAllGroupDialgo2s()
        {
            return _database.Query<GroupDialog2>("SELECT * FROM GroupDialog2s");
        }

        /// <summary>
        /// Same inbox and archive rules as GetAllGroupsInbox, applied to GroupDialog2s, without the
        /// type and admin filters.
        /// </summary>
        public List<GroupDialog2> GetAllGroupDialgo2sInbox(bool hasRecentMessage, int stateGroup, string idTopic)
        {
            string AddTopicFilter = string.Empty;
            if (!string.IsNullOrEmpty(idTopic))
            {
                AddTopicFilter = " AND " + SelectTopicGroup(idTopic);
            }

            if (hasRecentMessage)
            {
                if (stateGroup == 0)//Inbox
                    return _database.Query<GroupDialog2>("SELECT * FROM GroupDialog2s WHERE (CountMessagesNew > 0 OR NOT Accepted OR ((NOT DateLastMessage IS NULL AND DateLastMessage >= ?) AND (StateGroup = 0)))" + AddTopicFilter, DateTime.Today.AddDays(-1 * GetInboxCountDays()));
                else//Archived
                    return _database.Query<GroupDialog2>("SELECT * FROM GroupDialog2s WHERE CountMessagesNew <= 0 AND Accepted AND StateGroup = ?" + AddTopicFilter, stateGroup);

            }
            else
            {
                if (stateGroup == 0)//Inbox
                    return _database.Query<GroupDialog2>("SELECT * FROM GroupDialog2s WHERE ((StateGroup = ?) OR (CountMessagesNew > 0))" + AddTopicFilter, stateGroup);
                else
                    return _database.Query<GroupDialog2>("SELECT * FROM GroupDialog2s WHERE (StateGroup = ?) AND (CountMessagesNew <= 0)" + AddTopicFilter, stateGroup);
            }

        }

        /// <summary>
        /// Looks the dialog up by the combined key that GroupDialog2.MakeKeyUsers builds from the
        /// two users, and returns null when none exists.
        /// </summary>
        public GroupDialog2 GroupDialog2Exists(string keyUser1, string keyUser2)
        {
            string keyUsers = GroupDialog2.MakeKeyUsers(keyUser1, keyUser2);

            return _database.Query<GroupDialog2>("SELECT * FROM GroupDialog2s WHERE (KeyUsers = ?)", keyUsers).FirstOrDefault();
        }

        /// <summary>
        /// Returns the Groups in which the user's membership uses this profile. The three methods
        /// that follow run the same join for dialogs, meetings and tasks.
        /// </summary>
        public List<Group> GetAllGroupsFromProfile(string keyUser, string keyUserProfile)
        {
            string sql = "SELECT Groups.* FROM Groups, GroupMembers WHERE (Groups.KeyMembers = GroupMembers.KeyMembers) AND GroupMembers.KeyUser = ? AND GroupMembers.KeyUserProfile = ?";

            return _database.Query<Group>(sql, keyUser, keyUserProfile);
        }

        public List<GroupDialog2> GetAllGroupDialog2sFromProfile(string keyUser, string keyUserProfile)
        {
            string sql = "SELECT GroupDialog2s.* FROM GroupDialog2s, GroupMembers WHERE (GroupDialog2s.KeyMembers = GroupMembers.KeyMembers) AND GroupMembers.KeyUser = ? AND GroupMembers.KeyUserProfile = ?";
            return _database.Query<GroupDialog2>(sql, keyUser, keyUserProfile);
        }

        public List<Meeting> GetAllMeetingsFromProfile(string keyUser, string keyUserProfile)
        {
            string sql = "SELECT Meetings.* FROM Meetings, GroupMembers WHERE (Meetings.KeyMembers = GroupMembers.KeyMembers) AND GroupMembers.KeyUser = ? AND GroupMembers.KeyUserProfile = ?";
            return _database.Query<Meeting>(sql, keyUser, keyUserProfile);
        }

        public List<TaskObj> GetAllTasksFromProfile(string keyUser, string keyUserProfile)
        {
            string sql = "SELECT TaskObjs.* FROM TaskObjs, GroupMembers WHERE (TaskObjs.KeyMembers = GroupMembers.KeyMembers) AND GroupMembers.KeyUser = ? AND GroupMembers.KeyUserProfile = ?";
            return _database.Query<TaskObj>(sql, keyUser, keyUserProfile);
        }

        /// <summary>
        /// Same profile join, limited to Pub folders.
        /// </summary>
        public List<Folder> GetAllFoldersPubFromProfile(string keyUser, string keyUserProfile)
        {
            string sql = "SELECT Folders.* FROM Folders, GroupMembers WHERE (Folders.KeyMembers = GroupMembers.KeyMembers) AND GroupMembers.KeyUser = ? AND GroupMembers.KeyUserProfile = ? AND Folders.IdTypeGroupSource = ?";
            return _database.Query<Folder>(sql, keyUser, keyUserProfile, "Pub");
        }

        /// <summary>
        /// Returns true at the first membership of this user and profile whose set still belongs to
        /// a stored item. Membership rows whose set has no item are deleted while scanning. Because
        /// the loop stops at the first live item, later orphan rows survive that call.
        /// </summary>
        public bool ExistsMembers(string keyUser, string keyUserProfile)
        {
            List<GroupMember> list = _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyUser = ? AND KeyUserProfile = ?", keyUser, keyUserProfile);

            foreach (GroupMember gm in list)
            {
                if (GetIGroupFromMembers(gm.KeyMembers) != null)
                {
                    return true;
                }
                else {
                    //Grupo se ha eliminado sin borrar el grupo members
                    _database.Execute("DELETE FROM GroupMembers WHERE Key = ?", gm.Key);
                    }
            }
            return false;
        }

        public List<GroupMember> GetGroupMembersFromUserProfie(string keyUser, string keyUserProfile)
        {
            return _database.Query<GroupMember>("SELECT * FROM GroupMembers WHERE KeyUser = ? AND KeyUserProfile = ?", keyUser, keyUserProfile).ToList();
        }

        /// <summary>
        /// Checks Groups, GroupDialog2s, Meetings, TaskObjs and then Pub folders, in that order,
        /// and returns the first match. Non-Pub folders are never considered, and null means no
        /// table holds the set.
        /// </summary>
        public IGroup GetIGroupFromMembers(string keyMembers)
        {
            string sql = "SELECT * FROM Groups WHERE (KeyMembers = ?)";
            Group group = _database.Query<Group>(sql, keyMembers).FirstOrDefault();
            if (group != null)
                return group;

            sql = "SELECT * FROM GroupDialog2s WHERE (KeyMembers = ?)";
            GroupDialog2 group1 = _database.Query<GroupDialog2>(sql, keyMembers).FirstOrDefault();
            if (group1 != null)
                return group1;

            sql = "SELECT * FROM Meetings WHERE (KeyMembers = ?)";
            Meeting group2 = _database.Query<Meeting>(sql, keyMembers).FirstOrDefault();
            if (group2 != null)
                return group2;

            sql = "SELECT * FROM TaskObjs WHERE (KeyMembers = ?)";
            TaskObj group3 = _database.Query<TaskObj>(sql, keyMembers).FirstOrDefault();
            if (group3 != null)
                return group3;

            sql = "SELECT * FROM Folders WHERE (KeyMembers = ?) AND IdTypeGroupSource = ?";
            Folder group4 = _database.Query<Folder>(sql, keyMembers, "Pub").FirstOrDefault();
            if (group4 != null)
                return group4;

            return null;
        }

        /// <summary>
        /// Counts rows whose StateAccepted equals the string 2. The next method counts those that
        /// differ from it. Rows with a NULL StateAccepted match neither, so the two counts can add
        /// up to less than GetGroupMembersCount.
        /// </summary>
        public int GetGroupMembersCountAccepted(string keyMembers)
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM GroupMembers WHERE KeyMembers = ? AND StateAccepted = ?", keyMembers, "2");
        }

        public int GetGroupMembersCountAcceptedPending(string keyMembers)
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM GroupMembers WHERE KeyMembers = ? AND StateAccepted <> ?", keyMembers, "2");
        }

        /// <summary>
        /// True when any folder under the source has a message on or after dateLimit, or was
        /// updated on or after it.
        /// </summary>
        public bool TheFoldersHasMovements(string keyGroupSource, DateTime dateLimit)
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM Folders WHERE KeyGroupSource = ? AND ((NOT DateLastMessage IS NULL AND DateLastMessage >= ?) OR (DateUpdated >= ?))",
                keyGroupSource, dateLimit, dateLimit) > 0;
        }

        /// <summary>
        /// The first entry for a key wins and later ones are ignored, so each KeyGroup maps to
        /// exactly one table.
        /// </summary>
        private void AddDictToDelete(Dictionary<string, (IGroup group, string nameTable)> dict, string keyGroup, IGroup group, string nameTable)
        {
            if (!dict.ContainsKey(keyGroup))
                dict.Add(keyGroup, (group, nameTable));

        }

        /// <summary>
        /// Collects items the current user administers that are ready to be removed from the
        /// server, keyed by KeyGroup with the table each belongs to. These are archived
        /// non-personal groups, finished or cancelled meetings and tasks inactive for 7 days, each
        /// with its non-Pub folders, and stale Pub folders of the given profiles. Items already
        /// flagged IsDeletedFromServer are skipped.
        /// </summary>
        public Dictionary<string, (IGroup group, string nameTable)> GetAllIGroupsToDeleteFromServer(string keyUserCurrent, List<UserProfile> listProfilesKey)
        {
            Dictionary<string, (IGroup group, string nameTable)> returnDict = new Dictionary<string, (IGroup group, string nameTable)>();
            foreach (Group item in _database.Query<Group>("SELECT * FROM Groups, GroupMembers WHERE Groups.KeyMembers = GroupMembers.KeyMembers "
                + " AND GroupMembers.KeyUser = ? AND GroupMembers.IsAdmin AND NOT Groups.IsDeletedFromServer AND NOT Groups.IsPersonalGroup "
                + " AND Groups.StateGroup = ?", keyUserCurrent, (int)StateGroupEnum.Archived))
            {
                AddDictToDelete(returnDict, item.KeyGroup, item, "Groups");

                foreach (Folder folder in GetFolders(item.KeyGroup))
                    AddDictToDelete(returnDict, folder.KeyGroup, folder, "Folders");

            }


            // Uses the current time, so at 15:00 on the 20th the limit is 15:00 on the 13th.
            DateTime dateLimit = DateTime.Now.AddDays(-7); //7 Dias antes
            foreach (Meeting item in _database.Query<Meeting>("SELECT * FROM Meetings, GroupMembers WHERE Meetings.KeyMembers = GroupMembers.KeyMembers "
                + " AND GroupMembers.KeyUser = ? AND GroupMembers.IsAdmin AND NOT Meetings.IsDeletedFromServer "
                + " AND (Meetings.StateMeeting = ? OR Meetings.StateMeeting = ?)  AND (NOT Meetings.WhenIsWasArchived IS NULL AND Meetings.WhenIsWasArchived < ?) "
                + " AND (Meetings.DateLastMessage IS NULL OR Meetings.DateLastMessage < ?)",
                keyUserCurrent, StateMeetingEnum.GetStateFinishedId(), StateMeetingEnum.GetStateCancelledId(), dateLimit, dateLimit))
            {
                // Any recent folder activity keeps the meeting and its folders out of the result.
                if (TheFoldersHasMovements(item.KeyGroup, dateLimit) == false)
                {
                    AddDictToDelete(returnDict, item.KeyGroup, item, "Meetings");
                    foreach (Folder folder in GetFolders(item.KeyGroup))
                        AddDictToDelete(returnDict, folder.KeyGroup, folder, "Folders");
                }

            }

            // Records each repeat series after its first evaluation, so the other tasks of the
            // same series do not trigger the check again.
            Dictionary<string, bool> keysRepeat = new Dictionary<string, bool>();

            dateLimit = DateTime.Now.AddDays(-7); //7 Dias antes
            foreach (TaskObj item in _database.Query<TaskObj>("SELECT * FROM TaskObjs, GroupMembers WHERE TaskObjs.KeyMembers = GroupMembers.KeyMembers "
                + " AND GroupMembers.KeyUser = ? AND GroupMembers.IsAdmin AND NOT TaskObjs.IsDeletedFromServer "
                + " AND (TaskObjs.StateTaskObj = ? OR TaskObjs.StateTaskObj = ?)  AND (NOT TaskObjs.WhenIsWasArchived IS NULL AND TaskObjs.WhenIsWasArchived < ?) "
                + " AND (TaskObjs.DateLastMessage IS NULL OR TaskObjs.DateLastMessage < ?)",
                keyUserCurrent, StateTaskObjEnum.GetStateCancelId(), StateTaskObjEnum.GetStateEndedId(), dateLimit, dateLimit))
            {
                // A task outside any repeat series is judged alone, by the same folder-activity
                // rule used for meetings.
                if (string.IsNullOrEmpty(item.RepeatOriginalKeyGroup))
                {
                    if (TheFoldersHasMovements(item.KeyGroup, dateLimit) == false)
                    {
                        AddDictToDelete(returnDict, item.KeyGroup, item, "TaskObjs");
                        foreach (Folder folder in GetFolders(item.KeyGroup))
                            AddDictToDelete(returnDict, folder.KeyGroup, folder, "Folders");
                    }
                }
                else
                {
                    // A task in a repeat series triggers a check of the whole series, once per
                    // original key.
                    if (!keysRepeat.TryGetValue(item.RepeatOriginalKeyGroup, out bool result))
                    {
                        List<TaskObj> listTasks = GetAllTasksRepeat(item.RepeatOriginalKeyGroup);
                        bool theFirstOnlyCanDelete = true;
                        // Every task in the series must be cancelled or ended, archived before the
                        // limit, free of recent messages and without folder activity. The empty
                        // branch means a task passed, and the first task that fails ends the scan.
                        // A series of three with one task still pending adds nothing.
                        foreach (TaskObj itemTask in listTasks)
                        {
                            if ((itemTask.StateTaskObj == StateTaskObjEnum.GetStateCancelId() || itemTask.StateTaskObj == StateTaskObjEnum.GetStateEndedId()) &&
                                (itemTask.WhenIsWasArchived != null) && (itemTask.WhenIsWasArchived < dateLimit) &&
                                ((itemTask.DateLastMessage == null) || (itemTask.DateLastMessage < dateLimit)) && (TheFoldersHasMovements(itemTask.KeyGroup, dateLimit) == false))
                            {

                            }
                            else
                            {
                                theFirstOnlyCanDelete = false;
                                break;
                            }
                        }

                        if (theFirstOnlyCanDelete)
                        {
                            // Folders of every task in the series are added, not just those of the
                            // task that triggered the check.
                            foreach (TaskObj itemTask in listTasks)
                            {
                                foreach (Folder folder in GetFolders(itemTask.KeyGroup))
                                    AddDictToDelete(returnDict, folder.KeyGroup, folder, "Folders");
                            }

                            // The loaded task's KeyGroup is overwritten in memory with the
                            // original key, so one entry stands for the whole series. The object
                            // stored in the result carries this changed key.
                            item.KeyGroup = item.RepeatOriginalKeyGroup;
                            AddDictToDelete(returnDict, item.KeyGroup, item, "TaskObjs");
                        }
                        // The outcome is stored even when it is false, so later tasks of a
                        // rejected series are skipped as well.
                        keysRepeat.Add(item.RepeatOriginalKeyGroup, theFirstOnlyCanDelete);
                    }

                }
            }


            //Others profiles?
            foreach (UserProfile item in listProfilesKey)
            {

                // For each profile, non-personal Pub folders sourced from it that were last
                // updated more than 15 days before today's midnight.
                foreach (Folder folderPub in _database.Query<Folder>("SELECT * FROM Folders "
                     + " WHERE NOT IsDeletedFromServer AND IdTypeGroupSource = ? AND KeyGroupSource = ? AND DateUpdated < ? AND NOT IsPersonalGroup",
                    "Pub", item.Key, DateTime.Today.AddDays(-15)))
                {
                    AddDictToDelete(returnDict, folderPub.KeyGroup, folderPub, "Folders");
                }

            }

            return returnDict;
        }

        /// <summary>
        /// Sets the flag on the row with this KeyGroup. For TaskObjs it also sets it on every task
        /// whose RepeatOriginalKeyGroup equals the key that TaskObjRepeat.GetKeyGroupOriginal
        /// derives, so one call covers a whole series.
        /// </summary>
        public void UpdateIsDeletedFromServer(string nameTable, string keyGroup, bool value)
        {
            _database.Execute("UPDATE " + nameTable + " SET IsDeletedFromServer = ? WHERE KeyGroup = ?", value, keyGroup);
            if (nameTable == "TaskObjs")
                _database.Execute("UPDATE " + nameTable + " SET IsDeletedFromServer = ? WHERE RepeatOriginalKeyGroup = ?", value, TaskObjRepeat.GetKeyGroupOriginal(keyGroup));

        }

        /// <summary>
        /// With a keyGroup, sums CountMessagesNew for that row in the table that
        /// TypeGroupViewModel.GetNameTable names for idTypeGroup. With only a topic, sums four
        /// tables picked by type codes, matching TopicPersonalIds by exact equality. With neither,
        /// returns 0.
        /// </summary>
        public int CountNewMessages(string idTypeGroup, string keyGroup, string idTopic)
        {
            if (!string.IsNullOrEmpty(keyGroup))
            {
                string nameTable = TypeGroupViewModel.GetNameTable(idTypeGroup);
                return _database.ExecuteScalar<int>("SELECT SUM(CountMessagesNew) " +
                        " FROM " + nameTable + " WHERE KeyGroup = ? ", keyGroup);
            }

            if (!string.IsNullOrEmpty(idTopic))
            {
                string nameTable = TypeGroupViewModel.GetNameTable("1");
                int count1 = _database.ExecuteScalar<int>("SELECT SUM(CountMessagesNew) " +
                        " FROM " + nameTable + " WHERE TopicPersonalIds = ? ", idTopic);

                nameTable = TypeGroupViewModel.GetNameTable("5");
                int count1b = _database.ExecuteScalar<int>("SELECT SUM(CountMessagesNew) " +
                        " FROM " + nameTable + " WHERE TopicPersonalIds = ? ", idTopic);

                nameTable = TypeGroupViewModel.GetNameTable("2");
                int count2 = _database.ExecuteScalar<int>("SELECT SUM(CountMessagesNew) " +
                        " FROM " + nameTable + " WHERE TopicPersonalIds = ? ", idTopic);

                nameTable = TypeGroupViewModel.GetNameTable("3");
                int count3 = _database.ExecuteScalar<int>("SELECT SUM(CountMessagesNew) " +
                        " FROM " + nameTable + " WHERE TopicPersonalIds = ? ", idTopic);


                return count1 + count1b + count2 + count3;
            }

            return 0;
        }

        /// <summary>
        /// Decides which PhotoGroup value to send for a folder, comparing the stored value with the
        /// new one. beforeZip returns the stored value when FuncUtil.HasExtensionZip accepts it,
        /// and is empty otherwise. With nothing stored, the new value is returned unchanged.
        /// </summary>
        public string FolderGetPhotoGroupToServer(string keyFolder, string photoGroupNew, out string beforeZip)
        {
            string photoGroupOld = _database.ExecuteScalar<string>("SELECT PhotoGroup From Folders Where KeyGroup = ?", keyFolder);
            if (string.IsNullOrEmpty(photoGroupOld))
            {
                beforeZip = string.Empty;
                return photoGroupNew;
            }

            if (FuncUtil.HasExtensionZip(photoGroupOld))
                beforeZip = photoGroupOld;
            else
                beforeZip = string.Empty;

            // An empty new value returns an empty string when the stored one is a zip, and keeps
            // the stored value otherwise.
            if (string.IsNullOrEmpty(photoGroupNew))
            {
                if (!string.IsNullOrEmpty(beforeZip))
                    return string.Empty;
                else
                    return photoGroupOld;
            }
            else
            {
                // A new value always replaces a stored zip, and an identical value needs no
                // merging.
                if (!string.IsNullOrEmpty(beforeZip))
                    return photoGroupNew;
                if (photoGroupOld == photoGroupNew)
                    return photoGroupNew;

                // Incoming entries not already stored are appended in order. For example, stored
                // "a,b" with new "b,c" gives "a,b,c". Stored entries are never removed here.
                string[] storedEntries = photoGroupOld.Split(',');
                string[] incomingEntries = photoGroupNew.Split(',');

                string merged = photoGroupOld;
                foreach (string incomingEntry in incomingEntries)
                {
                    // Matching is an exact, case-sensitive comparison of whole entries between the
                    // commas.
                    if (!storedEntries.Contains(incomingEntry))
                    {
                        merged += "," + incomingEntry;
                    }
                }

                return merged;
            }
        }


        /// <summary>
        /// adWhere tracks whether WHERE has been written yet, so each optional filter joins with
        /// WHERE or AND. A state filter is always added, so every date branch below joins with AND.
        /// limit is formatted into the SQL: 0 returns no rows, and SQLite reads a negative LIMIT as
        /// no limit.
        /// </summary>
        public List<Group> SearchTextGroups(string text, DateTime? dateStart, DateTime? dateEnd, string topicsIds, int limit, bool controlDeleted, bool archived, string createBy, string keyUser)
        {
            List<Group> listResult = new List<Group>();
            string adWhere = string.Empty;
            string sql = "SELECT * FROM Groups as g";
            // A keyUser keeps only groups in which that user has a membership row.
            if (!string.IsNullOrEmpty(keyUser))
            {
                sql += ", GroupMembers as gm WHERE g.KeyMembers = gm.KeyMembers AND gm.KeyUser = '" + EscapeSqlText(keyUser) + "'";
                adWhere = " AND ";
            }
            else
            {
                adWhere = " WHERE ";
            }


            if (!string.IsNullOrEmpty(text))
            {
                // The text is passed through FuncUtil.GetDescriptionToLower and matched as a
                // substring of NameToSearch. Only quotes are escaped, so a % or _ in the text
                // still acts as a LIKE wildcard.
                sql += adWhere + "g.NameToSearch LIKE '%" + EscapeSqlText(FuncUtil.GetDescriptionToLower(text)) + "%'";
                adWhere = " AND ";
            }

            if (controlDeleted)
            {
                sql += adWhere + "NOT g.IsDeletedFromServer";
                adWhere = " AND ";
            }

            // Returns only the Archived or only the Active state; groups in any other state never
            // appear.
            if (archived)
            {
                sql += adWhere + "g.StateGroup = " + ((int)StateGroupEnum.Archived).ToString();
                adWhere = " AND ";
            } else {
                sql += adWhere + "g.StateGroup = " + ((int)StateGroupEnum.Active).ToString();
                adWhere = " AND ";
            }

            if (!string.IsNullOrEmpty(createBy))
            {
                sql += adWhere + "g.CreatedBy = '" + EscapeSqlText(createBy) + "'";
                adWhere = " AND ";
            }

            if (!string.IsNullOrEmpty(topicsIds))
            {
                sql += adWhere + SelectTopicGroupList(topicsIds);
                adWhere = " AND ";
            }

            // One day is added to dateEnd so the end date counts in full: the 1st to the 5th
            // covers up to midnight before the 6th. Groups with no message at all always pass the
            // date test.
            if (dateStart != null && dateEnd != null)
            {
                sql += adWhere + "((g.DateLastMessage >= ? AND g.DateLastMessage < ?) OR (g.DateLastMessage IS NULL))";

                sql += string.Format(" ORDER BY g.DateLastMessage ASC LIMIT {0}", limit);

                listResult = _database.Query<Group>(sql, dateStart , dateEnd.Value.AddDays(1));
                    return listResult;
            }

            if (dateStart != null && dateEnd == null)
            {
                sql += adWhere + " (g.DateLastMessage >= ? OR g.DateLastMessage IS NULL)";

                sql += string.Format(" ORDER BY g.DateLastMessage ASC LIMIT {0}", limit);

                listResult = _database.Query<Group>(sql, dateStart);
                    return listResult;
            }

            if (dateStart == null && dateEnd != null)
            {
                sql += adWhere + " (g.DateLastMessage < ? OR g.DateLastMessage IS NULL)";

                sql += string.Format(" ORDER BY g.DateLastMessage ASC LIMIT {0}", limit);

                listResult = _database.Query<Group>(sql, dateEnd.Value.AddDays(1));
                    return listResult;
            }


            //nulls
            sql += string.Format(" ORDER BY g.DateLastMessage ASC LIMIT {0}", limit);
            // With no dates the limit still applies. In ascending order SQLite puts NULL
            // DateLastMessage values first.
            listResult = _database.Query<Group>(sql);

            return listResult;
        }

        /// <summary>
        /// keyUser and createBy both restrict by membership, and when both are given a dialog
        /// matching either user is kept. The date, state and limit rules match SearchTextGroups.
        /// </summary>
        public List<GroupDialog2> SearchTextGroupDialogs(string text, DateTime? dateStart, DateTime? dateEnd, string keyUserNow, string topicsIds, int limit, bool controlDeleted, bool archived, string createBy, string keyUser)
        {
            string adWhere = string.Empty;
            

            List<GroupDialog2> listResult = new List<GroupDialog2>();
            string sql = "SELECT * FROM GroupDialog2s as g";
            if (!string.IsNullOrEmpty(keyUser) || !string.IsNullOrEmpty(createBy))
            {
                sql += ", GroupMembers as gm WHERE g.KeyMembers = gm.KeyMembers";
                if (!string.IsNullOrEmpty(keyUser) && !string.IsNullOrEmpty(createBy))
                {
                    sql += " AND (gm.KeyUser = '" + EscapeSqlText(keyUser) + "' OR gm.KeyUser = '" + EscapeSqlText(createBy) + "')";
                }
                else if (!string.IsNullOrEmpty(keyUser))
                {
                    sql += " AND gm.KeyUser = '" + EscapeSqlText(keyUser) + "'";
                }
                else 
                {
                    sql += " AND gm.KeyUser = '" + EscapeSqlText(createBy) + "'";

                }
                adWhere = " AND ";
            }else
            {
                adWhere = " WHERE ";
            }



            if (!string.IsNullOrEmpty(text))
            {
                // Dialogs have no searchable name, so the text is matched against the nicknames of
                // members other than keyUserNow, through UserProfiles joined to GroupMembers.
                sql = sql + adWhere + "g.KeyMembers in (SELECT DISTINCT KeyMembers FROM UserProfiles,GroupMembers WHERE UserProfiles.NicknameToSearch LIKE '%" + EscapeSqlText(FuncUtil.GetDescriptionToLower(text)) + "%' AND UserProfiles.KeyUser <> '" + EscapeSqlText(keyUserNow) + "'  AND UserProfiles.KeyUser = GroupMembers.KeyUser)";
                adWhere = " AND ";
            }

            if (controlDeleted)
            {
                sql = sql + adWhere + " NOT g.IsDeletedFromServer";
                adWhere = " AND ";
            }

            if (archived)
            {
                sql = sql + adWhere + " g.StateGroup = " + ((int)StateGroupEnum.Archived).ToString();
                adWhere = " AND ";
            }else {
                sql = sql + adWhere + " g.StateGroup = " + ((int)StateGroupEnum.Active).ToString();
                adWhere = " AND ";
            }

            if (!string.IsNullOrEmpty(topicsIds))
            {
                sql = sql + adWhere + SelectTopicGroupList(topicsIds);
                adWhere = " AND ";
            }

            if (dateStart != null && dateEnd != null)
            {

                sql = sql + adWhere + " ((g.DateLastMessage >= ? AND g.DateLastMessage < ?) OR (g.DateLastMessage IS NULL)) ";

                sql += string.Format(" ORDER BY g.DateLastMessage ASC LIMIT {0}", limit);

                listResult = _database.Query<GroupDialog2>(sql, dateStart, dateEnd.Value.AddDays(1));
                    return listResult;
            }
            if (dateStart != null && dateEnd == null)
            {
                sql = sql + adWhere + " (g.DateLastMessage >= ? OR g.DateLastMessage IS NULL)";

                sql += string.Format(" ORDER BY g.DateLastMessage ASC LIMIT {0}", limit);

                listResult = _database.Query<GroupDialog2>(sql, dateStart);
                    return listResult;
            }

            if (dateStart == null && dateEnd != null)
            {
                sql = sql + adWhere + " (g.DateLastMessage < ? OR g.DateLastMessage IS NULL)";
                sql += string.Format(" ORDER BY g.DateLastMessage ASC LIMIT {0}", limit);
                listResult = _database.Query<GroupDialog2>(sql, dateEnd.Value.AddDays(1));
                    return listResult;
            }

            //Nulls
            sql += string.Format(" ORDER BY g.DateLastMessage ASC LIMIT {0}", limit);
            listResult = _database.Query<GroupDialog2>(sql);

            return listResult;
        }

        /// <summary>
        /// Filters on WhenDateTime and, unlike the group searches, excludes meetings without a date
        /// whenever a date bound is given. There is no archived filter.
        /// </summary>
        public List<Meeting> SearchTextMeetings(string text, DateTime? dateStart, DateTime? dateEnd, string topicsIds, int limit, bool controlDeleted, string createBy, string keyUser)
        {
            List<Meeting> listResult = new List<Meeting>();
            string adWhere = string.Empty;
            string sql = "SELECT * FROM Meetings as g";
            if (!string.IsNullOrEmpty(keyUser))
            {
                sql += ", GroupMembers as gm WHERE g.KeyMembers = gm.KeyMembers AND gm.KeyUser = '" + EscapeSqlText(keyUser) + "'";
                adWhere = " AND ";
            }
            else
            {
                adWhere = " WHERE ";
            }

            if (!string.IsNullOrEmpty(text))
            {
                sql += adWhere + " g.NameToSearch LIKE '%" + EscapeSqlText(FuncUtil.GetDescriptionToLower(text)) + "%'";
                adWhere = " AND ";
            }

            if (controlDeleted)
            {

                sql += adWhere + " NOT g.IsDeletedFromServer";
                adWhere = " AND ";
            }

            if (!string.IsNullOrEmpty(createBy))
            {
                sql += adWhere + "g.CreatedBy = '" + EscapeSqlText(createBy) + "'";
                adWhere = " AND ";
            }
            if (!string.IsNullOrEmpty(topicsIds))
            {
                sql += adWhere + SelectTopicGroupList(topicsIds);
                adWhere = " AND ";
            }

            if (dateStart != null && dateEnd != null)
            {
                sql += adWhere + " g.WhenDateTime >= ? AND g.WhenDateTime < ?";
                sql += string.Format(" ORDER BY g.WhenDateTime ASC LIMIT {0}", limit);
                listResult = _database.Query<Meeting>(sql, dateStart, dateEnd.Value.AddDays(1));
            }
            else if (dateStart != null && dateEnd == null)
            {
                sql += adWhere + " g.WhenDateTime >= ?";
                sql += string.Format(" ORDER BY g.WhenDateTime ASC LIMIT {0}", limit);
                listResult = _database.Query<Meeting>(sql, dateStart);
            }
            else if (dateStart == null && dateEnd != null)
            {
                sql += adWhere + " g.WhenDateTime < ?";

                sql += string.Format(" ORDER BY g.WhenDateTime ASC LIMIT {0}", limit);

                listResult = _database.Query<Meeting>(sql, dateEnd.Value.AddDays(1));
            }
            else
            {
                //nulls
                sql += string.Format(" ORDER BY g.WhenDateTime ASC LIMIT {0}", limit);
                listResult = _database.Query<Meeting>(sql );
            }
            // Copies the meeting time into DateLastMessage in memory only, without saving it, so
            // the results carry a date in that field.
            foreach (Meeting item in listResult)
            {
                item.DateLastMessage = item.WhenDateTime;
            }

            return listResult;
        }

        /// <summary>
        /// TypeWF is always filtered, so the WHERE clause already exists and typeTask is the first
        /// value bound in every branch below. Undated tasks always pass the date filters.
        /// </summary>
        public List<TaskObj> SearchTextTaskObj(string text, DateTime? dateStart, DateTime? dateEnd, TaskTypeWFEnum typeTask, string topicsIds, int limit, bool controlDeleted, string createBy, string keyUser)
        {
            List<TaskObj> listResult = new List<TaskObj>();
            string sql = "";
            sql = "SELECT * FROM TaskObjs as g";
            if (!string.IsNullOrEmpty(keyUser))
            {
                sql += ", GroupMembers as gm WHERE g.KeyMembers = gm.KeyMembers AND gm.KeyUser = '" + EscapeSqlText(keyUser) + "' AND g.TypeWF = ? ";
            }
            else
            {
                sql += " WHERE g.TypeWF = ? ";
            }

            if (!string.IsNullOrEmpty(text))
            {
                sql = sql + " AND g.NameToSearch LIKE '%" + EscapeSqlText(FuncUtil.GetDescriptionToLower(text)) + "%'";
            }

            if (controlDeleted)
            {
                sql += " AND NOT g.IsDeletedFromServer";
            }

            if (!string.IsNullOrEmpty(createBy))
            {
                sql = sql + " AND g.CreatedBy = '" + EscapeSqlText(createBy) + "'";
            }

            if (!string.IsNullOrEmpty(topicsIds))
            {
                sql = sql + " AND " + SelectTopicGroupList(topicsIds);
            }

            if (dateStart != null && dateEnd != null)
            {
                sql += " AND ((g.WhenStart >= ? AND g.WhenStart < ?) OR (g.WhenStart IS NULL))";
                sql += string.Format(" ORDER BY g.WhenStart ASC LIMIT {0}", limit);
                listResult = _database.Query<TaskObj>(sql, typeTask, dateStart, dateEnd.Value.AddDays(1));
            }
            else if (dateStart != null && dateEnd == null)
            {
                sql += " AND (g.WhenStart >= ? OR g.WhenStart IS NULL)";
                sql += string.Format(" ORDER BY g.WhenStart ASC LIMIT {0}", limit);
                listResult = _database.Query<TaskObj>(sql, typeTask, dateStart);
            }
            else if (dateStart == null && dateEnd != null)
            {
                sql += " AND (g.WhenStart < ? OR g.WhenStart IS NULL)";
 
                sql += string.Format(" ORDER BY g.WhenStart ASC LIMIT {0}", limit);

                listResult = _database.Query<TaskObj>(sql, typeTask, dateEnd.Value.AddDays(1));
            }
            else
            {
                //nulls
                sql += string.Format(" ORDER BY g.WhenStart ASC LIMIT {0}", limit);

                listResult = _database.Query<TaskObj>(sql, typeTask);
            }
            foreach (TaskObj item in listResult)
            {
                // Only dated tasks get WhenStart copied into DateLastMessage, in memory only.
                // Undated tasks keep their stored last-message date.
                if (item.WhenStart != null)
                    item.DateLastMessage = item.WhenStart;
            }

            return listResult;

        }

        /// <summary>
        /// keyUserNow and createBy both filter on Owner, so when both are given they must be equal
        /// for any folder to match. Dates apply to DateUpdated, and folders without one are
        /// excluded.
        /// </summary>
        public List<Folder> SearchTextFolder(string text, string keyUserNow, DateTime? dateStart, DateTime? dateEnd, int limit, string idTypeGroups, bool controlDeleted, string createBy, string keyUser)
        {
            List<Folder> listResult = new List<Folder>();
            string adWhere = string.Empty;
            string sql = "SELECT * FROM Folders as g";

            if (!string.IsNullOrEmpty(keyUser))
            {
                sql += ", GroupMembers as gm WHERE g.KeyMembers = gm.KeyMembers AND gm.KeyUser = '" + EscapeSqlText(keyUser) + "'";
                adWhere = " AND ";
            }
            else
            {
                adWhere = " WHERE ";
            }

            if (!string.IsNullOrEmpty(keyUserNow))
            {
                sql = sql + adWhere + "g.Owner = '" + EscapeSqlText(keyUserNow) + "'";
                adWhere = " AND ";

            }
            if (!string.IsNullOrEmpty(createBy))
            {
                sql = sql + adWhere + "g.Owner = '" + EscapeSqlText(createBy) + "'";
                adWhere = " AND ";
            }


            if (!string.IsNullOrEmpty(text))
            {
                sql =  sql + adWhere + "g.NameToSearch LIKE '%" + EscapeSqlText(FuncUtil.GetDescriptionToLower(text)) + "%'";
                adWhere = " AND ";
            }

            if (controlDeleted)
            {
                sql =  sql + adWhere + "NOT g.IsDeletedFromServer";
                adWhere = " AND ";
            }

            // idTypeGroups is inserted verbatim and must be a quoted, comma-separated list. Any
            // list other than exactly 'Pub' also excludes Pub rows, so a list mixing 'Pub' with
            // other types returns no Pub folders.
            if (!string.IsNullOrEmpty(idTypeGroups))
            {
                sql = sql + adWhere + "g.IdTypeGroupSource IN (" + idTypeGroups + ") ";
                adWhere = " AND ";

                if (idTypeGroups != "'Pub'")
                    sql = sql + adWhere + "g.IdTypeGroupSource <> 'Pub'";
            }

            if (dateStart != null && dateEnd != null)
            {
                sql = sql + adWhere + "(g.DateUpdated >= ? AND g.DateUpdated < ?) ";

                sql += string.Format(" ORDER BY g.DateUpdated ASC LIMIT {0}", limit);
              

                listResult = _database.Query<Folder>(sql, dateStart, dateEnd.Value.AddDays(1));
                    return listResult;
            }
            if (dateStart != null && dateEnd == null)
            {
                sql = sql + adWhere + "(g.DateUpdated >= ?)";

                sql += string.Format(" ORDER BY g.DateUpdated ASC LIMIT {0}", limit);

                listResult = _database.Query<Folder>(sql, dateStart);
                    return listResult;
            }

            if (dateStart == null && dateEnd != null)
            {
                sql = sql + adWhere + "(g.DateUpdated < ?)";
                sql += string.Format(" ORDER BY g.DateUpdated ASC LIMIT {0}", limit);

                listResult = _database.Query<Folder>(sql, dateEnd.Value.AddDays(1));

                    return listResult;
            }

            //NULLS
            sql += string.Format(" ORDER BY g.DateUpdated ASC LIMIT {0}", limit);

            listResult = _database.Query<Folder>(sql);
            return listResult;
        }

        /// <summary>
        /// Checks TaskObjs, Groups, GroupDialog2s and Meetings in that order and stops at the first
        /// table with unread messages. Folders are not checked, and a topic must equal
        /// TopicPersonalIds exactly.
        /// </summary>
        public bool ThereAreMessagesNotRead(string idTopic)
        {
            if (string.IsNullOrEmpty(idTopic))
            {
                if (_database.ExecuteScalar<int>("SELECT COUNT(*) FROM TaskObjs WHERE CountMessagesNew > 0") > 0)
                    return true;
                if (_database.ExecuteScalar<int>("SELECT COUNT(*) FROM Groups WHERE CountMessagesNew > 0") > 0)
                    return true;
                if (_database.ExecuteScalar<int>("SELECT COUNT(*) FROM GroupDialog2s WHERE CountMessagesNew > 0") > 0)
                    return true;
                if (_database.ExecuteScalar<int>("SELECT COUNT(*) FROM Meetings WHERE CountMessagesNew > 0") > 0)
                    return true;
            }
            else
            {
                if (_database.ExecuteScalar<int>("SELECT COUNT(*) FROM TaskObjs WHERE CountMessagesNew > 0 AND TopicPersonalIds = ?", idTopic) > 0)
                    return true;
                if (_database.ExecuteScalar<int>("SELECT COUNT(*) FROM Groups WHERE CountMessagesNew > 0 AND TopicPersonalIds = ?", idTopic) > 0)
                    return true;
                if (_database.ExecuteScalar<int>("SELECT COUNT(*) FROM GroupDialog2s WHERE CountMessagesNew > 0 AND TopicPersonalIds = ?", idTopic) > 0)
                    return true;
                if (_database.ExecuteScalar<int>("SELECT COUNT(*) FROM Meetings WHERE CountMessagesNew > 0 AND TopicPersonalIds = ?", idTopic) > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// nameTable is spliced in and must have CalendarId and KeyGroup columns.
        /// </summary>
        public string GetCalendarId(string nameTable, string keyGroup)
        {
            return _database.ExecuteScalar<string>("SELECT CalendarId FROM " + nameTable + " WHERE KeyGroup = ?", keyGroup);
        }

        public bool GetAccepted(string nameTable, string keyGroup)
        {
            return _database.ExecuteScalar<bool>("SELECT Accepted FROM " + nameTable + " WHERE KeyGroup = ?", keyGroup);
        }

        /// <summary>
        /// Returns the personal folder of the given source, or null when none exists.
        /// </summary>
        public Folder FolderExistsPersonal(string keyGroupParent)
        {
            return _database.Query<Folder>("SELECT * FROM Folders WHERE KeyGroupSource = ? AND IsPersonalGroup", keyGroupParent).FirstOrDefault();
        }

        /// <summary>
        /// Only raises a member's state and never lowers it. With rows at states 1 and 3 and a
        /// target of 2, only the first row changes.
        /// </summary>
        public void SetStateGroupMembers(string keyMembers, int state)
        {
            _database.Execute("UPDATE GroupMembers SET State = ? WHERE KeyMembers = ? AND State < ? ", state, keyMembers, state);
        }

        /// <summary>
        /// Same raise-only rule, applied to one user's row in the set.
        /// </summary>
        public void SetStateGroupMember(string keyMembers, string keyUser, int state)
        {
            _database.Execute("UPDATE GroupMembers SET State = ? WHERE KeyMembers = ? AND KeyUser = ? AND State < ? ", state, keyMembers, keyUser, state);
        }


        /// <summary>
        /// Writes the editable membership columns, matched by the composite Key. KeyUser and
        /// KeyMembers are not changed.
        /// </summary>
        public void UpdateGroupMember(GroupMember groupMember)
        {
            _database.Execute("UPDATE GroupMembers SET KeyUserProfile = ?,  IsAdmin = ?,  Accepted = ?,  StateAccepted = ?,  IsInformed = ?,  IsParticipant = ?  WHERE Key = ? ",
                groupMember.KeyUserProfile, groupMember.IsAdmin, groupMember.Accepted, groupMember.StateAccepted, groupMember.IsInformed, groupMember.IsParticipant, groupMember.Key);
        }

        /// <summary>
        /// Pairs with SetAcceptedDateAlert, which stamps today's midnight. An item alerted on the
        /// 1st is skipped on the 4th, because the cutoff is the 1st and the test is strictly less
        /// than, and it returns on the 5th.
        /// </summary>
        public List<Group> GetPendingAcceptGroups()
        {
            return _database.Query<Group>("SELECT * FROM Groups WHERE NOT Accepted AND NOT AcceptedNotAlert AND AcceptedDateAlert < ?", DateTime.Today.AddDays(-PENDINGACCEPT_DAYS));
        }
        public List<GroupDialog2> GetPendingAcceptGroupDialog2s()
        {
            return _database.Query<GroupDialog2>("SELECT * FROM GroupDialog2s WHERE NOT Accepted AND NOT AcceptedNotAlert AND AcceptedDateAlert < ?", DateTime.Today.AddDays(-PENDINGACCEPT_DAYS));
        }

        public List<Meeting> GetPendingAcceptMeetings()
        {
            return _database.Query<Meeting>("SELECT * FROM Meetings WHERE NOT Accepted AND NOT AcceptedNotAlert AND AcceptedDateAlert < ?", DateTime.Today.AddDays(-PENDINGACCEPT_DAYS));
        }
        public List<TaskObj> GetPendingAcceptTaskObjs()
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE NOT Accepted AND NOT AcceptedNotAlert AND AcceptedDateAlert < ?", DateTime.Today.AddDays(-PENDINGACCEPT_DAYS));
        }

        /// <summary>
        /// Stores today's midnight, not the current time, so the comparison in the pending queries
        /// works in whole days.
        /// </summary>
        public void SetAcceptedDateAlert(string nameTable, string keyGroup)
        {
            _database.Execute("UPDATE " + nameTable + " SET AcceptedDateAlert = ? WHERE KeyGroup = ?", DateTime.Today, keyGroup);
        }

        public void SetAcceptedNotAlert(string nameTable, string keyGroup, bool notAlert)
        {
            _database.Execute("UPDATE " + nameTable + " SET AcceptedNotAlert = ? WHERE KeyGroup = ?", notAlert, keyGroup);
        }

        /// <summary>
        /// Expired tasks assigned to the current user that were accepted, with alerts not turned
        /// off and last alerted more than three days ago. GetTaskObjsControl does the same for
        /// tasks in control.
        /// </summary>
        public List<TaskObj> GetTaskObjsExpireds(string currentUser)
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE StateTaskObj = ? AND AssignedTo = ? AND Accepted AND NOT AcceptedNotAlert AND AcceptedDateAlert < ?",
                                                                    StateTaskObjEnum.GetStateExpiredId(), currentUser, DateTime.Today.AddDays(-PENDINGACCEPT_DAYS));
        }

        public List<TaskObj> GetTaskObjsControl(string currentUser)
        {
            return _database.Query<TaskObj>("SELECT * FROM TaskObjs WHERE StateTaskObj = ? AND AssignedTo = ? AND Accepted AND NOT AcceptedNotAlert AND AcceptedDateAlert < ?",
                                                                    StateTaskObjEnum.GetStateInControlId(), currentUser, DateTime.Today.AddDays(-PENDINGACCEPT_DAYS));
        }

        /// <summary>
        /// Joins Groups, Meetings, GroupDialog2s, TaskObjs and Pub Folders to the given user's
        /// membership rows and appends all results to one list. Every query except the
        /// GroupDialog2s one also requires IsAdmin.
        /// </summary>
        public List<IGroup> GetIGroupsWhereIsAdmin(string keyUserAdmin)
        {
            List<IGroup> list = new List<IGroup>();
            string sql;
            sql = "SELECT * FROM Groups, GroupMembers WHERE Groups.KeyMembers = GroupMembers.KeyMembers AND GroupMembers.KeyUser = ? AND GroupMembers.IsAdmin";
            foreach (Group item2 in _database.Query<Group>(sql, keyUserAdmin))
            {
                list.Add(item2);
            }

            sql = "SELECT * FROM Meetings, GroupMembers WHERE Meetings.KeyMembers = GroupMembers.KeyMembers AND GroupMembers.KeyUser = ? AND GroupMembers.IsAdmin";
            foreach (Group item2 in _database.Query<Group>(sql, keyUserAdmin))
            {
                list.Add(item2);
            }

            sql = "SELECT * FROM GroupDialog2s, GroupMembers WHERE GroupDialog2s.KeyMembers = GroupMembers.KeyMembers AND GroupMembers.KeyUser = ?";
            foreach (Group item2 in _database.Query<Group>(sql, keyUserAdmin))
            {
                list.Add(item2);
            }

            sql = "SELECT * FROM TaskObjs, GroupMembers WHERE TaskObjs.KeyMembers = GroupMembers.KeyMembers AND GroupMembers.KeyUser = ? AND GroupMembers.IsAdmin";
            foreach (Group item2 in _database.Query<Group>(sql, keyUserAdmin))
            {
                list.Add(item2);
            }

            sql = "SELECT * FROM Folders, GroupMembers WHERE Folders.IdTypeGroupSource = ? AND Folders.KeyMembers = GroupMembers.KeyMembers AND GroupMembers.KeyUser = ? AND GroupMembers.IsAdmin";
            foreach (Group item2 in _database.Query<Group>(sql, "Pub", keyUserAdmin))
            {
                list.Add(item2);
            }

            return list;
        }
    }
}
