/*
 * Keeps an observable list of meetings and tasks with header rows (IdTypeGroup "0") placed between
 * them, for schedule lists, historical lists and a one-day hourly calendar. Changes arrive through
 * MessagingCenter handlers and the public List1ElementsTo* methods. They are not applied at once:
 * they are queued in the _listToUpdate* dictionaries, and UpdateLoad applies them on the main
 * thread, but only while the view model is visible and StopUpdate is false. For every list type
 * except Calendar, the constructor queues an Init entry. Its first UpdateLoad runs LoadDataInit,
 * then OperationInit, then subscribes to messages. Later inserts and deletes keep each header
 * present only while at least one item falls in its date bucket.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class MeetingsTasksViewModel : BaseViewModelList
    {
        /// <summary>
        /// True until IsVisibleViewModel is first set to true. While it is true, the
        /// List1ElementsTo* methods return without queuing anything.
        /// </summary>
        private bool _firstTime = true;
        /// <summary>
        /// Watermark for incremental task loading. It is set to now by LoadDataInit and after each
        /// GetTasksIntervaleList query. List1ElementsToAddTasks does nothing while it is null.
        /// </summary>
        private DateTime? _lastDateTimeLoadedTasks = null;
        /// <summary>
        /// Watermark for incremental meeting loading, set the same way as the task watermark and
        /// used by List1ElementsToAddEvents.
        /// </summary>
        private DateTime? _lastDateTimeLoadedEvents = null;
        private bool _isVisibleViewModel = false;
        /// <summary>
        /// Set when an item is opened from the list. The next UpdateLoad skips raising
        /// UpdatePositionEvent and then resets this flag.
        /// </summary>
        private bool _openObject = false;
        /// <summary>
        /// True for the two group-event list types. In IsInInbox it changes topic filtering from
        /// topic membership to a parent-key match, and it is passed to Meeting.GetIdList.
        /// </summary>
        private bool _eventsOfGroup = false;

        /// <summary>
        /// Broadcast by OperationGroupObj in calendar mode when a relevant group changes while a
        /// day is chosen and the view is visible.
        /// </summary>
        public const string SEND_RefreshView = "MeetingsTasksRefreshView";
        /// <summary>
        /// Raised with null arguments at the end of UpdateLoad, only for ScheduleGeneral and
        /// ScheduleTopic, and not right after an item was opened.
        /// </summary>
        public event EventHandler UpdatePositionEvent;
        /// <summary>
        /// Day shown in Calendar mode. IsInInbox compares only its year, month and day. At
        /// MinValue, OperationGroupObj sends no refresh message.
        /// </summary>
        public DateTime DateList { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Holds the freshly loaded items between LoadDataInit and OperationInit. OperationInit
        /// sets it back to null.
        /// </summary>
        private List<IGroup> _listInit = null;
        /// <summary>
        /// Setting this to true clears StopUpdate and flushes the queued changes through
        /// UpdateLoad, whose work is posted to the main thread and runs later. The first time it
        /// becomes true on iOS, the calling thread is blocked for 200 ms by a synchronous wait.
        /// </summary>
        public bool IsVisibleViewModel
        {
            get
            {
                return _isVisibleViewModel;
            }
            set
            {
                this.SetPropertyInterface(ref _isVisibleViewModel, value);
                if (_isVisibleViewModel)
                {
                    StopUpdate = false;
                    UpdateLoad();
                    if (_firstTime)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Task.Delay(200).Wait();
                        }
                        _firstTime = false;
                    }
                }
            }
        }
        /// <summary>
        /// While true, UpdateLoad returns at once and every queue keeps its entries, so changes
        /// pile up until a later call applies them.
        /// </summary>
        public bool StopUpdate { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<IGroup> MeetingsTasks { get; set; } = new System.Collections.ObjectModel.ObservableCollection<IGroup>();
        /// <summary>
        /// Pending list operations keyed by (type, key, operation). A repeated operation on the
        /// same item collapses into one entry, but Add and Update for the same item are separate
        /// entries. HasInsertPending scans for the Add entry. The value repeats the key.
        /// </summary>
        public Dictionary<(string, string, GroupTypeOperation), string> _listToUpdate = new Dictionary<(string, string, GroupTypeOperation), string>();
        /// <summary>
        /// Pending message states keyed by group key, with the state number stored as text. A later
        /// message for the same key overwrites the earlier one.
        /// </summary>
        public Dictionary<string, string> _listToUpdateState = new Dictionary<string, string>();
        /// <summary>
        /// Member-list keys whose counts changed, used as a set (key equals value).
        /// </summary>
        public Dictionary<string, string> _listToUpdateChangeCount = new Dictionary<string, string>();
        /// <summary>
        /// Pending profile changes keyed by the three parts joined with underscores, so identical
        /// messages collapse into one entry.
        /// </summary>
        public Dictionary<string, (string, string, string)> _listToUpdateChangeProfile = new Dictionary<string, (string, string, string)>();

        private MeetingsTasksTypeViewEnum _idList = MeetingsTasksTypeViewEnum.ScheduleGeneral;
        private string _idTopic = string.Empty;

        /// <summary>
        /// Calendar lists queue no Init, so nothing is loaded from here and no messages are
        /// subscribed by this class. Their content comes from LoadFromList or LoadList. Both
        /// group-event types set _eventsOfGroup.
        /// </summary>
        public MeetingsTasksViewModel(MeetingsTasksTypeViewEnum idList, string idTopic)
        { 
            _idList = idList;
            _idTopic = idTopic;
            _eventsOfGroup = _idList == MeetingsTasksTypeViewEnum.HistoricalEventsGroup || _idList == MeetingsTasksTypeViewEnum.ScheduleEventsGroup;
            if (idList != MeetingsTasksTypeViewEnum.Calendar)
            {
                // The Init entry uses empty type and key. It runs on the first UpdateLoad after
                // the view model becomes visible.
                AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Init);
            }
        }

        /// <summary>
        /// Chooses the queries from the list type. Meetings are loaded for ScheduleGeneral,
        /// HistoricalEvents, ScheduleTopic and both group-event lists. Tasks are loaded for
        /// ScheduleGeneral, HistoricalTasks and ScheduleTopic. So ScheduleGeneral and ScheduleTopic
        /// get both, and Calendar gets an empty list. A null result is skipped. Meetings are added
        /// before tasks, but OperationInit re-sorts them by date.
        /// </summary>
        private void LoadDataInit()
        {
            try
            {
                // Both watermarks are set before the queries run, so the next incremental query
                // starts from the moment loading began.
                _lastDateTimeLoadedEvents = DateTime.Now;
                _lastDateTimeLoadedTasks = DateTime.Now;

                List<Meeting> meetings = new List<Meeting>();
                List<TaskObj> tasks = new List<TaskObj>();

                if (_idList == MeetingsTasksTypeViewEnum.ScheduleGeneral ||
                    _idList == MeetingsTasksTypeViewEnum.HistoricalEvents ||
                    _idList == MeetingsTasksTypeViewEnum.ScheduleTopic ||
                    _idList == MeetingsTasksTypeViewEnum.ScheduleEventsGroup ||
                    _idList == MeetingsTasksTypeViewEnum.HistoricalEventsGroup)
                {
                    meetings = _dataService.DataServiceGroups.GetMeetingsList(_idList, _idTopic);
                }
                if (_idList == MeetingsTasksTypeViewEnum.ScheduleGeneral ||
                    _idList == MeetingsTasksTypeViewEnum.HistoricalTasks ||
                    _idList == MeetingsTasksTypeViewEnum.ScheduleTopic)
                {
                    tasks = _dataService.DataServiceGroups.GetTasksWithDateList(_idList, _idTopic);
                }
                _listInit = new List<IGroup>();
                if (meetings != null)
                {
                    foreach (Meeting meeting in meetings)
                    {
                        _listInit.Add(meeting);
                    }
                }
                if (tasks != null)
                {
                    foreach (TaskObj task in tasks)
                    {
                        _listInit.Add(task);
                    }
                }
            }
            catch (Exception exc)
            {
                _dataService.AddException("75_LDI", exc.Message);
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "75"));
            }
        }

        /// <summary>
        /// Runs inside UpdateLoad's main-thread action right after LoadDataInit. It sets up each
        /// item's display state in non-calendar mode, builds day headers and replaces the whole
        /// collection. A null _listInit, meaning nothing was loaded, leaves the collection
        /// untouched.
        /// </summary>
        private void OperationInit()
        {

            if (_listInit == null)
            {
                return;
            }
            foreach (IGroup groupLocal in _listInit)
            {
                if (groupLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    MeetingsViewModel.SetInterfaceMeeting(_dataService, groupLocal as Meeting, false);
                }
                else if (groupLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    TasksViewModel.SetInterfaceTaskObj(groupLocal as TaskObj, _dataService, false);
                }
            }
            // Passing false selects the non-hourly header buckets used by every non-calendar list.
            var listAux = GetListWithHeads(_listInit, false);
            try
            {
                // IsRefreshing stays true while the collection is cleared and refilled, and the
                // finally block resets it. Exceptions during the refill are swallowed.
                IsRefreshing = true;
                MeetingsTasks.Clear();
                foreach (IGroup groupLocal2 in listAux)
                {
                    MeetingsTasks.Add(groupLocal2);
                }
                LoadEmptyList();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsRefreshing = false;
                // Dropping the loaded list means a later Init entry has to run LoadDataInit again
                // before OperationInit has anything to show.
                _listInit = null;
            }
        }

        /// <summary>
        /// Each handler only queues its change and calls UpdateLoad. This class calls this only
        /// from the Init operation, so messages are received only after the initial load.
        /// </summary>
        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, string, GroupTypeOperation)>(this, "SEND_OperationGroupObj", OperationGroupObj);
            MessagingCenter.Subscribe<object, (string, string, int)>(this, "UpdateStateMessageObj", UpdateStateMessageObj);
            MessagingCenter.Subscribe<object, string>(this, "SEND_GroupMemberChangedCount", ChangeCountMembers);
            MessagingCenter.Subscribe<object, (string, string, string)>(this, "SEND_ChangeProfile", ChangeProfile);
        }
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string, string, GroupTypeOperation)>(this, "SEND_OperationGroupObj");
            MessagingCenter.Unsubscribe<object, (string, string, int)>(this, "UpdateStateMessageObj");
            MessagingCenter.Unsubscribe<object, string>(this, "SEND_GroupMemberChangedCount");
            MessagingCenter.Unsubscribe<object, (string, string, string)>(this, "SEND_ChangeProfile");
        }

        /// <summary>
        /// TryGetValue before Add avoids the ArgumentException that Dictionary.Add throws on a
        /// duplicate key. Queuing the same operation twice for one item therefore has no effect.
        /// </summary>
        private void AddListToUpdate(string idTypeGroup, string keyGroup, GroupTypeOperation operation)
        {
            if (!_listToUpdate.TryGetValue((idTypeGroup, keyGroup, operation), out string dummy))
            {
                _listToUpdate.Add((idTypeGroup, keyGroup, operation), keyGroup);
            }
        }

        /// <summary>
        /// Sorts the items ascending by GetDate and builds one of three layouts. Schedule lists are
        /// ascending, with a header whenever an item's GetDateTimeGroup bucket differs from the
        /// previous header's WhenDay. Calendar builds hourly slots. Every other list puts its
        /// newest bucket first. The header's WhenDay, not the item date, becomes the comparison
        /// value for the next item.
        /// </summary>
        private List<IGroup> GetListWithHeads(List<IGroup> listAux, bool groupHour)
        {
            listAux = listAux.OrderBy(o => GetDate(o)).ToList();
            DateTime dateTimeBefore = DateTime.MinValue;
            List<IGroup> newList = new List<IGroup>();
            if (_idList == MeetingsTasksTypeViewEnum.ScheduleGeneral || _idList == MeetingsTasksTypeViewEnum.ScheduleTopic || _idList == MeetingsTasksTypeViewEnum.ScheduleEventsGroup)
            {
                foreach (IGroup group in listAux)
                {
                    DateTime when = GetDate(group);
                    if (dateTimeBefore != MeetingTaskGrouping.GetDateTimeGroup(when, groupHour))
                    {
                        MeetingTaskGrouping headGroup = new MeetingTaskGrouping(when, groupHour);
                        newList.Add(headGroup);
                        dateTimeBefore = headGroup.WhenDay;
                    }
                    newList.Add(group);
                }
            }
            else if (_idList == MeetingsTasksTypeViewEnum.Calendar)
            {
                // An empty calendar day sets the empty-list text and returns no headers at all.
                if (listAux.Count < 1)
                {
                    EmptyList = AppResources.GroupsListEmpty;
                    return newList;
                }

                // Slots start at 8:00 on the first item's day, or earlier when the first item is
                // before 8:00. For example, a first item at 7:30 starts the slots at 7:00, and one
                // at 9:45 starts them at 8:00.
                DateTime firstDate = GetDate(listAux[0]);
                if (firstDate.Hour < 8)
                {
                    firstDate = new DateTime(firstDate.Year, firstDate.Month, firstDate.Day, firstDate.Hour, 0, 0);
                }
                else
                {
                    firstDate = new DateTime(firstDate.Year, firstDate.Month, firstDate.Day, 8, 0, 0);
                }
                // Slots end at 20:00 on the last item's day, or at the last item's hour if that is
                // later. For example, items at 7:30 and 18:00 give hourly headers from 7:00 to
                // 20:00, fourteen in all.
                DateTime lastDate = GetDate(listAux[listAux.Count - 1]);
                if (lastDate.Hour > 20)
                {
                    lastDate = new DateTime(lastDate.Year, lastDate.Month, lastDate.Day, lastDate.Hour, 0, 0);
                }
                else
                {
                    lastDate = new DateTime(lastDate.Year, lastDate.Month, lastDate.Day, 20, 0, 0);
                }
                while (firstDate <= lastDate)
                {
                    MeetingTaskGrouping headGroup = new MeetingTaskGrouping(firstDate, groupHour);
                    newList.Add(headGroup);
                    firstDate = firstDate.AddMinutes(60);
                }

                // Each item is inserted before the first entry whose date is strictly later. If
                // none is later, it goes at the end. An item at 9:30 lands after the 9:00 header
                // and before the 10:00 one. An item at exactly 10:00 lands after the 10:00 header.
                foreach (IGroup group in listAux)
                {
                    DateTime when = GetDate(group);
                    int added = -1;
                    for (int i = 0; i < newList.Count; i++)
                    {
                        var group2 = newList[i];
                        DateTime when2 = GetDate(group2);
                        if (when < when2)
                        {
                            added = i;
                            break;
                        }
                    }
                    if (added < 0)
                    {
                        added = newList.Count;
                    }
                    newList.Insert(added < 0 ? 0 : added, group);
                }
                // Removes every hourly header whose WhenDay lies strictly inside an item's
                // start-to-end span. An item from 9:00 to 11:00 drops a 10:00 header but keeps
                // 9:00 and 11:00, because both bounds are exclusive. Removal happens after the
                // scan so that newList is not modified while it is being enumerated.
                var toAdd = newList.Where(d => d.IdTypeGroup != "0");
                List<IGroup> toRemove = new List<IGroup>();
                foreach (IGroup startGroup in toAdd)
                {
                    DateTime actual = GetDate(startGroup);
                    DateTime actualEnd = GetDateEnd(startGroup);
                    foreach (IGroup group in newList.Where(d => d.IdTypeGroup == "0" && d.WhenDay > actual && d.WhenDay < actualEnd))
                    {
                        toRemove.Add(group);
                    }
                }
                foreach (IGroup group in toRemove)
                {
                    newList.Remove(group);
                }

            }
            else
            {
                // Walks the sorted items from newest to oldest, and count always equals
                // newList.Count. A new bucket appends its header at the end, and position points
                // just after it. Each item is inserted at that position, so within a bucket the
                // earlier items end up first. Example with A newer than B in one bucket and C
                // older in another: [H1,A], then [H1,B,A], then [H1,B,A,H2,C].
                int position = 0;
                int count = 0;
                for (int i = listAux.Count - 1; i >= 0; i--)
                {
                    DateTime when = GetDate(listAux[i]);
                    if (dateTimeBefore != MeetingTaskGrouping.GetDateTimeGroup(when, groupHour))
                    {
                        MeetingTaskGrouping headGroup = new MeetingTaskGrouping(when, groupHour);
                        newList.Add(headGroup);
                        position = count + 1;
                        dateTimeBefore = headGroup.WhenDay;
                        count++;
                    }
                    newList.Insert(position < 0 ? 0 : position, listAux[i]);
                    count++;
                }
            }

            return newList;
        }

        /// <summary>
        /// Replaces the collection from a list the caller supplies, with calendar-style decoration
        /// and hourly headers. It does nothing when the view model is hidden or already refreshing.
        /// The finally block clears IsRefreshing when this method returns, which can be before the
        /// posted replacement runs on the main thread.
        /// </summary>
        public void LoadFromList(System.Collections.ObjectModel.ObservableCollection<IGroup> list)
        {
            try
            {
                if (!IsVisibleViewModel)
                    return;
                if (IsRefreshing)
                    return;
                IsRefreshing = true;
                foreach (IGroup group2 in list)
                {
                    if (group2.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                    {
                        TasksViewModel.SetInterfaceTaskObj(group2 as TaskObj, _dataService, true);
                    }
                    else if (group2.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                    {
                        MeetingsViewModel.SetInterfaceMeeting(_dataService, group2 as Meeting, true);
                    }
                }
                List<IGroup> listAux = GetListWithHeads(list.ToList(), true);
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    try
                    {
                        MeetingsTasks.Clear();
                        foreach (IGroup group in listAux)
                        {
                            MeetingsTasks.Add(group);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
            catch (Exception)
            {
                IsRefreshing = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "79"));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Fills the collection directly with one day's meetings followed by its tasks. No sorting,
        /// headers or display setup is applied, unlike the other load paths.
        /// </summary>
        public void LoadList(DateTime date)
        {
            List<Meeting> meetings = _dataService.DataServiceGroups.GetMeetingsListForDay(date);
            List<TaskObj> tasks = _dataService.DataServiceGroups.GetTasksWithDateListForDay(date);
            MeetingsTasks.Clear();
            foreach (Meeting meeting in meetings)
            {
                MeetingsTasks.Add(meeting);
            }
            foreach (TaskObj task in tasks)
            {
                MeetingsTasks.Add(task);
            }
        }

        /// <summary>
        /// A meeting uses WhenDateTime, a task uses WhenStart and a header uses WhenDay. A missing
        /// date, or any other type, falls back to the current time, so such entries sort and bucket
        /// as "now".
        /// </summary>
        private DateTime GetDate(IGroup group)
        {
            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                Meeting meetingInterface = group as Meeting;
                return meetingInterface.WhenDateTime ?? DateTime.Now;
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                TaskObj actualTasks = group as TaskObj;
                return actualTasks.WhenStart.HasValue ? actualTasks.WhenStart.Value : DateTime.Now;
            }
            else if (group.IdTypeGroup == "0")
            {
                return group.WhenDay;
            }
            return DateTime.Now;
        }

        /// <summary>
        /// End time is used only to hide hourly calendar headers. A meeting ends at its start plus
        /// its duration in minutes. An appointment task ends at its start plus its duration. Any
        /// other task counts as 15 minutes long, so a 9:00 task ends at 9:15 and hides no hourly
        /// header. Without a start, or for any other type, the end is "now".
        /// </summary>
        private DateTime GetDateEnd(IGroup group)
        {
            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                Meeting meetingInterface = group as Meeting;
                DateTime when = (meetingInterface.WhenDateTime.HasValue && meetingInterface.WhenDateTime.HasValue) ? meetingInterface.WhenDateTime.Value : DateTime.Now;
                return when.AddMinutes(DurationEnum.GetDurationMinutes(meetingInterface.Duration));
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                TaskObj actualTasks = group as TaskObj;
                if (actualTasks.IdTypeGroupWithSubType == $"3_{TaskTypeWFEnum.Appointment.ToString()}")
                {
                    return actualTasks.WhenStart.Value.AddMinutes(DurationEnum.GetDurationMinutes(actualTasks.Duration));
                }
                else
                {
                    return actualTasks.WhenStart.HasValue ? actualTasks.WhenStart.Value.AddMinutes(15) : DateTime.Now;
                }
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Asks the item itself which list it belongs to, and the result is compared with _idList
        /// in IsInInbox. The type is matched by its runtime name, so anything not named exactly
        /// Meeting or TaskObj counts as ScheduleGeneral.
        /// </summary>
        private MeetingsTasksTypeViewEnum GetIdList(IGroup group)
        {
            if (group.GetType().Name == "Meeting")
            {
                return (group as Meeting).GetIdList(_idTopic, _eventsOfGroup);
            }
            else if (group.GetType().Name == "TaskObj")
            {
                return (group as TaskObj).GetIdList2(_idTopic);
            }
            return MeetingsTasksTypeViewEnum.ScheduleGeneral;
        }

        /// <summary>
        /// Applies only to ScheduleGeneral and ScheduleTopic after the first display. It queues a
        /// Delete for every shown item that no longer passes IsInInbox. Headers always pass, so
        /// they are never queued and are removed only through DeleteInMainThread. ToList takes a
        /// snapshot before anything is queued.
        /// </summary>
        public void List1ElementsToDelete()
        {
            if (_firstTime)
            {
                return;
            }
            if (_idList != MeetingsTasksTypeViewEnum.ScheduleGeneral && _idList != MeetingsTasksTypeViewEnum.ScheduleTopic)
            {
                return;
            }
            foreach (IGroup meeting in MeetingsTasks.Where(m => !IsInInbox(m)).ToList())
            {
                AddListToUpdate(meeting.IdTypeGroup, meeting.KeyGroup, GroupTypeOperation.Delete);
            }
            UpdateLoad();
        }

        /// <summary>
        /// Queues an Add for every task returned since the watermark, then moves the watermark to
        /// now. InsertMeeting later skips tasks already shown or no longer belonging to this list.
        /// </summary>
        public void List1ElementsToAddTasks()
        {
            if (_firstTime)
            {
                return;
            }
            if (_idList != MeetingsTasksTypeViewEnum.HistoricalTasks)
            {
                return;
            }
            if (!_lastDateTimeLoadedTasks.HasValue)
            {
                return;
            }
            List<TaskObj> tasks = _dataService.DataServiceGroups.GetTasksIntervaleList(_lastDateTimeLoadedTasks.Value);
            _lastDateTimeLoadedTasks = DateTime.Now;
            foreach (TaskObj task in tasks)
            {
                AddListToUpdate(task.IdTypeGroup, task.KeyGroup, GroupTypeOperation.Add);
            }
            UpdateLoad();

        }

        /// <summary>
        /// Same incremental pattern as the task version, but for meetings in the HistoricalEvents
        /// list.
        /// </summary>
        public void List1ElementsToAddEvents()
        {
            if (_firstTime)
            {
                return;
            }
            if (_idList != MeetingsTasksTypeViewEnum.HistoricalEvents)
            {
                return;
            }
            if (!_lastDateTimeLoadedEvents.HasValue)
            {
                return;
            }
            List<Meeting> meetings = _dataService.DataServiceGroups.GetMeetingsIntervaleList(_lastDateTimeLoadedEvents.Value);
            _lastDateTimeLoadedEvents = DateTime.Now;
            foreach (Meeting meeting in meetings)
            {
                AddListToUpdate(meeting.IdTypeGroup, meeting.KeyGroup, GroupTypeOperation.Add);
            }
            UpdateLoad();

        }

        /// <summary>
        /// Records the newest state per group key (Item1) as text. Item2 is not used. UpdateLoad
        /// later writes the state into the matching shown item, if one is present.
        /// </summary>
        private void UpdateStateMessageObj(object objDb, (string, string, int) stateNew)
        {
            if (_listToUpdateState.TryGetValue(stateNew.Item1, out string dummy))
            {
                _listToUpdateState[stateNew.Item1] = stateNew.Item3.ToString();
            }
            else
            {
                _listToUpdateState.Add(stateNew.Item1, stateNew.Item3.ToString());
            }
            UpdateLoad();
        }

        /// <summary>
        /// Removes the item, then removes the header of the bucket holding dateTimeBefore, but only
        /// when no other item still falls in that bucket. The caller passes the item's old date so
        /// that a moved item clears its old bucket. Buckets are hourly in Calendar mode.
        /// </summary>
        private void DeleteInMainThread(IGroup grLocal3, DateTime dateTimeBefore)
        {
            MeetingsTasks.Remove(grLocal3);
            DateTime dateTimeBefore2 = MeetingTaskGrouping.GetDateTimeGroup(dateTimeBefore, _idList == MeetingsTasksTypeViewEnum.Calendar);
            IGroup head = null;
            bool dontRemove = false;
            foreach (IGroup group in MeetingsTasks)
            {
                if (group.IdTypeGroup == "0")
                {
                    if (group.WhenDay == dateTimeBefore2)
                    {
                        head = group;
                    }
                }
                else
                {
                    DateTime dateTimeBefore3 = MeetingTaskGrouping.GetDateTimeGroup(GetDate(group), _idList == MeetingsTasksTypeViewEnum.Calendar);
                    if (dateTimeBefore3 == dateTimeBefore2)
                    {
                        dontRemove = true;
                        break;
                    }
                }
            }
            if (!dontRemove && head != null)
            {
                MeetingsTasks.Remove(head);
            }
        }
        /// <summary>
        /// Removes the first entry with this key, whatever its type. Errors are swallowed and the
        /// result is always true.
        /// </summary>
        private bool DeleteMeeting(string keyGroup)
        {
            try
            {
                var grLocal = MeetingsTasks.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
                if (grLocal != null)
                {
                    DateTime dateTimeBefore = GetDate(grLocal);
                    DeleteInMainThread(grLocal, dateTimeBefore);
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// When the bucket's header exists, the item goes before the first later item or the next
        /// header in that bucket, or at the very end. Example: headers Mon and Tue with Mon items
        /// at 9:00 and 15:00, and a new Mon item at 11:00, is placed before 15:00.
        /// </summary>
        private void InsertInMainThread(IGroup groupNew)
        {
            var head = MeetingsTasks.Where(x => x.IdTypeGroup == "0" && x.WhenDay == MeetingTaskGrouping.GetDateTimeGroup(GetDate(groupNew), _idList == MeetingsTasksTypeViewEnum.Calendar)).FirstOrDefault();
            int added = -1;
            if (head != null)
            {
                for (int i = MeetingsTasks.IndexOf(head) + 1; i < MeetingsTasks.Count; i++)
                {
                    var group2 = MeetingsTasks[i];
                    if (group2.IdTypeGroup != "0")
                    {
                        DateTime date1 = GetDate(group2);
                        DateTime date2 = GetDate(groupNew);
                        if (date1 > date2)
                        {
                            added = i;
                            break;
                        }
                    }
                    else
                    {
                        added = i;
                        break;
                    }
                }
                if (added == -1)
                {
                    added = MeetingsTasks.Count;
                }
                MeetingsTasks.Insert(added < 0 ? 0 : added, groupNew);
            }
            else
            {
                // No header yet: the new header goes before the first existing header dated later
                // (ascending lists) or earlier (historical lists, newest first), or at the end,
                // and the item goes right after it. added is always at least 0 here, so added + 1
                // is the slot after the header.
                DateTime when = GetDate(groupNew);
                head = new MeetingTaskGrouping(when, _idList == MeetingsTasksTypeViewEnum.Calendar);
                for (int i = 0; i < MeetingsTasks.Count; i++)
                {
                    var group2 = MeetingsTasks[i];
                    if (group2.IdTypeGroup != "0")
                    {
                        continue;
                    }
                    if (_idList == MeetingsTasksTypeViewEnum.ScheduleGeneral
                        || _idList == MeetingsTasksTypeViewEnum.Calendar
                        || _idList == MeetingsTasksTypeViewEnum.ScheduleTopic
                        || _idList == MeetingsTasksTypeViewEnum.ScheduleEventsGroup)
                    {
                        if (GetDate(group2) > when)
                        {
                            added = i;
                            break;
                        }
                    }
                    else if (GetDate(group2) < when)
                    {
                        added = i;
                        break;
                    }
                }
                if (added == -1)
                {
                    added = MeetingsTasks.Count;
                }
                MeetingsTasks.Insert(added < 0 ? 0 : added, head);
                MeetingsTasks.Insert(added + 1, groupNew);
            }
        }
        /// <summary>
        /// Loads the group fresh from the data service. It returns false when the group is missing
        /// or does not belong to this list. An item whose key is already shown is not added again,
        /// and the result is still true, so duplicate Add entries are harmless.
        /// </summary>
        private bool InsertMeeting(string idTypeGroup, string keyGroup)
        {
            if (MeetingsTasks == null)
            {
                return false;
            }
            IGroup groupNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
            if (groupNew == null)
            {
                return false;
            }
            if (!IsInInbox(groupNew))
            {
                return false;
            }
            if (idTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                TasksViewModel.SetInterfaceTaskObj(groupNew as TaskObj, _dataService, _idList == MeetingsTasksTypeViewEnum.Calendar);
            }
            else if (idTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                MeetingsViewModel.SetInterfaceMeeting(_dataService, groupNew as Meeting, _idList == MeetingsTasksTypeViewEnum.Calendar);
            }
            try
            {
                var actual = MeetingsTasks.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
                if (actual == null)
                {
                    InsertInMainThread(groupNew);
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Copies the fresh data into the shown object, so the same instance stays in the
        /// collection. If the item no longer belongs, it is deleted. If its date changed, it is
        /// removed and reinserted so its headers are fixed. An item not shown is inserted, unless
        /// an Add for it is already queued, because that Add entry will insert it.
        /// </summary>
        private bool UpdateDataMeeting(string idTypeGroup, string keyGroup, bool hasInsertPending)
        {
            var actual = MeetingsTasks.Where(m => m.KeyGroup == keyGroup).FirstOrDefault();
            if (actual != null)
            {
                IGroup groupNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
                if (groupNew == null)
                {
                    return false;
                }
                DateTime whenB = GetDate(actual);
                // The date comparison must be taken before CopyData, because the copy overwrites
                // the shown item's date.
                bool otherDate = whenB != GetDate(groupNew);
                if (idTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    TaskObj newMeeting = groupNew as TaskObj;
                    (actual as TaskObj).CopyData(newMeeting, _dataService, _idList == MeetingsTasksTypeViewEnum.Calendar);
                }
                else if (idTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    Meeting newMeeting = groupNew as Meeting;
                    (actual as Meeting).CopyData(newMeeting, _idList == MeetingsTasksTypeViewEnum.Calendar);
                }
                if (!IsInInbox(groupNew))
                {
                    DeleteMeeting(groupNew.KeyGroup);
                    return false;
                }
                if (actual.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    TasksViewModel.SetInterfaceAcceptPending(_dataService, actual as TaskObj);
                }
                else if (actual.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    MeetingsViewModel.SetInterfaceCountAccepted(_dataService, actual as Meeting);
                }

                if (otherDate)
                {
                    try
                    {
                        DeleteInMainThread(actual, whenB);
                        InsertInMainThread(actual);
                    }
                    catch (Exception)
                    {
                    }
                }

                return true;
            }
            else if (!hasInsertPending)
            {
                return InsertMeeting(idTypeGroup, keyGroup);
            }
            return false;
        }

        /// <summary>
        /// Lighter than UpdateDataMeeting. It copies only the message fields and/or the new-message
        /// count and never moves the item. otherDate here actually records a change in Accepted,
        /// and only that triggers the acceptance display refresh.
        /// </summary>
        private bool UpdateDataMessageMeeting(string idTypeGroup, string keyGroup, bool hasInsertPending, bool changeDataMsg, bool changeCount)
        {
            var actual = MeetingsTasks.Where(m => m.KeyGroup == keyGroup).FirstOrDefault();
            if (actual != null)
            {
                IGroup groupNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
                if (groupNew == null)
                {
                    return false;
                }
                bool otherDate = false;
                if (changeDataMsg)
                {
                    otherDate = actual.Accepted != groupNew.Accepted;
                    actual.DateLastMessage = groupNew.DateLastMessage;
                    actual.LastMessage = groupNew.LastMessage;
                    actual.Accepted = groupNew.Accepted;
                    actual.KeyMessage = groupNew.KeyMessage;
                    actual.StateMessage = groupNew.StateMessage;
                    // The date text is cleared when there is no message text or no message date,
                    // so an empty last message shows no timestamp.
                    if (string.IsNullOrEmpty(actual.LastMessage) || !groupNew.DateLastMessage.HasValue)
                    {
                        actual.DateLastMessageText = string.Empty;
                    }
                    else
                    {
                        actual.DateLastMessageText = DateText.ToTextDateTime(groupNew.DateLastMessage.Value);
                    }
                }
                if (changeCount)
                {
                    actual.CountMessagesNew = groupNew.CountMessagesNew;
                }
                // Membership is checked on the shown item after the copy, so a change in Accepted
                // can remove it from the list.
                if (!IsInInbox(actual))
                {
                    DeleteMeeting(actual.KeyGroup);
                    return false;
                }
                if (otherDate)
                {
                    if (actual.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                    {
                        TasksViewModel.SetInterfaceAcceptPending(_dataService, actual as TaskObj);
                    }
                    else if (actual.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                    {
                        MeetingsViewModel.SetInterfaceCountAccepted(_dataService, actual as Meeting);
                    }
                }
                return true;
            }
            else if (!hasInsertPending)
            {
                return InsertMeeting(idTypeGroup, keyGroup);
            }
            return false;
        }

        /// <summary>
        /// Linear scan of the queue for an Add entry for the same type and key.
        /// </summary>
        private bool HasInsertPending(string idTypeGroup, string keyGroup)
        {
            foreach (var group in _listToUpdate)
            {
                if (group.Key.Item1 == idTypeGroup && group.Key.Item2 == keyGroup && group.Key.Item3 == GroupTypeOperation.Add)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies all queued work on the main thread in a fixed order. First the list operations
        /// run and their queue is cleared. Then message states, header date text, member counts and
        /// profile changes are applied. Last, the position event may be raised. When hidden or
        /// stopped, every queue keeps its entries for a later call.
        /// </summary>
        private void UpdateLoad()
        {
            if (StopUpdate)
                return;

            if (!IsVisibleViewModel)
                return;
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                try
                {
                    IsRefreshing = true;
                    foreach (var group in _listToUpdate)
                    {
                        switch (group.Key.Item3)
                        {
                            // Subscribing after the initial load means messages are handled only
                            // once the collection holds the loaded items.
                            case GroupTypeOperation.Init:
                                {
                                    LoadDataInit();
                                    OperationInit();
                                    SubcribedEvents();
                                }
                                break;
                            case GroupTypeOperation.Add:
                                {
                                    InsertMeeting(group.Key.Item1, group.Key.Item2);
                                }
                                break;
                            case GroupTypeOperation.Delete:
                                {
                                    DeleteMeeting(group.Key.Item2);
                                }
                                break;
                            case GroupTypeOperation.Update:
                                {
                                    UpdateDataMeeting(group.Key.Item1, group.Key.Item2, HasInsertPending(group.Key.Item1, group.Key.Item2));
                                }
                                break;
                            case GroupTypeOperation.UpdateCountMessage:
                                {
                                    UpdateDataMessageMeeting(group.Key.Item1, group.Key.Item2, HasInsertPending(group.Key.Item1, group.Key.Item2), false, true);
                                }
                                break;
                            case GroupTypeOperation.UpdateGroupMessage:
                                {
                                    UpdateDataMessageMeeting(group.Key.Item1, group.Key.Item2, HasInsertPending(group.Key.Item1, group.Key.Item2), true, false);
                                }
                                break;
                            case GroupTypeOperation.UpdateGroupCountMessage:
                                {
                                    UpdateDataMessageMeeting(group.Key.Item1, group.Key.Item2, HasInsertPending(group.Key.Item1, group.Key.Item2), true, true);
                                }
                                break;
                        }
                    }
                    // This is skipped when an operation throws, because the catch takes over. The
                    // remaining entries then stay queued and are applied again on the next call.
                    _listToUpdate.Clear();
                    foreach (var stateLocal in _listToUpdateState)
                    {
                        var groupLocal = MeetingsTasks.Where(g => g.KeyGroup == stateLocal.Key).FirstOrDefault();
                        if (groupLocal != null)
                        {
                            groupLocal.StateMessage = stateLocal.Value;
                        }
                    }
                    _listToUpdateState.Clear();
                    // Every header refreshes its date text, so labels relative to the current day
                    // stay current on each update.
                    foreach (var grLocal in MeetingsTasks)
                    {
                        if (grLocal.IdTypeGroup == "0")
                        {
                            MeetingTaskGrouping meetingTasksGrouping = grLocal as MeetingTaskGrouping;
                            meetingTasksGrouping.UpdateDate(_idList == MeetingsTasksTypeViewEnum.Calendar);
                        }
                    }
                    foreach (var updateLocal in _listToUpdateChangeCount)
                    {
                        ChangeCountMembersUpdateLoad(updateLocal.Key);
                    }
                    _listToUpdateChangeCount.Clear();
                    foreach (var updateLocal in _listToUpdateChangeProfile)
                    {
                        ChangeProfileUpdateLoad(updateLocal.Value);
                    }
                    _listToUpdateChangeProfile.Clear();
                    // An item just opened from the list suppresses one position update. The flag
                    // is reset even when no event was raised.
                    if (!_openObject)
                    {
                        if (_idList == MeetingsTasksTypeViewEnum.ScheduleGeneral || _idList == MeetingsTasksTypeViewEnum.ScheduleTopic)
                        {
                            UpdatePositionEvent?.Invoke(this, null);
                        }
                    }
                    _openObject = false;
                }
                catch (Exception exc)
                {
                    IsRefreshing = false;
                    _dataService.AddException("75_UL", exc.Message);
                    DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "75"));
                }
                finally
                {
                    IsRefreshing = false;
                }
            }));
        }

        /// <summary>
        /// Decides whether an item belongs to this list. Headers always belong, and types other
        /// than meeting and task never do. With a topic set, non-event-group lists require the
        /// topic in the item's TopicPersonalIds. Event-group lists instead require a meeting's
        /// parent key to equal the topic, and their tasks are not checked here.
        /// </summary>
        private bool IsInInbox(IGroup meeting)
        {
            if (meeting.IdTypeGroup == "0")
            {
                return true;
            }
            if (meeting.IdTypeGroup != GroupBaseObj.TYPEGROUP_MEETING && meeting.IdTypeGroup != GroupBaseObj.TYPEGROUP_TASK)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(_idTopic))
            {
                if (!_eventsOfGroup && !TopicObj.ContainsTopic(_idTopic, meeting.TopicPersonalIds))
                {
                    return false;
                }
                if (_eventsOfGroup)
                {
                    if (meeting.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                    {
                        Meeting meetingTmp = meeting as Meeting;
                        if (meetingTmp.KeyGroupParent != _idTopic)
                        {
                            return false;
                        }
                    }
                }
            }
            // A task needs a start date to appear anywhere. In Calendar mode, a task or meeting
            // belongs exactly when its date falls on DateList's calendar day, and the list-type
            // check is skipped. A meeting without a date counts as today.
            if (meeting.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                TaskObj task = meeting as TaskObj;
                if (!task.WhenStart.HasValue)
                {
                    return false;
                }
                if (_idList == MeetingsTasksTypeViewEnum.Calendar)
                {
                    if (DateList.Year != task.WhenStart.Value.Year || DateList.Month != task.WhenStart.Value.Month || DateList.Day != task.WhenStart.Value.Day)
                    {
                        return false;
                    }
                    return true;
                }
            }
            else if (meeting.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                if (_idList == MeetingsTasksTypeViewEnum.Calendar)
                {
                    Meeting meetingTmp = meeting as Meeting;
                    DateTime when = (meetingTmp.WhenDateTime.HasValue && meetingTmp.WhenDateTime.HasValue) ? meetingTmp.WhenDateTime.Value : DateTime.Now;
                    if (DateList.Year != when.Year || DateList.Month != when.Month || DateList.Day != when.Day)
                    {
                        return false;
                    }
                    return true;
                }
            }
            // Outside Calendar mode, the item's own list type must match this list's type.
            if (_idList != GetIdList(meeting))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores every message whose type part is not "2" or "3". In Calendar mode, once a day is
        /// chosen and the view is visible, it also broadcasts the refresh message before queuing
        /// the operation.
        /// </summary>
        private void OperationGroupObj(object objDb, (string, string, GroupTypeOperation) groupNew)
        {
            if (groupNew.Item1 != "2" && groupNew.Item1 != "3")
            {
                return;
            }
            if (_idList == MeetingsTasksTypeViewEnum.Calendar)
            {
                if (DateList > DateTime.MinValue)
                {
                    if (IsVisibleViewModel)
                    {
                        MessagingCenter.Send(this, SEND_RefreshView);
                    }
                }
            }
            AddListToUpdate(groupNew.Item1, groupNew.Item2, groupNew.Item3);
            UpdateLoad();
        }

        /// <summary>
        /// Marks the open so the next UpdateLoad does not raise the position event. For group-event
        /// lists, it sends a stop-update message before opening a meeting. The item's type is
        /// matched by runtime name.
        /// </summary>
        public async override Task SelectedItemAction()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem.GetType().Name == "Meeting")
                {
                    _openObject = true;
                    if (_eventsOfGroup)
                    {
                        MessagingCenter.Send<object, bool>(this, "SendStopUpdateMeetings", true);
                    }
                    await MeetingsViewModel.SelectedItemActionMeeting(SelectedItem as Meeting);
                }
                if (SelectedItem.GetType().Name == "TaskObj")
                {
                    _openObject = true;
                    await TasksViewModel.SelectedItemActionTaskObj(SelectedItem as TaskObj);
                }
            }
        }

        /// <summary>
        /// Queues the member-list key once and lets UpdateLoad refresh the affected items.
        /// </summary>
        private void ChangeCountMembers(object objDb, string keyMembers)
        {
            if (!_listToUpdateChangeCount.TryGetValue(keyMembers, out string dummy))
            {
                _listToUpdateChangeCount.Add(keyMembers, keyMembers);
            }
            UpdateLoad();
        }

        /// <summary>
        /// Refreshes every shown item that shares the member list. Meetings update their acceptance
        /// count. Tasks update acceptance, recompute their finish icon and flag, and appointment
        /// tasks recompute whether the current user takes part.
        /// </summary>
        private void ChangeCountMembersUpdateLoad(string keyMembers)
        {
            if (MeetingsTasks == null)
            {
                return;
            }
            var listGroups = MeetingsTasks.Where(g => g.KeyMembers == keyMembers).ToList();
            foreach (IGroup group in listGroups)
            {
                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    MeetingsViewModel.SetInterfaceCountAccepted(_dataService, group as Meeting);
                }
                else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    TaskObj task = group as TaskObj;
                    TasksViewModel.SetInterfaceAcceptPending(_dataService, group as TaskObj);
                    (bool, string) canFinish = TaskWF.GetCanFinish(task);
                    task.IconTask = canFinish.Item2;
                    task.CanFinish = canFinish.Item1;
                    if (task.TypeWF == TaskTypeWFEnum.Appointment)
                    {
                        task.IsParticipant = _dataService.DataServiceGroups.GetIfIsParticipant(task.KeyMembers, _dataService.CurrentUser.KeyUser, task.AssignedTo);
                    }
                }
            }
        }
        /// <summary>
        /// Ignores the message if any of its three parts is null or empty. Otherwise it stores the
        /// message under the joined key, replacing an earlier identical entry, and asks UpdateLoad
        /// to apply it.
        /// </summary>
        private void ChangeProfile(object objDb, (string, string, string) profileNew)
        {
            if (MeetingsTasks == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(profileNew.Item1) || string.IsNullOrEmpty(profileNew.Item2) || string.IsNullOrEmpty(profileNew.Item3))
            {
                return;
            }
            string key = $"{profileNew.Item1}_{profileNew.Item2}_{profileNew.Item3}";
            if (!_listToUpdateChangeProfile.TryGetValue(key, out (string, string, string) dummy))
            {
                _listToUpdateChangeProfile.Add(key, profileNew);
            }
            else
            {
                _listToUpdateChangeProfile[key] = profileNew;
            }
            UpdateLoad();
        }
        /// <summary>
        /// Acts only when the second part equals the current user's key. It then refreshes the
        /// accepted text of every shown meeting whose member list key equals the first part. The
        /// third part is not used here.
        /// </summary>
        private void ChangeProfileUpdateLoad((string, string, string) profileNew)
        {
            if (MeetingsTasks == null)
            {
                return;
            }
            if (_dataService.CurrentUser.KeyUser == profileNew.Item2)
            {
                var listGroups = MeetingsTasks.Where(g => g.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING && g.KeyMembers == profileNew.Item1).ToList();
                foreach (IGroup group in listGroups)
                {
                    (group as Meeting).AcceptedTextNotify();
                }
            }
        }

    }
}
