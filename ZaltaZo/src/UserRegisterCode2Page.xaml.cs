/*
 * Loads the XAML page and binds it to a new UserRegisterCode2ViewModel; if setup throws, an error
 * dialog is shown instead of the exception propagating.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZaltaZo.Resx;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterCode2Page : ContentPage
    {
        private UserRegisterCode2ViewModel _vm;

        public UserRegisterCode2Page()
        {
            try
            {
                InitializeComponent();
                this._vm = new UserRegisterCode2ViewModel();
                // Every binding declared in the XAML resolves against this view model.
                this.BindingContext = _vm;
            }
            catch (Exception)
            {
                // The exception is discarded, so the page still opens, with _vm left null if setup
                // failed before it was assigned.
                DialogService.MessageSimple(AppResources.ErrorTitle, String.Format(AppResources.ErrorMessage, "16"));
            }
        }
    }
}
