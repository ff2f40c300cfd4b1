/*
 * Sets up a Xamarin.Forms page for editing a meeting. It applies the channel theme, builds the
 * view, then creates the view model from the current group id, or with the value 2 when there is
 * none. Any setup failure shows an error dialog with code "10". The theme is applied again each
 * time the page appears.
 */
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionMeetingEditionPage : ContentPage
    {
        MeetingEditionViewModel _vm;
        public SubscriptionMeetingEditionPage()
        {
            try
            {
                AppShellRoutes.SetChannelTheme();
                InitializeComponent();
                var grupoId = AppShellViewModel.GetGroup();
                // Only the tuple's second item is checked; null or empty selects the constructor
                // without a group id.
                if (string.IsNullOrEmpty(grupoId.Item2))
                {
                    _vm = new MeetingEditionViewModel(2);
                }
                else
                {
                    _vm = new MeetingEditionViewModel(grupoId.Item2, false);
                }
                BindingContext = _vm;
                // The groupInfo element binds to the view model's Params rather than to the view
                // model itself.
                groupInfo.BindingContext = _vm.Params;
            }
            catch (System.Exception)
            {
                // If the exception comes before an assignment, _vm stays null.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "10"));
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The theme is applied again on each appearance.
            AppShellRoutes.SetChannelTheme();
        }
    }
}
