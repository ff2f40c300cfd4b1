/*
 * Builds one merged list of groups, contact dialogs, meetings and tasks for a topic and a state,
 * and keeps it current from MessagingCenter notifications. Each notification handler only records
 * the change in one of the pending dictionaries and then calls UpdateLoad, which does nothing
 * while the view is hidden or StopUpdate is set. When allowed, UpdateLoad applies all pending work
 * on the main thread, clears the dictionaries, and raises UpdatePositionEvent. The constructor
 * queues an Init entry, so the first flush after the view becomes visible loads the list and
 * subscribes the handlers.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class AllViewModel : BaseViewModelList
    {
        bool _isVisibleViewModel;
        public bool IsVisibleGroupsViewModel
        {
            get { return _isVisibleViewModel; }
            // Turning visibility on clears StopUpdate and flushes everything queued while hidden.
            // Only on iOS, the first time, the calling thread is blocked for 200 ms with a
            // synchronous Wait and _firstTime is then cleared; on other platforms _firstTime stays
            // true and the branch does nothing.
            set { SetPropertyInterface(ref _isVisibleViewModel, value); if (_isVisibleViewModel) { StopUpdate = false; UpdateLoad(); if (_firstTime) { if (Device.RuntimePlatform == Device.iOS) { Task.Delay(200).Wait(); _firstTime = false; } } } }
        }

        /// <summary>
        /// Collection bound by the view; OperationInit rebuilds it in unread/date order, while
        /// later inserts go through InsertInMainThread, which places items by name.
        /// </summary>
        public ObservableCollection<IGroup> Groups { get; set; } = new ObservableCollection<IGroup>();
        /// <summary>
        /// While true, changes are queued but not applied; showing the view clears it.
        /// </summary>
        public bool StopUpdate { get; set; }
        /// <summary>
        /// Raised on the main thread after queued list operations were applied.
        /// </summary>
        public event EventHandler UpdatePositionEvent;
        private bool _firstTime = true;
        /// <summary>
        /// Pending group operations keyed by (type id, key, operation); the value repeats the key.
        /// The same triple queued twice is applied once, but different operations on the same key
        /// are separate entries, applied in the dictionary's enumeration order.
        /// </summary>
        public Dictionary<(string, string, GroupTypeOperation), string> _listToUpdate = new Dictionary<(string, string, GroupTypeOperation), string>();
        /// <summary>
        /// Pending message states by group key; a newer notification for the same key overwrites
        /// the older value.
        /// </summary>
        public Dictionary<string, string> _listToUpdateState = new Dictionary<string, string>();
        /// <summary>
        /// Pending member-count changes; key and value are both the members key, so the dictionary
        /// works as a set.
        /// </summary>
        public Dictionary<string, string> _listToUpdateChangeCount = new Dictionary<string, string>();
        /// <summary>
        /// Pending shown-profile changes, keyed by the three parts joined with underscores and
        /// holding the original triple.
        /// </summary>
        public Dictionary<string, (string, string, string)> _listToUpdateChangeProfile = new Dictionary<string, (string, string, string)>();
        /// <summary>
        /// Pending profile updates by profile key; only the first notification per key is kept
        /// until the next flush.
        /// </summary>
        public Dictionary<string, (string, ProfileTypeOperation)> _listToUpdateProfile = new Dictionary<string, (string, ProfileTypeOperation)>();

        /// <summary>
        /// Nothing is loaded here: the queued Init is applied by the first UpdateLoad that runs
        /// while visible, and that same step subscribes the messaging handlers.
        /// </summary>
        public AllViewModel(string idTopic, int stateGroup)
        {
            _idTopic = idTopic;
            _stateGroup = stateGroup;
            AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Init);
        }

        protected string _idTopic = string.Empty;

        /// <summary>
        /// Registers the five handlers; each one queues its change and flushes at once only if the
        /// view is visible. This runs from the Init case of UpdateLoad.
        /// </summary>
        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, string, GroupTypeOperation)>(this, MessageService.SEND_OperationGroupObj, OperationGroupObj);
            MessagingCenter.Subscribe<object, (string, string, int)>(this, MessageService.UpdateStateMessageObj, UpdateStateMessageObj);
            MessagingCenter.Subscribe<object, (string, ProfileTypeOperation)>(this, MessageService.SEND_OperationProfileObjKey, OperationProfileObj);
            MessagingCenter.Subscribe<object, (string, string, string)>(this, MessageService.SEND_ChangeProfile, ChangeProfile);
            MessagingCenter.Subscribe<object, string>(this, MessageService.SEND_GroupMemberChangedCount, ChangeCountMembers);
        }

        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string, string, GroupTypeOperation)>(this, MessageService.SEND_OperationGroupObj);
            MessagingCenter.Unsubscribe<object, (string, string, int)>(this, MessageService.UpdateStateMessageObj);
            MessagingCenter.Unsubscribe<object, (string, ProfileTypeOperation)>(this, MessageService.SEND_OperationProfileObjKey);
            MessagingCenter.Unsubscribe<object, (string, string, string)>(this, MessageService.SEND_ChangeProfile);
            MessagingCenter.Unsubscribe<object, string>(this, MessageService.SEND_GroupMemberChangedCount);
        }

        /// <summary>
        /// Adds the triple only when absent, so repeated identical notifications before a flush
        /// result in a single operation.
        /// </summary>
        protected void AddListToUpdate(string idTypeGroup, string keyGroup, GroupTypeOperation operation)
        {
            if (!_listToUpdate.TryGetValue((idTypeGroup, keyGroup, operation), out var _))
                _listToUpdate.Add((idTypeGroup, keyGroup, operation), keyGroup);
        }

        /// <summary>
        /// Fetches the four kinds of items from the data service and keeps those IsInInbox accepts
        /// for this topic and state. The result is concatenated as groups, dialogs, meetings, then
        /// tasks, unsorted; OperationInit sorts it.
        /// </summary>
        public static List<IGroup> Elements(IDataService ds, int stateGroup, string idTopic)
        {
            List<IGroup> sources = new List<IGroup>();

            List<Group> groups = ds.DataServiceGroups.GetAllGroupsInbox(false, stateGroup, idTopic);
            List<GroupDialog2> dialogs = ds.DataServiceGroups.GetAllGroupDialgo2sInbox(false, stateGroup, idTopic);
            List<Meeting> meetings = ds.DataServiceGroups.GetAllMeetingsInbox(false, false, idTopic);

            List<TaskObj> tasks = ds.DataServiceGroups.GetAllTasksInbox(false, idTopic);

            foreach (var item in groups)
            {
                if (IsInInbox(item, idTopic, stateGroup))
                    sources.Add(item);
            }

            foreach (var item in dialogs)
            {
                if (IsInInbox(item, idTopic, stateGroup))
                    sources.Add(item);
            }

            foreach (var item in meetings)
            {
                if (IsInInbox(item, idTopic, stateGroup))
                    sources.Add(item);
            }

            foreach (var item in tasks)
            {
                if (IsInInbox(item, idTopic, stateGroup))
                    sources.Add(item);
            }

            return sources;
        }

        protected int _stateGroup = 0;
        /// <summary>
        /// Holds a freshly loaded list between RefreshInbox and OperationInit; OperationInit
        /// consumes it and sets it back to null.
        /// </summary>
        List<IGroup> _listInit;
        /// <summary>
        /// Loads the list into _listInit. With a null sender, as the Init case passes, it only
        /// loads. With a sender it rebuilds at once when visible, or queues a Refresh otherwise.
        /// Failures are logged under code "31" and shown to the user.
        /// </summary>
        void RefreshInbox(SettingViewModel sender)
        {
            try
            {
                _listInit = LoadElements();

                if (sender != null)
                {
                    if (IsVisibleGroupsViewModel)
                    {
                        OperationInit();
                    }
                    else
                    {
                        AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Refresh);
                    }
                }
            }
            catch (Exception ex)
            {
                _dataService.AddException("31", ex.Message);
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "31"));
            }
        }

        /// <summary>
        /// Returns when no loaded list is waiting, so a second Refresh in the same flush is a
        /// no-op. It prepares display data for each item, then replaces Groups: items with unread
        /// messages first, each part by newest DateLastMessage. Example: A unread on day 1, B read
        /// on day 5, C unread on day 3 gives C, A, B.
        /// </summary>
        void OperationInit()
        {
            if (_listInit == null)
                return;

            foreach (var item in _listInit)
            {
                SetInterfaceGroup(item);
            }

            try
            {
                IsRefreshing = true;
                Groups.Clear();

                foreach (var item in _listInit.OrderByDescending(x => x.CountMessagesNew > 0).ThenByDescending(x => x.DateLastMessage).ToList())
                {
                    Groups.Add(item);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                IsRefreshing = false;
                // Clearing here means every load is shown once; a later rebuild needs a new
                // RefreshInbox.
                _listInit = null;
            }
        }

        /// <summary>
        /// While hidden or stopped, the pending dictionaries stay untouched and are applied by a
        /// later call. The work is posted to the main thread, so it runs after this method returns.
        /// Order: group operations, UpdatePositionEvent, message states, member counts,
        /// shown-profile changes, profile updates.
        /// </summary>
        protected void UpdateLoad()
        {
            if (!IsVisibleGroupsViewModel || StopUpdate)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    IsRefreshing = true;
                    foreach (var item in _listToUpdate)
                    {
                        switch (item.Key.Item3)
                        {
                            case GroupTypeOperation.Init:
                                // Loads, builds the list and subscribes, in that order. The Init
                                // entry is queued only by the constructor.
                                RefreshInbox(null);
                                OperationInit();
                                SubcribedEvents();
                                break;
                            case GroupTypeOperation.Add:
                                InsertGroup(item.Key.Item1, item.Key.Item2);
                                break;
                            case GroupTypeOperation.Delete:
                                DeleteGroup(item.Key.Item2);
                                break;
                            case GroupTypeOperation.Update:
                                UpdateDataGroup(item.Key.Item1, item.Key.Item2);
                                break;
                            case GroupTypeOperation.UpdateCountMessage:
                                UpdateDataMessageGroup(item.Key.Item1, item.Key.Item2, false, true);
                                break;
                            case GroupTypeOperation.UpdateGroupMessage:
                                UpdateDataMessageGroup(item.Key.Item1, item.Key.Item2, true, false);
                                break;
                            case GroupTypeOperation.UpdateGroupCountMessage:
                                UpdateDataMessageGroup(item.Key.Item1, item.Key.Item2, true, true);
                                break;
                            case GroupTypeOperation.Refresh:
                                OperationInit();
                                break;
                            default: break;
                        }
                    }
                    // The position event fires only when at least one group operation was queued,
                    // not for state, count or profile changes alone.
                    if (_listToUpdate.Count > 0)
                        UpdatePositionEvent?.Invoke(this, null);
                    _listToUpdate.Clear();

                    foreach (var item in _listToUpdateState)
                    {
                        // Applied to the first item with the key; states for keys not in the list
                        // are dropped when the dictionary is cleared.
                        IGroup g = Groups.Where(g => g.KeyGroup == item.Key).FirstOrDefault();
                        if (g != null)
                        {
                            g.StateMessage = item.Value;
                        }
                    }
                    _listToUpdateState.Clear();

                    foreach (var item in _listToUpdateChangeCount)
                    {
                        ChangeCountMembersUpdateLoad(item.Key);
                    }
                    _listToUpdateChangeCount.Clear();

                    foreach (var item in _listToUpdateChangeProfile)
                    {
                        ChangeProfileUpdateLoad(item.Value);
                    }
                    _listToUpdateChangeProfile.Clear();

                    foreach (var item in _listToUpdateProfile)
                    {
                        OperationProfileObjUpdateLoad(item.Value);
                    }
                    _listToUpdateProfile.Clear();
                }
                catch (Exception ex)
                {
                    IsRefreshing = false;
                    // The clearing steps after the failing point are skipped, so entries still in
                    // the dictionaries stay queued for the next flush.
                    _dataService.AddException("31", ex.Message);
                    DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "31"));
                }
                finally
                {
                    IsRefreshing = false;
                }
            });
        }

        /// <summary>
        /// Messages whose type id is "4" are ignored. Every other operation is queued and flushed
        /// right away when visible.
        /// </summary>
        void OperationGroupObj(object objDb, (string, string, GroupTypeOperation) groupNew)
        {
            if (groupNew.Item1 == "4")
                return;

            AddListToUpdate(groupNew.Item1, groupNew.Item2, groupNew.Item3);

            if (IsVisibleGroupsViewModel)
                UpdateLoad();
        }

        /// <summary>
        /// Decides membership without touching the view. Folders are always excluded, and a
        /// non-empty idTopic also requires the item to carry that topic. A stateGroup of 0 selects
        /// the active list and any other value selects the settled list. An item with unread
        /// messages or not yet accepted is always active and never settled.
        /// </summary>
        public static bool IsInInbox(IGroup group, string idTopic, int stateGroup)
        {
            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                return false;

            if (!String.IsNullOrEmpty(idTopic))
            {
                if (!TopicObj.ContainsTopic(idTopic, group.TopicPersonalIds))
                    return false;
            }

            if (stateGroup == 0)
            {
                if (group.CountMessagesNew > 0 || !group.Accepted)
                    return true;

                // Active list: a cancelled or ended task drops out only if its start date is
                // before today. Meetings stay only when classed as ScheduleTopic, and groups or
                // contacts drop out when their StateGroup is 1.
                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    TaskObj task = (TaskObj)group;
                    if (task.StateTaskObj == StateTaskObjEnum.GetStateCancelId() || task.StateTaskObj == StateTaskObjEnum.GetStateEndedId())
                    {
                        if (task.WhenStart.HasValue)
                        {
                            if (task.WhenStart.Value < DateTime.Today)
                                return false;
                        }
                    }
                }

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    if ((group as Meeting).GetIdList(idTopic) != MeetingsTasksTypeViewEnum.ScheduleTopic)
                        return false;
                }

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    if (((Group)group).StateGroup == 1)
                        return false;
                }

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    if (((GroupDialog2)group).StateGroup == 1)
                        return false;
                }

                return true;
            }
            else
            {
                // Settled list: groups and contacts need StateGroup 1. Tasks need a start before
                // today and a cancelled or ended state. Example: an ended, read, accepted task
                // that started yesterday is settled, while the same task with no start date is
                // active.
                if (group.CountMessagesNew > 0 || !group.Accepted)
                    return false;

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                    return ((Group)group).StateGroup == 1;

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                    return ((GroupDialog2)group).StateGroup == 1;

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    TaskObj task = (TaskObj)group;
                    if (task.WhenStart.HasValue && task.WhenStart.Value < DateTime.Today)
                    {
                        if (task.StateTaskObj != StateTaskObjEnum.GetStateCancelId() && task.StateTaskObj != StateTaskObjEnum.GetStateEndedId())
                            return false;
                    }
                    else
                        return false;
                }

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    if ((group as Meeting).GetIdList(idTopic) != MeetingsTasksTypeViewEnum.HistoricalEvents)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Only the key and the numeric state are used; the middle value is ignored. The state is
        /// stored as text and the newest value per key wins.
        /// </summary>
        void UpdateStateMessageObj(object objDb, (string, string, int) stateNew)
        {
            if (_listToUpdateState.TryGetValue(stateNew.Item1, out var _))
                _listToUpdateState[stateNew.Item1] = stateNew.Item3.ToString();
            else
                _listToUpdateState.Add(stateNew.Item1, stateNew.Item3.ToString());

            if (IsVisibleGroupsViewModel)
                UpdateLoad();
        }

        /// <summary>
        /// Removes the first item with the key. Returns true once the item was found, even if
        /// Remove threw and the exception was swallowed.
        /// </summary>
        bool DeleteGroup(string keyGroup)
        {
            IGroup groupFind = Groups.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (groupFind != null)
            {
                try
                {
                    Groups.Remove(groupFind);
                }
                catch (Exception)
                {
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reloads the item from the data service and inserts it only when it exists, belongs to
        /// this view and no item with the same key is already shown. This keeps keys unique in
        /// Groups.
        /// </summary>
        bool InsertGroup(string idTypeGroup, string keyGroup)
        {
            if (Groups == null)
                return false;

            IGroup groupNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
            if (groupNew == null)
                return false;

            if (!IsInList(groupNew))
                return false;

            IGroup groupFind = Groups.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();

            if (groupFind != null)
                return false;


            SetInterfaceGroup(groupNew);
            try
            {
                InsertInMainThread(groupNew);
            }
            catch (Exception) { }

            return true;
        }

        /// <summary>
        /// Loads the unsorted list this view shows.
        /// </summary>
        protected virtual List<IGroup> LoadElements()
        {
            return Elements(_dataService, _stateGroup, _idTopic);
        }

        /// <summary>
        /// Tells whether an item belongs to this view.
        /// </summary>
        protected virtual bool IsInList(IGroup group)
        {
            return IsInInbox(group, _idTopic, _stateGroup);
        }

        /// <summary>
        /// Fills display data using the type-specific helper; items of any other type are left
        /// unchanged.
        /// </summary>
        void SetInterfaceGroup(IGroup item)
        {
            if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                GroupsViewModel.SetInterfaceGroup(_dataService, (Group)item);
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                MeetingsViewModel.SetInterfaceMeeting(_dataService, (Meeting)item, false);
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                TasksViewModel.SetInterfaceTaskObj((TaskObj)item, _dataService, false);
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                GroupDialog2sViewModel.SetInterfaceGroup(_dataService, (GroupDialog2)item);
        }

        /// <summary>
        /// Assumes SelectedItem is an IGroup and opens it with the helper that matches its type;
        /// other types do nothing.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            IGroup group = (IGroup)SelectedItem;

            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                await GroupsViewModel.SelectedItemAction((Group)group);
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
            {
                await GroupDialog2sViewModel.SelectedItemAction((GroupDialog2)group);
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                await MeetingsViewModel.SelectedItemActionMeeting((Meeting)group);
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                await TasksViewModel.SelectedItemActionTaskObj((TaskObj)group);
            }
        }

        /// <summary>
        /// Reloads a shown item. If it no longer belongs here it is removed; otherwise the new data
        /// is copied into the existing instance, so the bound row stays the same object. An item
        /// not shown is treated as an insert.
        /// </summary>
        bool UpdateDataGroup(string idTypeGroup, string keyGroup)
        {
            IGroup groupFind = Groups.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (groupFind != null)
            {
                IGroup groupNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
                if (groupNew == null)
                    return false;

                if (!IsInList(groupNew))
                {
                    DeleteGroup(groupNew.KeyGroup);
                    return false;
                }

                if (groupNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    ((Group)groupFind).CopyData((Group)groupNew);

                }
                else if (groupNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    ((GroupDialog2)groupFind).CopyData((GroupDialog2)groupNew);

                }
                else if (groupNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    Meeting groupNew2 = groupNew as Meeting;
                    Meeting groupFind2 = groupFind as Meeting;
                    groupFind2.CopyData(groupNew2);
                    // Meetings and tasks also recompute their acceptance display after copying,
                    // which CopyData alone does not cover here.
                    MeetingsViewModel.SetInterfaceCountAccepted(_dataService, groupFind2);
                }
                else if (groupNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    TaskObj groupNew2 = groupNew as TaskObj;
                    TaskObj groupFind2 = groupFind as TaskObj;
                    groupFind2.CopyData(groupNew2, _dataService);
                    TasksViewModel.SetInterfaceAcceptPending(_dataService, groupFind2);
                }

                return true;
            }
            else return InsertGroup(idTypeGroup, keyGroup);
        }

        /// <summary>
        /// Updates only the message fields, the unread count, or both, as chosen by the flags, then
        /// checks membership again. Example: in the active list, a normal group with StateGroup 1
        /// shown only because it had 2 unread messages is removed when its count becomes 0. A
        /// missing item is inserted instead.
        /// </summary>
        void UpdateDataMessageGroup(string idTypeGroup, string keyGroup, bool changeDataMsg, bool changeCount)
        {
            IGroup groupFind = Groups.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (groupFind != null)
            {
                IGroup groupNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
                if (groupNew == null)
                    return;

                bool changeAcceptPending = false;

                if (changeDataMsg)
                {
                    // Captured before Accepted is overwritten, so the acceptance display is
                    // refreshed below only when the value really changed.
                    changeAcceptPending = groupFind.Accepted != groupNew.Accepted;
                    groupFind.DateLastMessage = groupNew.DateLastMessage;
                    groupFind.LastMessage = groupNew.LastMessage;
                    groupFind.Accepted = groupNew.Accepted;
                    groupFind.KeyMessage = groupNew.KeyMessage;
                    groupFind.StateMessage = groupNew.StateMessage;

                    // The date text is left empty when there is no last message or no date, rather
                    // than formatting a missing value.
                    if (string.IsNullOrEmpty(groupFind.LastMessage) || !groupNew.DateLastMessage.HasValue)
                        groupFind.DateLastMessageText = string.Empty;
                    else
                        groupFind.DateLastMessageText = DateText.ToTextDateTime(groupNew.DateLastMessage.Value);
                }

                if (changeCount)
                {
                    groupFind.CountMessagesNew = groupNew.CountMessagesNew;
                }

                if (!IsInList(groupFind))
                {
                    DeleteGroup(groupFind.KeyGroup);
                    return;
                }

                if (changeAcceptPending)
                {
                    if (groupFind.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                    {
                        TasksViewModel.SetInterfaceAcceptPending(_dataService, groupFind as TaskObj);
                    }
                    else if (groupFind.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                    {
                        MeetingsViewModel.SetInterfaceCountAccepted(_dataService, groupFind as Meeting);
                    }
                }
            }
            else
            {
                InsertGroup(idTypeGroup, keyGroup);
            }
        }

        /// <summary>
        /// Only Update operations are queued, and nothing is queued while Groups is null.
        /// </summary>
        void OperationProfileObj(object objDb, (string, ProfileTypeOperation) profileNew)
        {
            if (profileNew.Item2 != ProfileTypeOperation.Update || Groups == null)
                return;

            if (!_listToUpdateProfile.TryGetValue(profileNew.Item1, out var _))
                _listToUpdateProfile.Add(profileNew.Item1, profileNew);

            if (IsVisibleGroupsViewModel)
                UpdateLoad();
        }

        /// <summary>
        /// When the profile exists, every contact item in the list resets its profile with it,
        /// whatever profile the item currently shows.
        /// </summary>
        void OperationProfileObjUpdateLoad((string, ProfileTypeOperation) profileNew)
        {
            UserProfile userProfile = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.Item1);
            if (userProfile != null)
            {
                foreach (var item in Groups.Where(g => g.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT).ToList())
                {
                    ((GroupDialog2)item).ResetProfile(_dataService, userProfile, true);
                }
            }
        }

        /// <summary>
        /// All three parts must be non-empty. Joining them means an identical triple replaces its
        /// queued entry instead of adding another.
        /// </summary>
        void ChangeProfile(object objDb, (string, string, string) profileNew)
        {
            if (Groups == null)
                return;

            if (string.IsNullOrEmpty(profileNew.Item1) || string.IsNullOrEmpty(profileNew.Item2) || string.IsNullOrEmpty(profileNew.Item3))
                return;

            string keyGroupKeyUser = $"{profileNew.Item1}_{profileNew.Item2}_{profileNew.Item3}";

            if (!_listToUpdateChangeProfile.TryGetValue(keyGroupKeyUser, out var _))
            {
                _listToUpdateChangeProfile.Add(keyGroupKeyUser, profileNew);
            }
            else
            {
                _listToUpdateChangeProfile[keyGroupKeyUser] = profileNew;
            }

            if (IsVisibleGroupsViewModel)
                UpdateLoad();
        }

        /// <summary>
        /// A contact item switches to the new profile only when its members key matches the first
        /// part, the user behind its shown profile matches the second, and it does not already show
        /// the third. If that user is the current user, meetings with the same members also refresh
        /// their acceptance text.
        /// </summary>
        void ChangeProfileUpdateLoad((string, string, string) profileNew)
        {
            if (Groups == null)
                return;

            foreach (var item in Groups.Where(g => g.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT).ToList())
            {
                GroupDialog2 group2 = item as GroupDialog2;
                if (group2.KeyMembers == profileNew.Item1 && UserProfile.GetKeyUser(group2.KeyProfileShowed) == profileNew.Item2
                    && group2.KeyProfileShowed != profileNew.Item3)
                {
                    group2.KeyProfileShowed = profileNew.Item3;
                    group2.ResetProfile(_dataService, _dataService.DataServiceUserProfile.GetUserProfile(profileNew.Item3), true);
                }
            }

            if (_dataService.CurrentUser.KeyUser == profileNew.Item2)
            {
                foreach (var item in Groups.Where(g => g.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING && g.KeyMembers == profileNew.Item1).ToList())
                {
                    (item as Meeting).AcceptedTextNotify();
                }
            }
        }

        /// <summary>
        /// For each item sharing the members key, meetings recount acceptances. Tasks recompute
        /// their pending-acceptance display, finish permission and icon, and for appointments
        /// whether the current user takes part.
        /// </summary>
        void ChangeCountMembersUpdateLoad(string keyMembers)
        {
            foreach (var item in Groups.Where(g => g.KeyMembers == keyMembers).ToList())
            {
                if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    MeetingsViewModel.SetInterfaceCountAccepted(_dataService, item as Meeting);
                }
                else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    TaskObj taskObj = item as TaskObj;
                    TasksViewModel.SetInterfaceAcceptPending(_dataService, item as TaskObj);
                    (bool, string) resultTask = TaskWF.GetCanFinish(taskObj);
                    taskObj.IconTask = resultTask.Item2;
                    taskObj.CanFinish = resultTask.Item1;
                    if (taskObj.TypeWF == TaskTypeWFEnum.Appointment)
                        taskObj.IsParticipant = _dataService.DataServiceGroups.GetIfIsParticipant(taskObj.KeyMembers, _dataService.CurrentUser.KeyUser, taskObj.AssignedTo);
                }
            }
        }

        /// <summary>
        /// Queues the members key once; repeated notifications before a flush collapse into one
        /// recount.
        /// </summary>
        void ChangeCountMembers(object objDb, string keyMembers)
        {
            if (!_listToUpdateChangeCount.TryGetValue(keyMembers, out var _))
                _listToUpdateChangeCount.Add(keyMembers, keyMembers);

            if (IsVisibleGroupsViewModel)
                UpdateLoad();
        }

        /// <summary>
        /// Scans the current order for the first item whose Name compares greater and inserts
        /// before it, or appends when none does. Example: with Ana, Carl, inserting Bea gives index
        /// 1. The scan follows the existing order, which after OperationInit is unread/date rather
        /// than by name.
        /// </summary>
        void InsertInMainThread(IGroup groupNew)
        {
            int index = -1;
            for (int i = 0; i < Groups.Count; i++)
            {
                if (Groups[i].Name.CompareTo(groupNew.Name) > 0)
                {
                    index = i; break;
                }
            }

            if (index == -1)
                index = Groups.Count;

            Groups.Insert(index < 0 ? 0 : index, groupNew);
        }
    }
}
