/*
 * Code-behind for a profile photo page: both button handlers run one capture routine, which stores
 * a non-empty photo result in the view model bound to the page.
 */
using System;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileInit2Page : ContentPage
    {
        UserPhotoViewModel _vm;

        public UserProfileInit2Page()
        {
            try
            {
                InitializeComponent();
                _vm = new UserPhotoViewModel();
                BindingContext = _vm;
            }
            catch (Exception)
            {
                // Setup failures show a generic error dialog tagged "13" instead of propagating.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "13"));
            }
        }

        async void OnEdit(object sender, EventArgs e)
        {
            await UploadPhoto();
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await UploadPhoto();
        }

        async System.Threading.Tasks.Task UploadPhoto()
        {
            try
            {
                var result = await MediaService.TakePhotoAsync();
                // A null or empty result keeps the current image unchanged.
                if (!string.IsNullOrEmpty(result))
                {
                    _vm.ImageUser = result;
                }
            }
            catch (Exception)
            {
                // Any exception from capture or assignment is reported through the media service
                // instead.
                MediaService.MessageError();
            }
        }
    }
}
