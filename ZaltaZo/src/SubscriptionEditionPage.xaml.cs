/*
 * Builds a page that edits the group returned by the shell view model. It switches to the channel
 * theme while the page is shown and restores the earlier theme when the page leaves.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionEditionPage : ContentPage
    {
        private GroupEditionViewModel _vm;
        /// <summary>
        /// Field initializers run before the constructor body, so this records the theme in effect
        /// before SetChannelTheme replaces it.
        /// </summary>
        private string _themeOriginal = AppShellRoutes.ThemeNow;

        public SubscriptionEditionPage()
        {
            try
            {
                AppShellRoutes.SetChannelTheme();

                InitializeComponent();

                var infoGroup = AppShellViewModel.GetGroup();

                // A null or empty key builds the view model without a key; otherwise the key is
                // passed to it.
                if (string.IsNullOrEmpty(infoGroup.keyGroup))
                    _vm = new GroupEditionViewModel(2);
                else
                    _vm = new GroupEditionViewModel(infoGroup.keyGroup, false, 2);

                BindingContext = _vm;

                groupInfo.BindingContext = _vm.Params;
            }
            catch (Exception)
            {
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "5"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppShellRoutes.SetChannelTheme();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            AppShellRoutes.SetThisTheme(_themeOriginal);
        }
    }
}
