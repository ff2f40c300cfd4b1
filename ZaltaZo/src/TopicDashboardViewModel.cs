/*
 * Backs a topic dashboard with four tabs (messages, groups, meetings, tasks), each a child view
 * model filtered by the selected topic's key. The constructor reads the topic key from
 * AppShellViewModel. Its stateGroup argument chooses the current view (0: schedule and pending
 * tasks) or the historical view (any other value: past events and historical tasks). ChangeView
 * sets each child's visibility flag so one tab shows at a time; the task tab also uses
 * TaskViewVisible and picks Tasks or the history list by stateGroup. A TOPIC_SEND_OPERATION
 * subscription refreshes the topic data and title on updates, and UnsubcribedEvents releases it
 * together with every child's subscriptions.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Dashboard de Topico
    /// </summary>
    public class TopicDashboardViewModel : BaseViewModel
    {
        private Command _tabSelectedCommand;
        private Command _viewTopicCommand;
        /// <summary>
        /// Parsed from the constructor argument; 0 means the current view, and any other value
        /// means history.
        /// </summary>
        private int _stateGroup;
        private bool _taskViewVisible;
        /// <summary>
        /// Envento de mudança de Aba
        /// </summary>
        public event EventHandler TabChangedEvent;

        /// <summary>
        /// ViewModel das Mensagens
        /// </summary>
        public AllViewModel Messages { get; private set; }
        /// <summary>
        /// ViewModel Group 
        /// </summary>
        public InboxViewModel Groups { get; private set; }

        /// <summary>
        /// ViewModel Meetings and Tasks
        /// </summary>
        public MeetingsTasksViewModel MeetingsTasks { get; private set; }

        /// <summary>
        /// ViewModel historical Meetings and Tasks
        /// </summary>
        public MeetingsTasksViewModel MeetingsTasksHistoryTasks { get; private set; }

        /// <summary>
        /// ViewModel Tasks
        /// </summary>
        public TasksViewModel Tasks { get; private set; }

        /// <summary>
        /// Topico que está selecionado
        /// </summary>
        public TopicObj TopicObjSelected { get; private set; }

        /// <summary>
        /// Posição Atual das Abas
        /// 1 = Mensagens
        /// 2 = Grupos
        /// 3 = Reuniões
        /// 4 = Tarefas
        /// </summary>
        public int PositionNow { get; private set; } = -1;

        /// <summary>
        /// Comando de seleção da Aba
        /// </summary>
        public System.Windows.Input.ICommand TabSelectedCommand => _tabSelectedCommand;

        /// <summary>
        /// Comando de mostrar Topic
        /// </summary>
        public System.Windows.Input.ICommand ViewTopicCommand => _viewTopicCommand;

        /// <summary>
        /// Titulo área de Task
        /// </summary>
        public string TitleTasks { get; set; }

        /// <summary>
        /// Titulo área de eventos
        /// </summary>
        public string TitleEvents { get; set; }

        /// <summary>
        /// Indica se as Tarefas ficam indiponivel
        /// </summary>
        public bool TaskViewVisible
        {
            get { return _taskViewVisible; }
            set
            {
                this.SetPropertyInterface(ref _taskViewVisible, value, nameof(TaskViewVisible));
            }
        }

        public TopicDashboardViewModel(string stateGroup)
        {
            // Convert.ToInt32 turns a null string into 0, the current view, and throws on
            // non-numeric text.
            _stateGroup = Convert.ToInt32(stateGroup);
            // The topic key is read from the shell's shared key object, and construction stops if
            // no topic matches it.
            TopicObjSelected = _dataService.DataServiceTopics.GetTopic(AppShellViewModel.GetKeyObject());
            if (TopicObjSelected == null) throw new Exception("TaskObj null");
            Title = TopicObjSelected.Name;
            Messages = new AllViewModel(TopicObjSelected.Key, _stateGroup);
            // The groups list is filtered by this topic key and by the same state group.
            Groups = new InboxViewModel("1", "5", TopicObjSelected.Key, _stateGroup, true, 0, string.Empty);
            // State 0 lists the topic's schedule and pending tasks; any other state lists past
            // events, with tasks taken from the history list.
            if (_stateGroup == 0)
            {
                MeetingsTasks = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.ScheduleTopic, TopicObjSelected.Key);
                // Tasks is built the same way in both branches, but ChangeView shows it only when
                // the state is 0.
                Tasks = new TasksViewModel(3, string.Empty, TopicObjSelected.Key);
                MeetingsTasksHistoryTasks = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.HistoricalTasks, TopicObjSelected.Key);
                TitleEvents = AppResources.TitleSchedule;
                TitleTasks = AppResources.TasksPending;
            }
            else
            {
                MeetingsTasks = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.HistoricalEvents, TopicObjSelected.Key);
                Tasks = new TasksViewModel(3, string.Empty, TopicObjSelected.Key);
                MeetingsTasksHistoryTasks = new MeetingsTasksViewModel(MeetingsTasksTypeViewEnum.HistoricalTasks, TopicObjSelected.Key);
                TitleEvents = AppResources.TitleMeetings;
                TitleTasks = AppResources.TitleTasks;
            }

            _tabSelectedCommand = new Command<string>(p => ChangeView(Convert.ToInt16(p)));
            _viewTopicCommand = new Command(async () => await ViewTopic());

            // The subscription made here stays active until UnsubcribedEvents is called.
            SubcribedEvents();

            // The dashboard always opens on the messages tab.
            PositionNow = 1;
            ChangeView(PositionNow);
        }

        /// <summary>
        /// Subscrição dos Eventos
        /// </summary>
        public override void SubcribedEvents()
        {
            // Only messages sent by a TopicViewModel with a (key, operation) tuple reach
            // OperationTopic.
            MessagingCenter.Subscribe<TopicViewModel, (string, TopicOperationEnum)>(this, "TOPIC_SEND_OPERATION", OperationTopic);
        }

        /// <summary>
        /// Desinscreve todos os Events
        /// </summary>
        public override void UnsubcribedEvents()
        {
            // All five children are created in the constructor, so each can be unsubscribed
            // without a null check.
            Messages.UnsubcribedEvents();
            Groups.UnsubcribedEvents();
            MeetingsTasks.UnsubcribedEvents();
            Tasks.UnsubcribedEvents();
            MeetingsTasksHistoryTasks.UnsubcribedEvents();
            MessagingCenter.Unsubscribe<TopicViewModel, (string keyTopic, TopicOperationEnum)>(this, "TOPIC_SEND_OPERATION");
        }

        /// <summary>
        /// Ventos do topico
        /// </summary>
        /// <param name="topicViewModel">Não usado</param>
        /// <param name="keyTopic">Topic key e Operação</param>
        private void OperationTopic(TopicViewModel topicViewModel, (string keyTopic, TopicOperationEnum) keyTopic)
        {
            // Messages about other topics are ignored, and only an Update operation changes
            // anything.
            if (TopicObjSelected == null) return;
            if (TopicObjSelected.Key != keyTopic.Item1) return;
            if (keyTopic.Item2 == TopicOperationEnum.Update)
            {
                switch (keyTopic.Item2)
                {
                    case TopicOperationEnum.Insert:
                    case TopicOperationEnum.Delete:
                        break;

                    case TopicOperationEnum.Update:
                        // The fresh data is copied into the existing TopicObjSelected rather than
                        // replacing it, so views bound to that instance see the change. If the
                        // topic is no longer found, nothing changes.
                        var topicObj = _dataService.DataServiceTopics.GetTopic(keyTopic.Item1);
                        if (topicObj != null)
                        {
                            TopicObjSelected.CopyData(topicObj);
                            Title = topicObj.Name;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Troca a Aba
        /// </summary>
        /// <param name="position">
        /// 1 = Mensagens
        /// 2 = Grupos
        /// 3 = Reuniões
        /// 4 = Tarefas
        /// </param>
        public void ChangeView(int position)
        {
            // A position outside 1–4 only updates PositionNow.
            PositionNow = position;
            switch (position)
            {
                // Messages and Groups use IsVisibleGroupsViewModel rather than IsVisibleViewModel.
                // Each case sets every child's flag, so the previous tab is hidden whichever one
                // it was.
                case 1:
                    //  Mensagens
                    Messages.IsVisibleGroupsViewModel = true;
                    Groups.IsVisibleGroupsViewModel = false;
                    MeetingsTasks.IsVisibleViewModel = false;
                    Tasks.IsVisibleViewModel = false;
                    MeetingsTasksHistoryTasks.IsVisibleViewModel = false;
                    TaskViewVisible = false;
                    // Tabs 1 and 2 both raise TabChangedEvent with 0 as the sender; tabs 3 and 4
                    // raise nothing.
                    TabChangedEvent?.Invoke(0, null);
                    break;

                case 2:
                    //  Groups
                    Groups.IsVisibleGroupsViewModel = true;
                    Messages.IsVisibleGroupsViewModel = false;
                    MeetingsTasks.IsVisibleViewModel = false;
                    Tasks.IsVisibleViewModel = false;
                    MeetingsTasksHistoryTasks.IsVisibleViewModel = false;
                    TaskViewVisible = false;
                    TabChangedEvent?.Invoke(0, null);
                    break;

                case 3:
                    //  Meetings
                    MeetingsTasks.IsVisibleViewModel = true;
                    Messages.IsVisibleGroupsViewModel = false;
                    Groups.IsVisibleGroupsViewModel = false;
                    Tasks.IsVisibleViewModel = false;
                    MeetingsTasksHistoryTasks.IsVisibleViewModel = false;
                    // Every case sets TaskViewVisible explicitly so the task area is shown only on
                    // tab 4.
                    TaskViewVisible = false;
                    break;

                case 4:
                    //  Tarefas
                    TaskViewVisible = true;
                    Messages.IsVisibleGroupsViewModel = false;
                    Groups.IsVisibleGroupsViewModel = false;
                    MeetingsTasks.IsVisibleViewModel = false;
                    // The task tab shows the pending Tasks list in the current view and the
                    // historical task list otherwise.
                    if (_stateGroup == 0)
                    {
                        Tasks.IsVisibleViewModel = true;
                        MeetingsTasksHistoryTasks.IsVisibleViewModel = false;
                    }
                    else
                    {
                        Tasks.IsVisibleViewModel = false;
                        MeetingsTasksHistoryTasks.IsVisibleViewModel = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// Mostrar Topico
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task ViewTopic()
        {
            // Opens the full topic page. The topic key and a close count of 2 are handed through
            // the shell before navigation.
            if (TopicObjSelected != null)
            {
                AppShellViewModel.SetKeyObject(TopicObjSelected.Key);
                AppShellViewModel.SetCountClose(2);
                await Xamarin.Forms.Shell.Current.GoToAsync("TopicPage");
            }
        }
    }
}
