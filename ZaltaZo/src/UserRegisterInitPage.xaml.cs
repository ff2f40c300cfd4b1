/*
 * Builds the page from its XAML and binds it to a new view model, showing an error dialog rather
 * than throwing if any step fails.
 */
using System;
using System.Runtime.CompilerServices;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterInitPage : ContentPage
	{
        private UserRegister1ViewModel _vm;

        public UserRegisterInitPage()
        {
            try
            {
                InitializeComponent();

                _vm = new UserRegister1ViewModel();
                BindingContext = _vm;
            }
            catch (Exception)
            {
                // The exception is swallowed, so the page is still created, possibly with no view
                // model bound.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "14"));
            }
        }
    }
}
