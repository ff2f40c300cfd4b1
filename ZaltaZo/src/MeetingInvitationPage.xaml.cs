/*
 * Sets up a meeting invitation page bound to its view model, with the group info area bound to the
 * model's Params, and on each appearance reapplies the meeting theme and calls SendInvitationRead
 * with the meeting's KeyMembers.
 */
using System;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingInvitationPage : ContentPage
    {
        private MeetingInvitationViewModel _vm;
        public MeetingInvitationPage()
        {
            try
            {
                AppShellRoutes.SetMeetingTheme();
                InitializeComponent();
                _vm = new MeetingInvitationViewModel();
                BindingContext = _vm;
                // groupInfo gets its own context, so its bindings resolve against Params rather
                // than the whole view model.
                groupInfo.BindingContext = _vm.Params;
            }
            catch (Exception)
            {
                // Any setup failure only shows an error dialog, which can leave _vm null; the null
                // checks in OnAppearing cover that case.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "45"));
            }
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetMeetingTheme();
            // Send Invitation Read.
            if (_vm?.Params?.Meeting == null)
                return;

            // This runs on every appearance, so coming back to the page calls SendInvitationRead
            // again.
            await _vm.Params.SendInvitationRead(_vm.Params.Meeting.KeyMembers);
        }
    }
}
