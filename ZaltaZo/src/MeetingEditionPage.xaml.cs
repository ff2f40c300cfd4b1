/*
 * Builds a meeting-editing page whose view model comes from the current group's second value,
 * binds the page and its group panel to it, and shows an error dialog if setup throws.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingEditionPage : ContentPage
    {
        private MeetingEditionViewModel _vm;

        public MeetingEditionPage()
        {
            try
            {
                AppShellRoutes.SetMeetingTheme();
                InitializeComponent();
                // Initialisation VM
                (string, string, string) gr = AppShellViewModel.GetGroup();
                // An empty second value falls back to the constant 1.
                if (string.IsNullOrEmpty(gr.Item2))
                {
                    _vm = new MeetingEditionViewModel(1);
                } else {
                    _vm = new MeetingEditionViewModel(gr.Item2, false);
                }
                // Binding Vm to View
                BindingContext = _vm;
                groupInfo.BindingContext = _vm.Params;
            }
            catch(Exception)
            {
                // Catching the exception leaves the page open, possibly without bindings.
                DialogService.MessageSimple(AppResources.ErrorTitle, String.Format(AppResources.ErrorMessage, "10"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reapplied on every appearance, so returning here restores the theme.
            AppShellRoutes.SetMeetingTheme();
        }
    }
}
