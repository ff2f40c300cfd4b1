/*
 * Drives topic lists in modes picked at construction: topic management, choosing up to three
 * topics to attach, and a group view in which each topic carries the groups it belongs to.
 * LoadDataInit stages data in _listInit, and OperationInit copies it into the bound Topics
 * collection sorted by name. Later changes arrive as MessagingCenter messages: from TopicViewModel
 * for topic edits and, in the group view, on SEND_OperationGroupObj for group changes. Each
 * message is queued in a dictionary, and UpdateLoad applies the queues on the main thread while
 * the view is visible. Tapping an item either toggles a check mark or opens a topic page, and the
 * chosen topics return to the caller on TOPICS_SEND_CHANGED.
 */
using System;
using Xamarin.Forms;
using ZaltaZo.Resx;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AspNetCore.SignalR.Client;

namespace ZaltaZo
{
    public class TopicsViewModel : BaseViewModelList
    {
        #region PUBLIC_PROPERTIES

        //
        // Notify topics selected.
        //
        public const string TOPICS_SEND_CHANGED = "TOPICS_SEND_CHANGED";

        private bool _isVisibleViewModel;
        /// <summary>
        /// Turning visibility on clears StopUpdate and calls UpdateLoad, so changes queued while
        /// the view was hidden are applied now. The first time on iOS it also blocks the calling
        /// thread for 200 ms.
        /// </summary>
        public bool IsVisibleViewModel { get => _isVisibleViewModel;
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value);
                if (_isVisibleViewModel)
                {
                    StopUpdate = false;
                    UpdateLoad();
                    if (_firstTime && Device.RuntimePlatform == "iOS")
                    {
                        Task.Delay(200).Wait();
                        _firstTime = false;
                    }
                }
            }
        }

        /// <summary>
        /// While true, UpdateLoad returns without touching the queues. The IsVisibleViewModel
        /// setter resets it to false when visibility turns on.
        /// </summary>
        public bool StopUpdate { get; set; }
        public ObservableCollection<TopicObj> Topics { get; set; } = new ObservableCollection<TopicObj>();
        /// <summary>
        /// The accept and cancel commands are created only in interface 2, and the new-topic
        /// command only in interface 1, so in other modes these properties return null.
        /// </summary>
        public ICommand NextCommand => _acceptCommand;
        public ICommand BeforeCommand => _cancelCommand;

        public ICommand NewTopicCommand => _newTopicCommand;

        #endregion

        #region PRIVATE_PROPERTIES

        private readonly Command _acceptCommand;
        private readonly Command _cancelCommand;
        private readonly Command _newTopicCommand;
        /// <summary>
        /// 0, or 1 when the group view is built with isPast. It filters groups in
        /// AllViewModel.Elements and IsInInbox and is passed as text to TopicDashboardPage.
        /// </summary>
        private int _stateGroup;

        private bool _firstTime = true;
        /// <summary>
        /// Staging list filled by LoadDataInit. OperationInitBody sets it to null after copying, so
        /// OperationInit does nothing until the next LoadDataInit.
        /// </summary>
        private List<TopicObj> _listInit;

        /// <summary>
        /// Pending group operations. The tuple key collapses repeated identical events into one
        /// entry until UpdateLoad drains the dictionary.
        /// </summary>
        public Dictionary<(string, string, GroupTypeOperation), string> _listToUpdate =
            new Dictionary<(string, string, GroupTypeOperation), string>();

        /// <summary>
        /// Pending topic operations keyed by topic key and operation, drained by UpdateLoad after
        /// the group operations.
        /// </summary>
        public Dictionary<(string, TopicOperationEnum), string> _listTopicsToUpdate =
            new Dictionary<(string, TopicOperationEnum), string>();

        private int _selectInterfaz = 1; // 1-> List , 2-> Put in Message ,3-> List from Group --> DashboardGroup, 4-> List from Notes
        /// <summary>
        /// Comma-separated topic keys read in interface 2; OperationInit pre-checks the matching
        /// topics.
        /// </summary>
        private string _idsInitials = string.Empty;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Assigns the visibility field directly rather than through the setter, so no UpdateLoad
        /// runs here. Data loads immediately, and the fill of Topics is posted to the main thread.
        /// </summary>
        public TopicsViewModel(int interfaz)
        {
            _isVisibleViewModel = true;
            _selectInterfaz = interfaz;
            if (_selectInterfaz == 1)
            {
                _newTopicCommand = new Command(async () => await NewTopic());
                Title = AppResources.TopicsManagement;
            }
            else if (_selectInterfaz == 2)
            {
                Title = AppResources.TitleTopics;
                _idsInitials = AppShellViewModel.GetParameterTxt();
                _acceptCommand = new Command(async () => await AcceptAsync());
                _cancelCommand = new Command(async () => await CancelAsync());
            }

            LoadDataInit();
            OperationInit(false);
            SubcribedEvents();
        }

        /// <summary>
        /// Group view. When initNow is false, nothing is loaded and nothing is subscribed: an Init
        /// entry is queued instead. In this constructor the visibility field keeps its default
        /// false, so that entry runs only once IsVisibleViewModel is set to true.
        /// </summary>
        public TopicsViewModel(bool initNow, bool isPast)
        {
            _selectInterfaz = 3;
            if (!initNow)
            {
                _stateGroup = 0;
                Title = AppResources.TitleTopics;
                AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Init);
            }
            else
            {
                if (isPast)
                {
                    _stateGroup = 1;
                    Title = AppResources.Archive5;
                }
                else
                {
                    _stateGroup = 0;
                    Title = AppResources.TitleTopics;
                }

                LoadDataInit();
                OperationInit(false);
                SubcribedEvents();
            }
        }

        #endregion

        #region PUBLIC_METHODS

        /// <summary>
        /// Pops back and reports a cancelled choice as (false, "", "").
        /// </summary>
        private async Task CancelAsync()
        {
            await Shell.Current.GoToAsync("..");
            MessagingCenter.Send(this, TOPICS_SEND_CHANGED,
                ((bool isValidAccept, string ids, string texto) ) (false, string.Empty, string.Empty));   
        }

        /// <summary>
        /// With more than three topics checked, it shows a message and stays on the page. Otherwise
        /// it joins the keys with "," and the names with ", ", in list order, then pops back and
        /// sends (true, ids, names).
        /// </summary>
        private async Task AcceptAsync()
        {
            try
            {
                var resultIds = string.Empty;
                var resultText = string.Empty;
                var separator = string.Empty;
                var separatorText = string.Empty;

                var topics = Topics.Where(t => t.IsChecked);
                if (topics.Count() > 3) // MAX TOPICS = 3
                {
                    DialogService.MessageSimple(Title, AppResources.TopicMaxCount);
                    return;
                }

                // For example, with "Home" (key h) and "Work" (key w) checked in that order, the
                // results are "h,w" and "Home, Work".
                foreach (var e in topics)
                {
                    resultIds = resultIds + separator + e.Key;
                    resultText = resultText + separatorText + e.Name;
                    separator = ",";
                    separatorText = ", ";
                }
               
                await Shell.Current.GoToAsync("..");
                MessagingCenter.Send(this, TOPICS_SEND_CHANGED,
                    ((bool isValidAccept, string ids, string texto)) (true, resultIds, resultText));   
            }
            catch (Exception e)
            {
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "47"));
            }
        }
        


        /// <summary>
        /// Only the group view listens for group changes; every mode listens for TopicViewModel's
        /// topic operations.
        /// </summary>
        public override void SubcribedEvents()
        {
            if (_selectInterfaz == 3)
            {
                MessagingCenter.Subscribe<Object, (string idTypeGroup, string keyGroup, GroupTypeOperation operation)>(this, "SEND_OperationGroupObj",
                    OperationGroupObj);
            }
            
            MessagingCenter.Subscribe<TopicViewModel, (string, TopicOperationEnum)>(this, TopicViewModel.TOPIC_SEND_OPERATION, OperationTopic);
        }

        /// <summary>
        /// Removes the TOPIC_SEND_OPERATION subscription made in SubcribedEvents.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<TopicViewModel, (string, TopicOperationEnum)>(this, TopicViewModel.TOPIC_SEND_OPERATION);
        }

        #endregion

        #region PRIVATE_METHODS

        /// <summary>
        /// The TryGetValue check keeps Dictionary.Add from throwing on a duplicate key, so the same
        /// event received twice before a flush is applied once.
        /// </summary>
        private void AddListToUpdate(string idTypeGroup, string keyGroup, GroupTypeOperation operation)
        {
            if (!_listToUpdate.TryGetValue((idTypeGroup, keyGroup, operation), out _))
            {
                _listToUpdate.Add((idTypeGroup, keyGroup, operation), keyGroup);
            }
        }

        /// <summary>
        /// Same duplicate-collapsing rule as AddListToUpdate, for topic operations.
        /// </summary>
        private void AddListTopicsToUpdate(string keyTopic, TopicOperationEnum operation)
        {
           
            if (!_listTopicsToUpdate.TryGetValue((keyTopic, operation), out _))
            {
                _listTopicsToUpdate.Add((keyTopic, operation), keyTopic);
            }
        }

        /// <summary>
        /// Interfaces 1 and 2 take every stored topic. Other modes take the topics used in groups
        /// and attach each one's groups for the current _stateGroup. A failure shows error 47 and
        /// leaves _listInit as it was.
        /// </summary>
        private void LoadDataInit()
        {
            try
            {
                if (_selectInterfaz == 1 || _selectInterfaz == 2)
                {
                    _listInit = _dataService.DataServiceTopics.GetListTopics();
                }
                else
                {
                    _listInit = _dataService.DataServiceTopics.GetListTopicsInGroups();
                    foreach (var topicObj in _listInit)
                    {
                        topicObj.Elements = AllViewModel.Elements(_dataService, _stateGroup, topicObj.Key);
                    }
                    // Drops topics left with no groups, so the group view lists only topics that
                    // have something to show.
                    _listInit = _listInit.Where(e => e.Elements.Count > 0).ToList();
                }
            }
            catch (Exception e)
            {
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "47"));
            }
        }

        /// <summary>
        /// Replaces the contents of Topics with the staged list sorted by Name. Exceptions are
        /// ignored, and the finally block always releases _listInit.
        /// </summary>
        private void OperationInitBody()
        {
            try
            {
                IsRefreshing = true;
                Topics.Clear();
                foreach (var topic in _listInit.OrderBy(x => x.Name).ToList())
                {
                    Topics.Add(topic);
                }
                EmptyList = AppResources.TopicsListEmpty;
            }
            catch (Exception e)
            {
                // ignored
            }
            finally
            {
                IsRefreshing = false;
                _listInit = null;
            }
        }

        /// <summary>
        /// Resets check marks on the staged topics, applies the initial selection, and then fills
        /// Topics. Returns at once when nothing is staged.
        /// </summary>
        private void OperationInit(bool isInMain)
        {
            if (_listInit == null)
            {
                return;
            }

            try
            {
                foreach (var topic in _listInit)
                {
                    SetInterfaceTopic(topic);
                }
                
                if (_selectInterfaz == 2 && !string.IsNullOrEmpty(_idsInitials))
                {
                    // For example, "k1,k9" checks the topic keyed k1 and ignores k9 if no staged
                    // topic has that key.
                    string[] ids = _idsInitials.Split(',');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        string s = ids[i];
                        var topic = _listInit.Where(t => t.Key == s).FirstOrDefault();
                        if (topic != null)
                        {
                            topic.IsChecked = true;
                        }
                    }
                }

                // UpdateLoad passes true because it already runs on the main thread; the
                // constructors pass false, so the fill is posted there.
                if (isInMain)
                {
                    OperationInitBody();    
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OperationInitBody();
                    });
                }
                
            }
            catch (Exception e)
            {
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "47"));
            }
        }

        /// <summary>
        /// Clears IsChecked so that topic objects reused from the data service start unselected.
        /// </summary>
        private void SetInterfaceTopic(TopicObj topic)
        {
            topic.IsChecked = false;
        }

        /// <summary>
        /// In interface 2 a tap toggles the check mark; in the other modes it opens the topic.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            if (SelectedItem != null)
            {
                if (_selectInterfaz == 2)
                {
                    var topic = SelectedItem as TopicObj;
                    topic.IsChecked = !topic.IsChecked;
                    return;
                }

                await SelectedItemActionTopic((TopicObj) SelectedItem);
            }
        }

        /// <summary>
        /// Stores the key for the target page's view model to read. The group view also passes
        /// _stateGroup as text and opens the dashboard; the other modes open the edit page.
        /// </summary>
        public async Task SelectedItemActionTopic(TopicObj topic)
        {
            AppShellViewModel.SetKeyObject(topic.Key);
            if (_selectInterfaz == 3)
            {
                AppShellViewModel.SetParameterTxt(_stateGroup.ToString());
                await Shell.Current.GoToAsync("TopicDashboardPage");    
            }
            else
            {
                await Shell.Current.GoToAsync("TopicPage");   
            }
            
        }

        /// <summary>
        /// Maps comma-separated keys to names joined by ", ", skipping keys with no stored topic.
        /// For example, "a,x,b" with x unknown gives "NameA, NameB". Returns empty for empty input
        /// or when no database instance is set.
        /// </summary>
        public static string GetTexts(string topicIds)
        {
            if (string.IsNullOrEmpty(topicIds) || AppShellViewModel.DatabaseInstance == null)
            {
                return string.Empty;
            }
            string[] ids = topicIds.Split(',');
            var separator = string.Empty;
            var result = string.Empty;

            foreach (var s in ids)
            {
                TopicObj topic = AppShellViewModel.DatabaseInstance.DataServiceTopics.GetTopic(s);
                if (topic != null)
                {
                    result = result + separator + topic.Name;
                    separator = ", ";
                }
            }

            return result;
        }

        /// <summary>
        /// Handler for group messages; the sender is ignored. It queues the operation and tries to
        /// apply the queue.
        /// </summary>
        private void OperationGroupObj(Object objDb, (string idTypeGroup, string keyGroup, GroupTypeOperation operation) groupNew)
        {
            AddListToUpdate(groupNew.idTypeGroup, groupNew.keyGroup, groupNew.operation);
            UpdateLoad();
        }

        /// <summary>
        /// Inserts before the first topic whose Name sorts after the new one, or at the end. For
        /// example, with ["Alpha", "Gamma"], "Beta" goes to index 1. It does no dispatching itself;
        /// its callers run inside UpdateLoad's main-thread callback.
        /// </summary>
        private void InsertInMainThread(TopicObj topicNew)
        {
            int posInsert = -1; // I don't find position to insert
            for (int i = 0; i < Topics.Count; i++)
            {
                if (Topics[i].Name.CompareTo(topicNew.Name) > 0)
                {
                    posInsert = i;
                    break;
                }
            }

            if (posInsert == -1)
            {
                posInsert = Topics.Count;
            }
            Topics.Insert(posInsert < 0 ? 0 : posInsert, topicNew);
        }
        
        /// <summary>
        /// Splits on commas, dropping empty entries and repeats while keeping first-seen order. For
        /// example, "a,,b,a" gives [a, b].
        /// </summary>
        private List<string> ListTopicIds(string list1)
        {
            List<string> ids = new List<string>();
            
            
            if (!string.IsNullOrEmpty(list1))
            {
                var list = list1.Split(',');
                foreach (var s in list)
                {
                    if (!string.IsNullOrEmpty((s)) && !ids.Contains(s))
                    {
                        ids.Add(s);
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Adds a changed group to the topics it names. It returns false when Topics is null, the
        /// group is not found, or the group has no topic ids.
        /// </summary>
        private bool InsertGroup(string idTypeGroup, string keyGroup)
        {
            if (Topics == null)
            {
                return false;
            }
            
            var groupNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
            if (groupNew == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(groupNew.TopicPersonalIds))
            {
                return false;
            }

            List<TopicObj> newTopics = new List<TopicObj>();
            
            foreach (var s in ListTopicIds(groupNew.TopicPersonalIds))
            {
                // Only topics for which this group counts as in the inbox for the current state
                // are touched.
                if (AllViewModel.IsInInbox(groupNew, s, _stateGroup))
                {
                    var topic = Topics.Where(t => t.Key == s).FirstOrDefault();
                    if (topic == null)
                    {
                        // Es nuevo se tiene que añadir
                        var topicNew = _dataService.DataServiceTopics.GetTopic(s);
                        if (topicNew == null)
                        {
                            continue;
                        }
                        topicNew.Elements = AllViewModel.Elements(_dataService, _stateGroup, s);
                        if (topicNew.Elements.Count > 0)
                        {
                            SetInterfaceTopic(topicNew);
                            newTopics.Add(topicNew);
                        }
                    }
                    else
                    {
                        // For a topic already listed, the group is added to its Elements unless an
                        // entry with the same IdTypeGroup and KeyGroup is already there.
                        if (topic.Elements.Where(g => g.IdTypeGroup == groupNew.IdTypeGroup && g.KeyGroup == groupNew.KeyGroup).FirstOrDefault() == null)
                        {
                            topic.Elements.Add(groupNew);
                        }
                    }
                }
            }

            if (newTopics.Count > 0)
            {
                try
                {
                    foreach (var topic in newTopics)
                    {
                        // Checks Topics again before inserting each topic.
                        var actualTopic = Topics.Where(t => t.Key == topic.Key).FirstOrDefault();
                        if (actualTopic == null)
                        {
                            InsertInMainThread(topic);
                        }
                    }
                }
                catch (Exception e)
                {
                    // ignored
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the group from every topic that holds it, then drops topics left with no groups.
        /// </summary>
        private bool DeleteGroup(string idTypeGroup, string keyGroup)
        {
            if (Topics == null)
            {
                return false;
            }
            
            List<TopicObj> emptyTopics = new List<TopicObj>();

            foreach (var t in Topics)
            {
                var group = t.Elements.Where(g => g.IdTypeGroup == idTypeGroup && g.KeyGroup == keyGroup)
                    .FirstOrDefault();

                if (group != null)
                {
                    t.Elements.Remove(group);
                    if (t.Elements.Count < 1)
                    {
                        emptyTopics.Add(t);
                    }
                }
            }
            
            // Removal is deferred to this second pass because removing items from Topics inside
            // the foreach over it would throw InvalidOperationException.
            if (emptyTopics.Count > 0)
            {
                try
                {
                    foreach (var topic in emptyTopics)
                    {
                        Topics.Remove(topic);
                    }
                }
                catch (Exception e)
                {
                    // ignored
                }
            }
            
            return true;
        }

        /// <summary>
        /// Does nothing while updates are stopped or the view is hidden, so operations stay queued.
        /// Otherwise it posts one main-thread pass that applies every group operation and then
        /// every topic operation. A failure is logged as exception 47 and shown to the user.
        /// </summary>
        private void UpdateLoad()
        {
            if (StopUpdate || !IsVisibleViewModel)
            {
                return;
            }
            
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    IsRefreshing = true;
                    foreach (var itemValue in _listToUpdate)
                    {
                        // Init does a full reload; it calls OperationInit(true) because this
                        // already runs on the main thread. In the deferred group view, this is
                        // also where the first subscription happens.
                        switch (itemValue.Key.Item3)
                        {
                            case GroupTypeOperation.Init:
                                LoadDataInit();
                                OperationInit(true);
                                SubcribedEvents();
                                break;
                            case GroupTypeOperation.Add:
                                InsertGroup(itemValue.Key.Item1, itemValue.Key.Item2);
                                break;
                            case GroupTypeOperation.Delete:
                                DeleteGroup(itemValue.Key.Item1, itemValue.Key.Item2);
                                break;
                            // An update is a delete followed by an insert, so the group's topic
                            // membership is rebuilt from the current stored group.
                            case GroupTypeOperation.Update:
                                DeleteGroup(itemValue.Key.Item1, itemValue.Key.Item2);
                                InsertGroup(itemValue.Key.Item1, itemValue.Key.Item2);
                                break;
                        }   
                    }
                    
                    _listToUpdate.Clear();

                    foreach (var itemValue in _listTopicsToUpdate)
                    {
                        switch (itemValue.Key.Item2)
                        {
                            case TopicOperationEnum.Insert:
                                InsertTopic(itemValue.Key.Item1);
                                break;
                            case TopicOperationEnum.Update:
                                UpdateTopic(itemValue.Key.Item1);
                                break;
                            case TopicOperationEnum.Delete:
                                DeleteTopic(itemValue.Key.Item1);
                                break;
                        }   
                    }
                    
                    _listTopicsToUpdate.Clear();

                }
                catch (Exception e)
                {
                    IsRefreshing = false;
                    _dataService.AddException("47", e.Message);
                    DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "47"));
                }
                finally
                {
                    IsRefreshing = false;
                }
            });
        }

        /// <summary>
        /// An empty key makes TopicViewModel start a new topic.
        /// </summary>
        private async Task NewTopic()
        {
            AppShellViewModel.SetKeyObject(string.Empty);
            await Shell.Current.GoToAsync("TopicPage");
        }

        /// <summary>
        /// Only interfaces 1 and 2 add topics this way; in the group view, topics appear only
        /// through group operations. The stored topic is added unchecked in sorted position if it
        /// is not already listed.
        /// </summary>
        private void InsertTopic(string keyTopic)
        {
            if (_selectInterfaz == 1 || _selectInterfaz == 2)
            {
                var newTopic = _dataService.DataServiceTopics.GetTopic(keyTopic);
                if (newTopic != null)
                {
                    SetInterfaceTopic(newTopic);
             
                    try
                    {
                        var topic =
                            Topics.Where(t => t.Key == keyTopic).FirstOrDefault();
                        if (topic == null)
                        {
                            InsertInMainThread(newTopic);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Copies fresh data into the listed instance, so the same object stays in Topics. If the
        /// topic is not listed or no longer stored, it falls back to InsertTopic.
        /// </summary>
        private void UpdateTopic(string keyTopic)
        {
            var topic =
                Topics.Where(t => t.Key == keyTopic).FirstOrDefault();
            var newTopic = _dataService.DataServiceTopics.GetTopic(keyTopic);
            if (topic == null || newTopic == null)
            {
                InsertTopic(keyTopic);
                return;
            }

            topic.CopyData(newTopic);
        }

        /// <summary>
        /// Removes the listed topic with this key, if there is one; any exception is ignored.
        /// </summary>
        private void DeleteTopic(string keyTopic)
        {
            var topic =
                Topics.Where(t => t.Key == keyTopic).FirstOrDefault();
            if (topic != null)
            {
                try
                {
                    Topics.Remove(topic);
                }
                catch (Exception e)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Handler for TopicViewModel messages: queues the key and operation, then tries to apply
        /// the queue.
        /// </summary>
        private void OperationTopic(TopicViewModel topicViewModel, (string, TopicOperationEnum) keyTopic)
        {
            AddListTopicsToUpdate(keyTopic.Item1, keyTopic.Item2);
            UpdateLoad();
        }

        #endregion
    }
}
