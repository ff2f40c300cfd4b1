/*
 * Shows a group invitation page. The constructor applies the channel theme, builds the view and
 * binds a new GroupInvitationViewModel to the page, and binds its Params to groupInfo. Each time
 * the page appears, it reapplies the theme and, if the view model exists, sends a read notice for
 * the group's KeyMembers.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionInvitationPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor; if the constructor throws before this is set,
        /// OnAppearing skips sending the invitation read notice.
        /// </summary>
        GroupInvitationViewModel _vm;

        public SubscriptionInvitationPage ()
        {
            try
            {
                AppShellRoutes.SetChannelTheme();
                
                InitializeComponent();

                _vm = new GroupInvitationViewModel();
                BindingContext = _vm;
                
                // groupInfo's bindings resolve against Params, not against the page's view model.
                groupInfo.BindingContext = _vm.Params;
            }
            catch (Exception)
            {                
                // A failure during setup shows a generic error with code 6 instead of propagating.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "6"));
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AppShellRoutes.SetChannelTheme();

            if (_vm == null)
                return;

            await _vm.Params.SendInvitationRead(_vm.Params.Group.KeyMembers);
        }
    }
}
