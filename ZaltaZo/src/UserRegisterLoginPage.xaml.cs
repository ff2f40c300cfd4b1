/*
 * Code-behind for a page that creates its view model and binds it, then on a tap prompts for an
 * email address and passes any non-empty entry to the view model to send mail.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZaltaZo.Resx;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Essentials = Xamarin.Essentials;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterLoginPage : ContentPage
    {
        UserRegisterLoginViewModel _vm;
        public UserRegisterLoginPage()
        {
            try
            {
                InitializeComponent();

                _vm = new UserRegisterLoginViewModel();
                BindingContext = _vm;
            }
            catch (Exception ex)
            {
                // Any exception from layout loading or view-model creation is shown as a generic
                // error dialog instead of propagating.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "17"));
            }
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var email = await DialogService.MessagePromptAsync(AppResources.UserLogin,
            AppResources.UserEmail + ": ",
            AppResources.UserEmailPlaceholder, -1, Keyboard.Email, string.Empty);

            // A null or empty reply skips the send.
            if (!string.IsNullOrEmpty(email))
            {
                await _vm.SendUserMailAsync(email);
            }
        }
    }
}
