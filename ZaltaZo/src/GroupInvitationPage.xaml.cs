/*
 * Applies the group theme, binds the page to a new view model and the groupInfo panel to its
 * Params, then on each appearance sends an invitation-read call when a group is present.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupInvitationPage : ContentPage
    {
        GroupInvitationViewModel _vm;
        public GroupInvitationPage()
        {
            try {
                AppShellRoutes.SetGroupTheme();
                InitializeComponent();

                _vm = new GroupInvitationViewModel();
                BindingContext = _vm;
                // groupInfo's bindings resolve against Params, not the page's view model.
                groupInfo.BindingContext = _vm.Params;
            } catch (Exception e) {
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "6"));
            }

        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetGroupTheme();
            // Skipped when either Params or Group is null.
            if (_vm.Params?.Group != null)
                await _vm.Params.SendInvitationRead(_vm.Params.Group.KeyMembers);
        }
    }
}
