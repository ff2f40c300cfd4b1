/*
 * Keeps a Xamarin.Forms list of task objects in step with the local data store for the list chosen
 * by idList, optionally narrowed by priority and topic. MessagingCenter messages do not change the
 * list directly. They go into three dictionaries, keyed so that repeated entries collapse, and
 * UpdateLoad empties those dictionaries on the main thread, but only while the view model is
 * visible and StopUpdate is false. Group operations run first, then message states, then
 * member-count changes, and each dictionary is cleared after its pass. IsInInbox decides whether
 * each inserted or updated task belongs to the list, and insertion keeps tasks ordered by
 * WhenStart. While the view is hidden, list 2 only adjusts CountTasks, which stays within 0..99.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Members such as IsRefreshing, SelectedItem, EmptyList, Title, _dataService, _dataRest and
    /// DialogService are used here but are not declared in this class.
    /// </summary>
    public class TasksViewModel : BaseViewModelList
    {
        private bool _isVisibleViewModel;
        /// <summary>
        /// Setting this to true clears StopUpdate and immediately empties the queues, so changes
        /// that arrived while the view was hidden are applied when it is shown; setting it to false
        /// only records the value, and later messages stay queued.
        /// </summary>
        public bool IsVisibleViewModel
        {
            get { return _isVisibleViewModel; }
            set
            {
                this.SetPropertyInterface(ref _isVisibleViewModel, value, nameof(IsVisibleViewModel));
                if (_isVisibleViewModel)
                {
                    StopUpdate = false;
                    UpdateLoad();
                    // Only on iOS and only the first time the view becomes visible, the setter
                    // blocks the calling thread for 200 ms after scheduling UpdateLoad; _firstTime
                    // is then cleared, so later showings skip the wait.
                    if (_firstTime && Device.RuntimePlatform == Device.iOS)
                    {
                        Task.Delay(200).Wait();
                        _firstTime = false;
                    }
                }
            }
        }

        /// <summary>
        /// While true, UpdateLoad returns without emptying the queues and OperationGroupObj takes
        /// its counter-only path; only the IsVisibleViewModel setter clears it here.
        /// </summary>
        public bool StopUpdate { get; set; }

        /// <summary>
        /// Only methods reached from UpdateLoad's main-thread callback change this collection.
        /// </summary>
        public ObservableCollection<TaskObj> Tasks { get; set; } = new ObservableCollection<TaskObj>();

        private bool _firstTime = true;
        private bool _isVisibleEntry = true;
        public bool IsVisibleEntry
        {
            get { return _isVisibleEntry; }
            set { this.SetPropertyInterface(ref _isVisibleEntry, value, nameof(IsVisibleEntry)); }
        }

        private string _textToSend = string.Empty;
        public string TextToSend
        {
            get { return _textToSend; }
            // The value is trimmed and null becomes empty, so "  call back " is stored as "call
            // back".
            set { this.SetPropertyInterface(ref _textToSend, value?.Trim() ?? string.Empty, nameof(TextToSend)); }
        }

        /// <summary>
        /// Only lists 1 and 3 create the command; for any other idList SendCommand returns null.
        /// </summary>
        private readonly Command _sendCommand;
        public ICommand SendCommand => _sendCommand;

        /// <summary>
        /// Pending group operations keyed by (group type id, group key, operation). The value
        /// repeats the key. The same triple queued twice becomes one entry, but different
        /// operations on the same group stay separate.
        /// </summary>
        public Dictionary<(string, string, GroupTypeOperation), string> _listToUpdate = new Dictionary<(string, string, GroupTypeOperation), string>();
        /// <summary>
        /// Latest message state per key, stored as a string; a later state for the same key
        /// overwrites the earlier one.
        /// </summary>
        public Dictionary<string, string> _listToUpdateState = new Dictionary<string, string>();
        /// <summary>
        /// Member-set keys whose counts changed; the value repeats the key and only the keys are
        /// used.
        /// </summary>
        public Dictionary<string, string> _listToUpdateChangeCount = new Dictionary<string, string>();

        private int _idList  = 1;
        private string _priority = string.Empty;
        private string _idTopic = string.Empty;
        
        /// <summary>
        /// Lists 1 and 3 show the entry box and get a send command. List 2 loads its data and
        /// subscribes to messages at construction, while the other lists wait until the first queue
        /// pass handles Init.
        /// </summary>
        public TasksViewModel(int idList, string idPriority, string idTopic)
        {
            _idList = idList;
            _priority = idPriority;
            _idTopic = idTopic;

            IsVisibleEntry = _idList == 1 || _idList == 3;
            if (IsVisibleEntry)
            {
                _sendCommand = new Command(async () => await CreateTask());
            }

            if (_idList == 2)
            {
                LoadDataInit();
                SubcribedEvents();

                // The badge count is capped: 40 loaded tasks give 40, 150 give 99, and a null
                // result gives 0.
                if (_listInit == null || _listInit.Count < 100)
                {
                    CountTasks = _listInit?.Count ?? 0;
                }
                else
                {
                    CountTasks = 99;
                }

                // Refresh is queued instead of Init because the data is already loaded and the
                // events are already subscribed; the first pass only moves _listInit into Tasks.
                AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Refresh);
            }
            else
            {
                // Init makes the first successful UpdateLoad load the data, fill Tasks and
                // subscribe to events.
                AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Init);
            }
        }
        
        /// <summary>
        /// All three message handlers only queue work and then call UpdateLoad, so nothing changes
        /// while the view model is hidden.
        /// </summary>
        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string idTypeGroup, string keyGroup, GroupTypeOperation operation)>(this, "SEND_OperationGroupObj", OperationGroupObj);
            MessagingCenter.Subscribe<object, (string keyMessage, string keyGroup, int state)>(this, "UpdateStateMessageObj", UpdateStateMessageObj);
            
            MessagingCenter.Subscribe<object, string>(this, "SEND_GroupMemberChangedCount", ChangeCountMembers);
        }
        
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string idTypeGroup, string keyGroup, GroupTypeOperation operation)>(this, "SEND_OperationGroupObj");
            MessagingCenter.Unsubscribe<object, (string keyMessage, string keyGroup, int state)>(this, "UpdateStateMessageObj");

            MessagingCenter.Unsubscribe<object, string>(this, "SEND_GroupMemberChangedCount");
        }

        /// <summary>
        /// The TryGetValue guard keeps Dictionary.Add from throwing on a duplicate key, which makes
        /// repeated identical notifications harmless.
        /// </summary>
        private void AddListToUpdate(string idTypeGroup, string keyGroup, GroupTypeOperation operation)
        {
            if (!_listToUpdate.TryGetValue((idTypeGroup, keyGroup, operation), out _))
            {
                _listToUpdate.Add((idTypeGroup, keyGroup, operation), keyGroup);
            }
        }

        /// <summary>
        /// Only list 2 shows a count; a list 2 with 120 tasks reports 99, and every other list
        /// reports 0.
        /// </summary>
        private void UpdateCountTasks()
        {
            if(_idList == 2)
            {
                if (Tasks.Count < 100)
                {
                    CountTasks = Tasks.Count;
                }
                else
                {
                    CountTasks = 99;
                }
            }
            else
            {
                CountTasks = 0;
            }
            
        }

        private int _countTasks;
        public int CountTasks
        {
            get { return _countTasks; }
            set { this.SetPropertyInterface(ref _countTasks, value, nameof(CountTasks)); }
        }
        #region "DataInit"

        /// <summary>
        /// List 3 takes list 2's results and then adds list 1's results to that same returned list,
        /// with both queries narrowed by topic; the other lists query without a topic.
        /// </summary>
        private void LoadDataInit()
        {
            try
            {
                // Resetting first means that a failure in the first query leaves _listInit null,
                // so OperationInit then does nothing.
                _listInit = null;
                if (_idList == 3)
                {
                    _listInit = _dataService.DataServiceGroups.GetTasksList(2, _priority, _idTopic);
                    foreach (TaskObj obj in _dataService.DataServiceGroups.GetTasksList(1, _priority, _idTopic))
                    {
                        _listInit.Add(obj);
                    }
                }
                else
                {
                    _listInit = _dataService.DataServiceGroups.GetTasksList(_idList, _priority, string.Empty);
                }
            }
            catch (Exception)
            {
                // The error is shown to the user but not logged, unlike the other "62" failures.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "62"));
            }
        }

        private List<TaskObj> _listInit;
        /// <summary>
        /// Fills in display fields for every loaded item before touching Tasks, then replaces the
        /// contents of Tasks. Because _listInit is cleared in finally, a later Refresh or Init
        /// without a fresh load has no effect.
        /// </summary>
        private void OperationInit()
        {
            if (_listInit == null)
            {
                return;
            }

            foreach (TaskObj item in _listInit)
            {
                SetInterfaceTaskObj(item, _dataService, false);
            }

            try
            {
                IsRefreshing = true;
                // An exception while adding is swallowed, which can leave Tasks only partly
                // filled.
                Tasks.Clear();

                foreach (TaskObj item in _listInit)
                {
                    Tasks.Add(item);
                }

                UpdateCountTasks();
                // The empty-list text is assigned only after the first fill, so it does not show
                // before data has loaded.
                EmptyList = AppResources.TasksListEmpty;
            }
            catch (Exception) { }
            finally
            {
                IsRefreshing = false;
                _listInit = null;
            }
        }

        #endregion

        #region "Update"
       
        /// <summary>
        /// Records the newest state under the message key and asks for a pass. UpdateLoad later
        /// applies each entry to the task whose KeyGroup equals that key.
        /// </summary>
        private void UpdateStateMessageObj(object objDb, (string keyMessage, string keyGroup, int state) stateNew)
        {
            if (_listToUpdateState.TryGetValue(stateNew.keyMessage, out _))
            {
                _listToUpdateState[stateNew.keyMessage] = stateNew.state.ToString();
            }
            else
            {
                _listToUpdateState.Add(stateNew.keyMessage, stateNew.state.ToString());
            }

            UpdateLoad();
        }

        /// <summary>
        /// Callers reach this only from inside UpdateLoad's main-thread callback, which is where
        /// the count is refreshed together with the removal.
        /// </summary>
        private void DeleteTaskInMainThread(TaskObj grLocal3)
        {
            Tasks.Remove(grLocal3);
            UpdateCountTasks();
        }

        /// <summary>
        /// Removes the first task with the key; an unknown key does nothing, and the result is true
        /// in every case.
        /// </summary>
        private bool DeleteTask(string keyGroup)
        {
            try
            {
                TaskObj group = Tasks.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
                if (group != null)
                {
                    DeleteTaskInMainThread(group);
                }
            }
            catch (Exception) { }


            return true;
        }

        /// <summary>
        /// New tasks without WhenStart go after the existing undated ones, in front of the first
        /// dated task. Dated tasks go in front of the first strictly later one. For [none, 10:00,
        /// 12:00], an 11:00 task lands at index 2 and an undated one at index 1.
        /// </summary>
        private void InsertInMainThread(TaskObj groupNew)
        {
            int position = -1;

            for (int i = 0; i < Tasks.Count; i++)
            {
                if (groupNew.WhenStart == null && Tasks[i].WhenStart != null)
                {
                    position = i;
                    break;
                }

                if (Tasks[i].WhenStart != null && Tasks[i].WhenStart > groupNew.WhenStart)
                {
                    position = i;
                    break;
                }                                
            }

            // When no later task exists, including an empty list, the task is added at the end.
            if (position == -1) position = Tasks.Count;

            Tasks.Insert(position < 0 ? 0 : position, groupNew);
            UpdateCountTasks();
        }

        /// <summary>
        /// Reloads the task from the store and returns false if it is missing or does not belong to
        /// this list. Its display fields are filled before it goes in, and a task already shown
        /// under the same key is not added twice.
        /// </summary>
        private bool InsertTask(string idTypeGroup, string keyGroup)
        {
            if (Tasks == null)
            {
                return false;
            }

            TaskObj obj = _dataService.DataServiceGroups.GetTaskObj(keyGroup);
            if (obj == null)
            {
                return false;
            }

            if (!IsInInbox(obj))
            {
                return false;
            }

            SetInterfaceTaskObj(obj, _dataService, false);

            try
            {
                TaskObj grLocal = Tasks.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
                if (grLocal == null)
                {
                    InsertInMainThread(obj);
                }
            }
            catch (Exception) { }

            return true;
        }

        /// <summary>
        /// Refreshes a shown task from the store and removes it if it no longer belongs. If the
        /// task is absent, it is inserted unless an Add for the same group is still queued, in
        /// which case that Add entry inserts it.
        /// </summary>
        private bool UpdateDataTask(string idTypeGroup, string keyGroup, bool hasInsertPending)
        {
            TaskObj grLocal = Tasks.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (grLocal != null)
            {
                TaskObj grToCompare = _dataService.DataServiceGroups.GetTaskObj(keyGroup);
                if (grToCompare == null)
                {
                    return false;
                }

                // This must be read before CopyData, because CopyData overwrites
                // grLocal.WhenStart.
                bool changeHour = (grLocal.WhenStart != grToCompare.WhenStart);

                grLocal.CopyData(grToCompare, _dataService, false);
                if (!IsInInbox(grToCompare))
                {
                    DeleteTask(grToCompare.KeyGroup);
                    return false;
                }

                SetInterfaceAcceptPending(_dataService, grToCompare);

                // A changed start time means the position may be wrong, so the task is removed and
                // inserted again; for example, moving 09:00 to 15:00 places it after the 12:00
                // task.
                if (changeHour)
                {
                    try
                    {
                        DeleteTaskInMainThread(grLocal);
                        InsertInMainThread(grLocal);
                    }
                    catch (Exception) { }
                }


                return true;
            }

            return hasInsertPending ? false : InsertTask(idTypeGroup, keyGroup);
        }
        
        /// <summary>
        /// changeDataMsg copies the last-message fields and changeCount copies the unread count.
        /// Accept-pending is recomputed only when Accepted actually changed, because that is one of
        /// its inputs.
        /// </summary>
        private bool UpdateDataMessageTask(string idTypeGroup, string keyGroup, bool hasInsertPending, bool changeDataMsg, bool changeCount)
        {
            TaskObj grLocal = Tasks.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (grLocal != null)
            {
                TaskObj grUpdate = _dataService.DataServiceGroups.GetTaskObj(keyGroup);
                if (grUpdate == null)
                {
                    return false;
                }

                bool changeTask = false;
                if (changeDataMsg)
                {
                    changeTask = grLocal.Accepted != grUpdate.Accepted;

                    grLocal.DateLastMessage = grUpdate.DateLastMessage;
                    grLocal.LastMessage = grUpdate.LastMessage;
                    grLocal.Accepted = grUpdate.Accepted;
                    grLocal.KeyMessage = grUpdate.KeyMessage;
                    grLocal.StateMessage = grUpdate.StateMessage;

                    // The date text is blanked when either the message text or its date is
                    // missing, so an empty preview never shows a timestamp.
                    if (string.IsNullOrEmpty(grUpdate.LastMessage) || !grUpdate.DateLastMessage.HasValue)
                    {
                        grLocal.DateLastMessageText = string.Empty;
                    }
                    else
                    {
                        grLocal.DateLastMessageText = DateText.ToTextDateTime(grUpdate.DateLastMessage.Value);
                    }
                }

                if(changeCount)
                {
                    grLocal.CountMessagesNew = grUpdate.CountMessagesNew;
                }

               
                // Membership is checked again on the updated local copy, so a task can leave the
                // list through a message update.
                if (!IsInInbox(grLocal))
                {
                    DeleteTask(grLocal.KeyGroup);
                    return false;
                }

                if (changeTask)
                {
                    SetInterfaceAcceptPending(_dataService, grLocal);
                }

                return true;
            }

            return hasInsertPending ? false : InsertTask(idTypeGroup, keyGroup);
        }

        /// <summary>
        /// Scans the whole queue, including Add entries already handled in the current pass. That
        /// is harmless, because such a task is already in Tasks when Update runs.
        /// </summary>
        private bool HasInsertPending(string idTypeGroup, string keyGroup)
        {
            foreach (KeyValuePair<(string idTypeGroup, string keyGroup, GroupTypeOperation operation), string> item in _listToUpdate)
            {
                if (item.Key.idTypeGroup == idTypeGroup && item.Key.keyGroup == keyGroup && item.Key.operation == GroupTypeOperation.Add)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The visibility and StopUpdate checks run when the method is called, not when the posted
        /// callback runs. IsRefreshing marks the whole pass.
        /// </summary>
        private void UpdateLoad()
        {
            if (StopUpdate || !IsVisibleViewModel)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(
            () =>
            {
                try
                {
                    IsRefreshing = true;

                    foreach (KeyValuePair<(string idTypeGroup, string keyGroup, GroupTypeOperation operation), string> item in _listToUpdate)
                    {
                        #region "Event Group"

                        switch (item.Key.operation)
                        {
                            // Init is the only case that loads from the store, and it also
                            // subscribes to events, which lists other than 2 have not done yet.
                            case GroupTypeOperation.Init:
                                LoadDataInit();
                                OperationInit();
                                SubcribedEvents();
                                break;
                            case GroupTypeOperation.Refresh:
                                OperationInit();
                                break;
                            case GroupTypeOperation.Add:
                                InsertTask(item.Key.idTypeGroup, item.Key.keyGroup);
                                break;
                            case GroupTypeOperation.Delete:
                                DeleteTask(item.Key.keyGroup);
                                break;
                            case GroupTypeOperation.Update:
                                UpdateDataTask(item.Key.idTypeGroup, item.Key.keyGroup, HasInsertPending(item.Key.idTypeGroup, item.Key.keyGroup));
                                break;
                            case GroupTypeOperation.UpdateCountMessage:
                                UpdateDataMessageTask(item.Key.idTypeGroup, item.Key.keyGroup, HasInsertPending(item.Key.idTypeGroup, item.Key.keyGroup), false, true);
                                break;
                            case GroupTypeOperation.UpdateGroupMessage:
                                UpdateDataMessageTask(item.Key.idTypeGroup, item.Key.keyGroup, HasInsertPending(item.Key.idTypeGroup, item.Key.keyGroup), true, false);                                
                                break;
                            case GroupTypeOperation.UpdateGroupCountMessage:
                                UpdateDataMessageTask(item.Key.idTypeGroup, item.Key.keyGroup, HasInsertPending(item.Key.idTypeGroup, item.Key.keyGroup), true, true);
                                break;
                        }

                        #endregion
                    }
                    // The group queue is cleared only when the loop completes; if an exception
                    // stops it, the entries stay queued for the next pass.
                    _listToUpdate.Clear();

                    #region "Event Message"

                    // Applies each stored state as a string to the first task whose KeyGroup
                    // matches the entry key.
                    foreach (KeyValuePair<string, string> item in _listToUpdateState)
                    {
                        TaskObj grLocal2 = Tasks.Where(g => g.KeyGroup == item.Key).FirstOrDefault();
                        if (grLocal2 != null)
                        {
                            grLocal2.StateMessage = item.Value;
                        }
                    }
                    _listToUpdateState.Clear();

                    #endregion

                    // Each changed member set refreshes every task that shares it.
                    foreach (KeyValuePair<string, string> item in _listToUpdateChangeCount)
                    {
                        ChangeCountMembersUpdateLoad(item.Key);
                    }
                    _listToUpdateChangeCount.Clear();
                }
                catch (Exception ex)
                {
                    IsRefreshing = false;
                    _dataService.AddException("62", ex.Message);
                    DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "62"));
                }
                finally
                {
                    IsRefreshing = false;
                }
            });
        }
              
        #endregion

        /// <summary>
        /// A task belongs to the list only if it is a task-type group, maps to this idList, and
        /// contains the topic when one is set. With a priority set, the priorities must match
        /// exactly. Without one, list 1 accepts only undated tasks, list 3 accepts expired tasks
        /// whatever their date and other tasks only if undated, and any other list accepts all
        /// tasks.
        /// </summary>
        private bool IsInInbox(TaskObj taskObj)
        {
            if (taskObj.IdTypeGroup != GroupBaseObj.TYPEGROUP_TASK)
            {
                return false;
            }

            if(_idList != taskObj.GetIdList(_dataService, _priority, _idTopic))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(_idTopic))
            {
                if (!TopicObj.ContainsTopic(_idTopic, taskObj.TopicPersonalIds))
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(_priority))
            {
                return _priority == taskObj.Priority;
            }
            else
            {
                // _priority is already known to be empty in this branch, so only _idList decides
                // which rule applies.
                if (_idList == 1 && string.IsNullOrEmpty(_priority))
                {
                    return taskObj.WhenStart == null;
                }
                else if (_idList == 3 && string.IsNullOrEmpty(_priority))
                {
                    if (taskObj.StateTaskObj != StateTaskObjEnum.GetStateExpiredId())
                    {
                        return taskObj.WhenStart == null;
                    }
                }

                return true;
            }

        }

        /// <summary>
        /// Ignores non-task groups and queues the operation, then runs a pass if the view is
        /// showing. Otherwise list 2 adjusts CountTasks without touching Tasks.
        /// </summary>
        private void OperationGroupObj(object objDb, (string idTypeGroup, string keyGroup, GroupTypeOperation operation) groupNew)
        {
            if(groupNew.idTypeGroup != GroupBaseObj.TYPEGROUP_TASK)
            {
                return;
            }

            AddListToUpdate(groupNew.idTypeGroup, groupNew.keyGroup, groupNew.operation);
            if (IsVisibleViewModel && !StopUpdate)
            {
                UpdateLoad();
                return;
            }

            if (_idList == 2)
            {
                switch (groupNew.operation)
                {
                    // The count rises only for a task that exists in the store and belongs to the
                    // list, and it never goes above 99.
                    case GroupTypeOperation.Add:
                        TaskObj group = _dataService.DataServiceGroups.GetTaskObj(groupNew.keyGroup);
                        if (group != null && CountTasks < 99)
                        {
                            if (IsInInbox(group))
                            {
                                CountTasks += 1;
                            }
                        }
                        break;
                    // The count falls only when the task is currently in Tasks, and never below 0.
                    case GroupTypeOperation.Delete:
                        TaskObj group2 = Tasks.Where(t => t.KeyGroup == groupNew.keyGroup).FirstOrDefault();
                        if (group2 != null && CountTasks > 0)
                        {
                            CountTasks -= 1;
                        }
                        break;
                    // A shown task that no longer passes IsInInbox lowers the count, while an
                    // unshown task that now belongs raises it. The shown case checks the local
                    // copy, not the store.
                    case GroupTypeOperation.Update:
                        TaskObj group3 = Tasks.Where(t => t.KeyGroup == groupNew.keyGroup).FirstOrDefault();
                        if (group3 != null)
                        {
                            TaskObj groupToCompare = new TaskObj();
                            groupToCompare.CopyData(group3, _dataService, false);
                            groupToCompare.CopyDataKey(group3);                            
                            if (!IsInInbox(group3))
                            {
                                if (CountTasks > 0)
                                {
                                    CountTasks -= 1;
                                }
                            }
                        }
                        else
                        {
                            TaskObj group4 = _dataService.DataServiceGroups.GetTaskObj(groupNew.keyGroup);
                            if (group4 != null && CountTasks < 99)
                            {
                                if (IsInInbox(group4))
                                {
                                    CountTasks += 1;
                                }
                            }
                        }
                        break;
                }
            }
        }
                
        /// <summary>
        /// Does nothing when no item is selected, otherwise passes the selected item on as a
        /// TaskObj.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            if (SelectedItem != null)
            {
                await SelectedItemActionTaskObj((TaskObj)SelectedItem);
            }
        }

        /// <summary>
        /// Records the group as current before navigating. Accepted tasks open TaskPage and others
        /// open TaskInvitationPage, and any navigation exception is swallowed.
        /// </summary>
        public static async Task SelectedItemActionTaskObj(TaskObj taskObj)
        {
            try
            {
                AppShellViewModel.SetGroup(taskObj.IdTypeGroup, taskObj.KeyGroup, string.Empty );
                if (taskObj.Accepted)
                {
                    await Shell.Current.GoToAsync($"{nameof(TaskPage)}");
                }
                else
                {
                    await Shell.Current.GoToAsync($"{nameof(TaskInvitationPage)}");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds the display fields from the data fields. With groupHour, a start of 14:37 gives
        /// WhenDay at 14:00 on that date; without it, WhenDay is midnight. A task without a start
        /// shows the placeholder and groups under today.
        /// </summary>
        public static void SetInterfaceTaskObj(TaskObj item, IDataService ds, bool groupHour)
        {
            item.AssignPhotoGroupLocal(false);

            if (item.DateLastMessage.HasValue)
            {
                item.DateLastMessageText = DateText.ToTextDateTime(item.DateLastMessage.Value);
            }
            else
            {
                item.DateLastMessageText = string.Empty;
            }

            if (item.WhenStart.HasValue)
            {
                item.When = DateText.ToTextDateTimeComplete(item.WhenStart.Value);
                if (groupHour)
                {
                    item.WhenDay = new DateTime(item.WhenStart.Value.Year, item.WhenStart.Value.Month, item.WhenStart.Value.Day, item.WhenStart.Value.Hour, 0, 0);
                }
                else
                {
                    item.WhenDay = new DateTime(item.WhenStart.Value.Year, item.WhenStart.Value.Month, item.WhenStart.Value.Day);
                }
            }
            else
            {
                item.When = AppResources.FieldDateROPlaceholder;
                item.WhenDay = DateTime.Today;
            }

            item.StateTaskObjText = StateTaskObjEnum.GetText(item.StateTaskObj);
            // The assignee text is the member's nickname, a fixed text when no profile is found,
            // and empty when nobody is assigned.
            if (!string.IsNullOrEmpty(item.AssignedTo))
            {
                UserProfile userProfile = ds.GetMemberUserProfile(item.KeyMembers, item.AssignedTo);
                if (userProfile == null)
                {
                    item.AssingedToText = "Sin asignado";
                }
                else
                {
                    item.AssingedToText = userProfile.Nickname;
                }
            }
            else
            {
                item.AssingedToText = string.Empty;
            }

            (bool, string) canFinish = TaskWF.GetCanFinish(item);
            item.IconTask = canFinish.Item2;
            item.CanFinish = canFinish.Item1;
            // This runs last because it only sets AcceptPending and relies on the state and
            // Accepted values already on the item.
            SetInterfaceAcceptPending(ds, item);
        }

       /// <summary>
       /// Cancelled, ended and unaccepted tasks always get an empty marker. Otherwise the fixed
       /// marker is shown only when the store reports at least one member with a pending
       /// acceptance.
       /// </summary>
       public static void SetInterfaceAcceptPending(IDataService ds, TaskObj taskObj)
        {
            if (taskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId() || taskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId() || !taskObj.Accepted)
            {
                taskObj.AcceptPending = string.Empty;
                return;
            }

            if (ds.DataServiceGroups.GetGroupMembersCountAcceptedPending(taskObj.KeyMembers) > 0)
            {
                taskObj.AcceptPending = "\uF150";
            }
            else
            {
                taskObj.AcceptPending = string.Empty;
            }
        }

        /// <summary>
        /// On failure, the second returned value is shown as the message. On success, the new group
        /// is announced under type "3" and a sync runs, with sync errors logged as "62". The entry
        /// text is cleared in both cases.
        /// </summary>
        private async Task CreateTask()
        {
            (bool ok, string key) = await TaskEditionViewModel.CreateTaskFromText(_dataService, TaskTypeWFEnum.SimpleTask, _idTopic, _textToSend, null, _priority);            
            if (!ok)
            {
                DialogService.MessageSimple(Title, key);
            }
            else
            {
                try
                {
                    GroupNewViewModel.AddGroupObj(this, "3", key);
                    await _dataRest.SyncAllLocalAsync(false);
                }
                catch (Exception ex)
                {
                    _dataService.AddException("62", ex.Message);
                }
            }

            TextToSend = string.Empty;
        }

        #region "Change Count Members"

        /// <summary>
        /// Queues the member-set key once and asks for a pass, so several changes to the same set
        /// cause one refresh.
        /// </summary>
        private void ChangeCountMembers(object objDb, string keyMembers)
        {
            if (Tasks == null)
            {
                return;
            }

            if (!_listToUpdateChangeCount.TryGetValue(keyMembers, out _))
            {
                _listToUpdateChangeCount.Add(keyMembers, keyMembers);
            }

            UpdateLoad();
        }

        /// <summary>
        /// ToList takes a snapshot of the matching tasks before their properties change. Each task
        /// gets its accept-pending marker, finish icon and finish flag recomputed, and Appointment
        /// tasks also recompute whether the current user takes part.
        /// </summary>
        private void ChangeCountMembersUpdateLoad(string keyMembers)
        {
            if (Tasks == null)
            {
                return;
            }
            
            foreach (TaskObj item in Tasks.Where(g => g.KeyMembers == keyMembers).ToList())
            {
                TaskObj taskObj = item;
                SetInterfaceAcceptPending(_dataService, item);
                (bool, string) canFinish = TaskWF.GetCanFinish(taskObj);
                taskObj.IconTask = canFinish.Item2;
                taskObj.CanFinish = canFinish.Item1;


                if (taskObj.TypeWF == TaskTypeWFEnum.Appointment)
                {
                    item.IsParticipant = _dataService.DataServiceGroups.GetIfIsParticipant(taskObj.KeyMembers, _dataService.CurrentUser.KeyUser, taskObj.AssignedTo);
                }
            }
        }

        #endregion
    }
}
