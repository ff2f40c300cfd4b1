/*
 * Loads the page's XAML, creates its registration view model and binds the page to it. If any step
 * throws, the exception is swallowed and a generic error dialog is shown.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterAccount1Page : ContentPage
    {
        private UserRegisterAccountViewModel _vm;
        public UserRegisterAccount1Page()
        {
            try
            {
                InitializeComponent();
                _vm = new UserRegisterAccountViewModel();
                // The XAML bindings resolve against this view model from here on.
                BindingContext = _vm;

            }
            catch (Exception)
            {

                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "15"));
            }
        }


    }
}
