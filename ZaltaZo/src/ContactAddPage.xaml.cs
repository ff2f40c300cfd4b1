/*
 * Loads the page's XAML layout and binds a new ContactAddViewModel as its data source, showing a
 * localized error dialog if either step throws.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public partial class ContactAddPage : ContentPage
    {
        ContactAddViewModel _vm;

        public ContactAddPage()
        {
            try
            {
                InitializeComponent();
                _vm = new ContactAddViewModel();
                BindingContext = _vm;
            }
            catch(Exception)
            {
                // The exception is discarded, so the dialog shows only the formatted text and the
                // page is left without its bindings.
                var msg = string.Format(AppResources.ErrorMessage, "3");
                DialogService.MessageSimple(AppResources.ErrorTitle, msg);
            }
        }
    }
}
