/*
 * Applies the channel theme, binds the page to a new MeetingInvitationViewModel and groupInfo to
 * its Params, then reapplies the theme on each appearance.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Página de invitación
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionMeetingInvitationPage : ContentPage
    {
        private MeetingInvitationViewModel _vm;

        /// <summary>
        /// Constructor
        /// </summary>
        public SubscriptionMeetingInvitationPage()
        {
            try
            {
                AppShellRoutes.SetChannelTheme();

                InitializeComponent();

                _vm = new MeetingInvitationViewModel();
                BindingContext = _vm;


                // groupInfo's bindings resolve against Params, not the view model.
                groupInfo.BindingContext = _vm.Params;
            }
            catch (Exception)
            {
                // Setup failures show an error dialog with code "45" instead of propagating, so
                // the page may lack bindings.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "45"));
            }
        }

        /// <summary>
        /// Metodo llamado cuando la pantalla aparece
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The theme is reapplied every time the page appears, not only at construction.
            AppShellRoutes.SetChannelTheme();
        }
    }
}
