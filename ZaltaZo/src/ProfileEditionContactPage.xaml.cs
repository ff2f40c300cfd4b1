/*
 * Builds the page's XAML-defined layout and binds it to a new ProfileEditionViewModel, reporting
 * any exception thrown during construction through a dialog instead of rethrowing it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZaltaZo.Resx;

using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileEditionContactPage : ContentPage
    {
        ProfileEditionViewModel _vm;

        public ProfileEditionContactPage()
        {
            try
            {
                InitializeComponent();

                _vm = new ProfileEditionViewModel();
                BindingContext = _vm;
            }
            catch (Exception)
            {
                // The exception is swallowed, so the page is still created, possibly without _vm
                // or a binding context set.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "12"));
            }
        }
    }
}
