/*
 * Builds the app's main screen in code on top of the XAML grid, binding one shared view model to
 * the page, the inbox and the button bar, and registering that model with the shell. It adds a
 * folder-based news view or a topics view, a path bar, the main buttons and a plus control to the
 * grid. Position-update handlers scroll whichever inbox, group or meetings list is visible. Local
 * notifications trigger a refresh of the view model, and UnsubcribedEvents detaches the page's
 * handlers.
 */
using System;
using Plugin.LocalNotification;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and shared as the binding context of the page and the
        /// button bar, and handed to the shell.
        /// </summary>
        private MainViewModel _vm;
        private NewsTemplate _newsTemplate;
        /// <summary>
        /// Gates whether UnsubcribedEvents detaches the view-model handlers.
        /// </summary>
        private Boolean _isInitEvent;

        public MainPage()
        {
            try
            {
                InitializeComponent();
                _vm = new MainViewModel();
                BindingContext = _vm;
                // Registers the same view model with the shell, so shell code works on the
                // instance this page displays.
                AppShellViewModel.SetMainVM(_vm);
                inbox.BindingContext = _vm.Inbox;
                // Holds whichever optional template applies; it stays null when neither Folders
                // nor Topics exists, and then nothing is added to the grid.
                ContentView element = null;
                if (_vm.Folders != null)
                {
                    element = new NewsTemplate();
                    element.BindingContext = _vm.Folders;
                    // Kept so Folders_UpdatePositionEvent can scroll the news view without a cast.
                    _newsTemplate = element as NewsTemplate;
                }

                // When both Folders and Topics are set, the topics template replaces the news one
                // in element, so only the topics view is added, while _newsTemplate still refers
                // to the news template.
                if (_vm.Topics != null)
                {
                    element = new TopicsTemplate();
                    element.BindingContext = _vm.Topics;
                }
                if (element != null)
                {
                    // Visibility follows the bound model's IsVisibleViewModel, so switching
                    // sections only toggles views rather than rebuilding them.
                    element.SetBinding(IsVisibleProperty, "IsVisibleViewModel");
                    Grid.SetRow(element, 0);
                    Grid.SetColumn(element, 0);
                    Grid.SetColumnSpan(element, 3);
                    // Spans rows 0 to 3 and all three columns, covering the whole grid under the
                    // controls added after it.
                    Grid.SetRowSpan(element, 4);
                    gridMain.Children.Add(element);
                }

                var pathControl = new PathControl();
                Grid.SetRow(pathControl, 3);
                Grid.SetColumn(pathControl, 0);
                Grid.SetColumnSpan(pathControl, 3);
                gridMain.Children.Add(pathControl);

                var mainButtonsTemplate = new MainButtonsTemplate();
                mainButtonsTemplate.BindingContext = _vm;
                // Shares row 3 with the path bar; being added later, it is drawn above it.
                Grid.SetRow(mainButtonsTemplate, 3);
                Grid.SetColumn(mainButtonsTemplate, 0);
                Grid.SetColumnSpan(mainButtonsTemplate, 3);
                gridMain.Children.Add(mainButtonsTemplate);

                var mainPlusTemplate = new MainPlusTemplate();
                // Placed at column 1, row 1, as the arguments are column then row.
                gridMain.Children.Add(mainPlusTemplate, 1, 1);

                LocalNotificationCenter.Current.NotificationReceived += Current_NotificationReceived;
            }
            catch (Exception)
            {
                // Any failure during construction shows one generic error whose message is filled
                // with "9".
                DialogService.MessageSimple(Resx.AppResources.ErrorTitle, String.Format(Resx.AppResources.ErrorMessage, "9"));
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        private void GoToPositionLast()
        {
            // Checks run in this order and only the first visible list scrolls; the index selects
            // the persons, groups or channels tab and the scheduled, pending or expired tab.
            if (_vm.Inbox.IsVisibleGroupsViewModel)
                inbox.GoToPositionLast();
            else if (_vm.Groups.Persons.IsVisibleGroupsViewModel)
                groupsMain.GoToPositionLast(0);
            else if (_vm.Groups.Groups.IsVisibleGroupsViewModel)
                groupsMain.GoToPositionLast(1);
            else if (_vm.Groups.Channels.IsVisibleGroupsViewModel)
                groupsMain.GoToPositionLast(2);
            else if (_vm.MeetingsTasks.Scheduled.IsVisibleViewModel)
                meetingsTasks.GoToPositionLast(0);
            else if (_vm.MeetingsTasks.Pending.IsVisibleViewModel)
                meetingsTasks.GoToPositionLast(1);
            else if (_vm.MeetingsTasks.Expired.IsVisibleViewModel)
                meetingsTasks.GoToPositionLast(2);
        }

        private void Folders_UpdatePositionEvent(Object sender, EventArgs e)
        {
            if (_vm.Folders != null && _vm.Folders.IsVisibleViewModel)
            {
                if (_newsTemplate != null)
                    _newsTemplate.GoToPosition();
            }
        }

        private void MainPage_SizeChanged(Object sender, EventArgs e)
        {
            AppShellViewModel.HeightWindow = Height;
            AppShellViewModel.WidthWindow = Width;
        }

        private void Groups_UpdatePositionEvent(Object sender, EventArgs e)
        {
            // Index 1 is the groups tab, the same index GoToPositionLast uses.
            if (_vm.Groups.IsVisibleGroupsViewModel)
                groupsMain.GoToPosition(1);
        }

        private void Persons_UpdatePositionEvent(Object sender, EventArgs e)
        {
            if (_vm.Groups.IsVisibleGroupsViewModel)
                groupsMain.GoToPosition(0);
        }

        private void Inbox_UpdatePositionEvent(Object sender, EventArgs e)
        {
            if (_vm.Inbox.IsVisibleGroupsViewModel)
                inbox.GoToPosition();
        }

        private void MeetingsTasks_UpdatePositionEvent(Object sender, EventArgs e)
        {
            // Reacts only while the scheduled list is shown.
            if (_vm.MeetingsTasks.Scheduled.IsVisibleViewModel)
                meetingsTasks.GoToPosition();
        }

        public void UnsubcribedEvents()
        {
            if (_isInitEvent && _vm != null)
            {
                _vm.Inbox.UpdatePositionEvent -= Inbox_UpdatePositionEvent;
                _vm.Groups.Persons.UpdatePositionEvent -= Persons_UpdatePositionEvent;
                _vm.Groups.Groups.UpdatePositionEvent -= Groups_UpdatePositionEvent;
                _vm.MeetingsTasks.Scheduled.UpdatePositionEvent -= MeetingsTasks_UpdatePositionEvent;
                if (_vm.Folders != null)
                    _vm.Folders.UpdatePositionEvent -= Folders_UpdatePositionEvent;
            }
            // Detached whatever the flag, unlike the view-model handlers above.
            SizeChanged -= MainPage_SizeChanged;
        }

        private void Current_NotificationReceived(Plugin.LocalNotification.EventArgs.NotificationEventArgs e)
        {
            try
            {
                // Runs on every received notification; any exception from the refresh is
                // discarded, so a notification never surfaces an error here.
                _vm.RefreshMain(true, false);
            }
            catch (Exception)
            {
            }
        }
    }
}
