/*
 * Shows a task invitation: construction builds the view model, applies a theme from the task's
 * workflow type, loads the XAML and adds a view chosen by workflow type and subtype. Each
 * appearance reapplies that theme, then awaits the invitation-read call for the task's members.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class TaskInvitationPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and read again in OnAppearing, which skips its work
        /// when construction did not get this far without throwing.
        /// </summary>
        private TaskInvitationViewModel _vm;

        public TaskInvitationPage()
        {
            try
            {
                _vm = new TaskInvitationViewModel();
                AppShellRoutes.SetTaskTheme(_vm.Params.TaskObj.TypeWF);
                InitializeComponent();
                BindingContext = _vm;

                ContentView pageWF = TaskWF.GetInterface(_vm.Params.TaskObj.TypeWF, _vm.Params.TaskObj.TypeSubWF);
                // A null result leaves the grid with only its XAML content.
                if (pageWF != null)
                {
                    gridTask.Children.Add(pageWF, 0, 0);
                    // The added view binds to Params, not to the page's view model.
                    pageWF.BindingContext = _vm.Params;
                }
            }
            catch (Exception)
            {
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "64" ));
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (_vm?.Params?.TaskObj == null)
                return;
            AppShellRoutes.SetTaskTheme(_vm.Params.TaskObj.TypeWF);
            // The theme is set before this await, so it is in place while the call runs.
            await _vm.Params.SendInvitationRead(_vm.Params.TaskObj.KeyMembers);
        }
    }
}
