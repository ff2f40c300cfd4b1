using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Main page: the inbox (tab 1), groups (2), meetings and tasks (3) and the extra tab (4),
    /// which shows topics or news as SettingApp.PageExtra says, with the unread badges.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private readonly Command _calendarCommand;
        private readonly Command _searchCommand;
        private readonly Command _tabSelectedCommand;
        private readonly Command _newCommand;
        private readonly int _pageExtra;
        private int _positionNow = 1;
        private int _countNewMessages;
        private int _countNewNews;
        private bool _isStopped;

        /// <summary>Inbox of every object type with recent activity.</summary>
        public InboxViewModel Inbox { get; } = new InboxViewModel(string.Empty, string.Empty, string.Empty, 0, true, 0, string.Empty);
        /// <summary>Persons, groups and channels tabs.</summary>
        public GroupsGeneralViewModel Groups { get; } = new GroupsGeneralViewModel();
        /// <summary>Scheduled, pending and expired tabs.</summary>
        public MeetingsTasksGeneralViewModel MeetingsTasks { get; } = new MeetingsTasksGeneralViewModel();
        /// <summary>Topics of the extra tab, or null when it shows news.</summary>
        public TopicsViewModel Topics { get; }
        /// <summary>Publications of the extra tab, or null when it shows topics.</summary>
        public GroupFoldersViewModel Folders { get; }
        /// <summary>Archive of events, once its page has been opened.</summary>
        public ArchiveViewModel ArchiveEventsLoaded { get; set; }
        /// <summary>Archive of tasks, once its page has been opened.</summary>
        public ArchiveViewModel ArchiveTasksLoaded { get; set; }

        /// <summary>Unread messages of the inbox objects.</summary>
        public int CountNewMessages
        {
            get => _countNewMessages;
            set => SetPropertyInterface(ref _countNewMessages, value);
        }

        /// <summary>Publications not seen yet.</summary>
        public int CountNewNews
        {
            get => _countNewNews;
            set => SetPropertyInterface(ref _countNewNews, value);
        }

        /// <summary>Icon of the extra tab.</summary>
        public string IconPageExtra { get; }
        /// <summary>Title of the extra tab.</summary>
        public string TitlePageExtra { get; }

        /// <summary>Opens the calendar.</summary>
        public ICommand CalendarCommand => _calendarCommand;
        /// <summary>Opens the search.</summary>
        public ICommand SearchCommand => _searchCommand;
        /// <summary>Shows the tab given as "1" to "4".</summary>
        public ICommand TabSelectedCommand => _tabSelectedCommand;
        /// <summary>Opens the chooser of what to create.</summary>
        public ICommand NewCommand => _newCommand;

        /// <summary>
        /// Builds the tabs and shows the one SettingApp.DefaultPage chooses.
        /// </summary>
        public MainViewModel()
        {
            _pageExtra = _dataService.Settings.PageExtra;
            if (_pageExtra == PageEnum.GetTopicsId())
            {
                Topics = new TopicsViewModel(false, false);
                // The glyph of the topic button of TopicDashboardPage.
                IconPageExtra = "\u9756";
            }
            else
            {
                _pageExtra = PageEnum.GetNewsId();
                Folders = new GroupFoldersViewModel(false, string.Empty);
                // The glyph of a publication in TypeGroupViewModel.
                IconPageExtra = "\uF2C1";
                CountNewNews = Folders.CountMessages(false);
            }
            TitlePageExtra = PageEnum.GetText(_pageExtra);

            _tabSelectedCommand = new Command<string>((p) => ChangeView(Convert.ToInt16(p)));
            _calendarCommand = new Command(async () => await Shell.Current.GoToAsync("CalendarPage"));
            _searchCommand = new Command(async () => await Search());
            _newCommand = new Command(async () => await NewObject());

            SubcribedEvents();
            CountMessages();

            int defaultPage = _dataService.Settings.DefaultPage;
            if (defaultPage == _pageExtra)
                ChangeView(4);
            else if (defaultPage >= 1 && defaultPage <= 3)
                ChangeView(defaultPage);
            else
                ChangeView(1);
        }

        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, string, GroupTypeOperation)>(this, MessageService.SEND_OperationGroupObj, OperationGroupObj);
            MessagingCenter.Subscribe<GroupFoldersViewModel, int>(this, GroupFoldersViewModel.SEND_NEWS_CountNewNews, CountNewNewsChanged);
        }

        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string, string, GroupTypeOperation)>(this, MessageService.SEND_OperationGroupObj);
            MessagingCenter.Unsubscribe<GroupFoldersViewModel, int>(this, GroupFoldersViewModel.SEND_NEWS_CountNewNews);
            Inbox.UnsubcribedEvents();
            Groups.UnsubcribedEvents();
            MeetingsTasks.UnsubcribedEvents();
            Topics?.UnsubcribedEvents();
            Folders?.UnsubcribedEvents();
        }

        /// <summary>
        /// updateLists drops from the lists what time has moved out of them; updateCounts reads
        /// the unread badges again.
        /// </summary>
        public void RefreshMain(bool updateLists, bool updateCounts)
        {
            if (updateLists)
            {
                Inbox.UpdateList();
                MeetingsTasks.UpdateLists();
            }

            if (updateCounts)
            {
                CountMessages();
                if (Folders != null)
                {
                    int countNews = Folders.CountMessages(false);
                    Device.BeginInvokeOnMainThread(() => CountNewNews = countNews);
                }
            }
        }

        /// <summary>
        /// Holds the updates of the lists while another page is pushed over the main page; they
        /// resume when the main page is shown again.
        /// </summary>
        public void StopUpdate()
        {
            Inbox.StopUpdate = true;
            Groups.StopUpdate = true;
            MeetingsTasks.StopUpdate = true;
            if (Topics != null)
                Topics.StopUpdate = true;
            if (Folders != null)
                Folders.StopUpdate = true;

            if (!_isStopped)
            {
                _isStopped = true;
                Shell.Current.Navigated += Shell_Navigated;
            }
        }

        private void Shell_Navigated(object sender, ShellNavigatedEventArgs e)
        {
            if (AppShellRoutes.GetPageNow() != AppShellRoutes.MainPage)
                return;

            Shell.Current.Navigated -= Shell_Navigated;
            _isStopped = false;
            // Showing the current tab again clears StopUpdate and applies what was queued.
            ChangeView(_positionNow);
        }

        private void ChangeView(int position)
        {
            _positionNow = position;

            Inbox.IsVisibleGroupsViewModel = position == 1;
            Groups.IsVisibleGroupsViewModel = position == 2;
            MeetingsTasks.IsVisibleGroupsViewModel = position == 3;
            if (Topics != null)
                Topics.IsVisibleViewModel = position == 4;
            if (Folders != null)
                Folders.IsVisibleViewModel = position == 4;

            Title = PageEnum.GetText(position == 4 ? _pageExtra : position);
        }

        private void CountMessages()
        {
            try
            {
                int count = AllViewModel.Elements(_dataService, 0, string.Empty).Sum(g => g.CountMessagesNew);
                // The count may be read on a sync thread; the badge is changed on the main thread.
                Device.BeginInvokeOnMainThread(() => CountNewMessages = count);
            }
            catch (Exception ex)
            {
                _dataService.AddException("9", ex.Message);
            }
        }

        private void OperationGroupObj(object sender, (string idTypeGroup, string keyGroup, GroupTypeOperation operation) groupNew)
        {
            switch (groupNew.operation)
            {
                case GroupTypeOperation.Add:
                case GroupTypeOperation.Delete:
                case GroupTypeOperation.UpdateCountMessage:
                case GroupTypeOperation.UpdateGroupCountMessage:
                    if (groupNew.idTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                        CountMessages();
                    break;
            }
        }

        private void CountNewNewsChanged(GroupFoldersViewModel sender, int count)
        {
            if (sender == Folders)
                Device.BeginInvokeOnMainThread(() => CountNewNews = count);
        }

        /// <summary>
        /// Opens the search preset for the list on screen.
        /// </summary>
        private async Task Search()
        {
            string typeSearch = string.Empty;
            if (_positionNow == 2)
                typeSearch = Groups.PositionNow == 0 ? "8" : "9";
            else if (_positionNow == 3)
                typeSearch = MeetingsTasks.PositionNow == 0 ? "10" : "11";
            else if (_positionNow == 4 && Folders != null)
                typeSearch = "12";

            AppShellViewModel.SetGroup(string.Empty);
            AppShellViewModel.SetParameterObject(null);
            AppShellViewModel.SetParameterTxt(typeSearch);
            await Shell.Current.GoToAsync("IGroupSelectPage");
        }

        /// <summary>
        /// Opens the chooser of what to create; on the schedule tab it offers only events and
        /// tasks.
        /// </summary>
        private async Task NewObject()
        {
            AppShellViewModel.SetCountClose(2);
            AppShellViewModel.SetGroup(_positionNow == 3 ? "2" : string.Empty);
            await Shell.Current.GoToAsync("NewGroupPage");
        }
    }
}
