/*
 * Shows a profile editing view bound to a ProfileEditionViewModel and switches the app theme while
 * the page is visible. The theme in effect when the page is created is saved, the general theme is
 * applied during construction and on each appearance, and the saved theme is put back when the
 * page disappears.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileEditionPage : ContentPage
    {
        ProfileEditionViewModel _vm;

        /// <summary>
        /// Field initializers run before the constructor body, so this captures the theme before
        /// the constructor calls SetGeneralTheme.
        /// </summary>
        string _themeOriginal = AppShellRoutes.ThemeNow;

        public ProfileEditionPage()
        {
            try
            {
                AppShellRoutes.SetGeneralTheme();
                InitializeComponent();

                _vm = new ProfileEditionViewModel();
                BindingContext = _vm;
            }
            catch (Exception)
            {
                // If setup throws, the error is shown in a dialog and _vm stays null with no
                // binding context set.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "12"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();            
            AppShellRoutes.SetGeneralTheme();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Restores the theme captured at construction, not the theme that was active at the
            // latest appearance.
            AppShellRoutes.SetThisTheme(_themeOriginal);
        }
    }
}
