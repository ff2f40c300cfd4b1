/*
 * Code-behind for a dashboard page that builds its view model from the shell's parameter text and
 * binds the page and five child views to that model and its sub-models, showing an error dialog if
 * any of this throws. OnAppearing applies the general theme and subscribes once to tab-change and
 * position-update events, which UnsubcribedEvents detaches. Position updates scroll the groups or
 * schedule view only while the matching sub-model is visible.
 */
using System;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicDashboardPage : ContentPage
    {
        private TopicDashboardViewModel _vm;
        /// <summary>
        /// Guards OnAppearing, which can run each time the page is shown, so the same handlers are
        /// not added again with +=.
        /// </summary>
        private bool _isInitEvents = false;

        public TopicDashboardPage()
        {
            try
            {
                InitializeComponent();

                _vm = new TopicDashboardViewModel(AppShellViewModel.GetParameterTxt());
                BindingContext = _vm;
                messages.BindingContext = _vm.Messages;
                groups.BindingContext = _vm.Groups;
                shcedule.BindingContext = _vm.MeetingsTasks;
                pending.BindingContext = _vm.Tasks;
                tasksHistory.BindingContext = _vm.MeetingsTasksHistoryTasks;

                // Called directly with null arguments to run the tab logic for the initial
                // PositionNow before any event has fired.
                _vm_TabChangedEvent(null, null);
            }
            catch (Exception)
            {
                // If construction fails, _vm can remain null; the event methods check for null
                // before using it.
                DialogService.MessageSimple(
                    AppResources.ErrorTitle,
                    string.Format(AppResources.ErrorMessage, "99"));
            }
        }

        #region Events

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetGeneralTheme();

            if (_isInitEvents == false && _vm != null)
            {
                _vm.TabChangedEvent += _vm_TabChangedEvent;
                _vm.Groups.UpdatePositionEvent += Groups_UpdatePositionEvent;
                _vm.MeetingsTasks.UpdatePositionEvent += MeetingsTasks_UpdatePositionEvent;
                _isInitEvents = true;
            }
        }

        public void UnsubcribedEvents()
        {
            if (_vm != null && _isInitEvents == true)
            {
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
                _vm.Groups.UpdatePositionEvent -= Groups_UpdatePositionEvent;
                _vm.MeetingsTasks.UpdatePositionEvent -= MeetingsTasks_UpdatePositionEvent;
            }
        }

        void TaskInfo_TabChangedEvent(object sender, EventArgs e)
        {
            // The sender must be a boxed int tab index; any other type throws
            // InvalidCastException.
            _vm.ChangeView((int)sender);
        }

        void Groups_UpdatePositionEvent(object sender, EventArgs e)
        {
            // Scrolling is skipped while the groups view is hidden.
            if (_vm.Groups.IsVisibleGroupsViewModel)
            {
                groups.GoToPosition();
            }
        }

        void MeetingsTasks_UpdatePositionEvent(object sender, EventArgs e)
        {
            if (_vm.MeetingsTasks.IsVisibleViewModel)
            {
                shcedule.GoToPosition();
            }
        }

        void _vm_TabChangedEvent(object sender, EventArgs e)
        {
            switch (_vm.PositionNow)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }
        }

        #endregion Events
    }
}
