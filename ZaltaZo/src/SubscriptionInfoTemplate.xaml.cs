/*
 * Shows subscription details for a GroupParams binding context, keeping it in a field that both
 * event handlers read. Both handlers do nothing until such a context has been bound. Tapping the
 * image opens the group image. The button takes a photo and stores its path as the group image
 * unless the params are read-only.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionInfoTemplate : ContentView
    {
        private GroupParams _vm;

        public SubscriptionInfoTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is null)
                return;

            // Matches by runtime type name only, so a derived type is skipped, and a non-matching
            // context leaves the earlier _vm in place.
            if (BindingContext.GetType().Name == "GroupParams")
            {
                _vm = BindingContext as GroupParams;

                if (_vm != null)
                {
                    // Both buttons follow the event button's description: null or empty hides
                    // both, otherwise each binds to its own params object.
                    if (!string.IsNullOrEmpty(_vm.ButtonEvent.Description))
                    {
                        buttonEvent.BindingContext = this._vm.ButtonEvent;
                        buttonEvent.IsVisible = true;

                        buttonPublish.BindingContext = this._vm.ButtonPublish;
                        buttonPublish.IsVisible = true;
                    }
                    else
                    {
                        buttonEvent.IsVisible = false;
                        buttonPublish.IsVisible = false;
                    }
                }
            }
        }

        private async void ViewImage(object sender, EventArgs e)
        {
            if (this._vm != null)
            {
                await MessageActionsViewModel.ViewImageOne(this._vm.ImageGroup);
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await UploadPhoto();
        }

        private async Task UploadPhoto()
        {
            try
            {
                if (_vm is null)
                    return;

                if (!this._vm.IsReadOnly)
                {
                    string photoPath = await MediaService.TakePhotoAsync();

                    // A null or empty path leaves the current image unchanged.
                    if (!string.IsNullOrEmpty(photoPath))
                    {
                        this._vm.ImageGroup = photoPath;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from taking the photo or setting the image ends here with an error
                // message.
                MediaService.MessageError();
            }
        }
    }
}
