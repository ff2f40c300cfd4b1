/*
 * Builds a Xamarin.Forms page that applies the group dialog theme, binds itself to a new view
 * model and binds groupInfo to that view model's Params. Each time it appears, it reapplies the
 * theme and calls SendInvitationRead with the group's KeyMembers. If construction throws, an error
 * dialog is shown instead.
 */
using System;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupDialog2InvitationPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and never replaced; stays null if construction throws,
        /// and OnAppearing then sends no read notice.
        /// </summary>
        private GroupDialog2InvitationViewModel _vm;

        public GroupDialog2InvitationPage()
        {
            try
            {
                AppShellRoutes.SetGroupDialog2Theme();
                
                InitializeComponent();
                _vm = new GroupDialog2InvitationViewModel();
                BindingContext = _vm;
                // groupInfo gets Params rather than the whole view model, so its bindings resolve
                // against Params.
                groupInfo.BindingContext = _vm.Params;
            }
            catch (Exception ex)
            {
                DialogService.MessageSimple(AppResources.ErrorTitle,
                    String.Format(AppResources.ErrorMessage, "90"));
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // This runs on every appearance, not only once at construction.
            AppShellRoutes.SetGroupDialog2Theme();
            
            // Returns early when construction failed and left _vm null, or when no group is set.
            if (_vm?.Params?.Group == null)
                return;

            await _vm.Params.SendInvitationRead(_vm.Params.Group.KeyMembers);
        }
    }
}
