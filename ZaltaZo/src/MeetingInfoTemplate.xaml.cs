/*
 * A Xamarin.Forms view that caches its binding context as a meeting parameter object and lets the
 * user view or replace that object's image. The tap and button handlers act on the cached object
 * and do nothing while it is null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingInfoTemplate : ContentView
    {
        private MeetingParams _vm;

        public MeetingInfoTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The check compares the runtime type name, so a subclass context is not cached, and
            // an earlier cached object stays in place.
            if (BindingContext != null && BindingContext.GetType().Name == "MeetingParams")
            {
                _vm = (MeetingParams)BindingContext;
            }
        }

        #region PHOTOS
        async void ViewImage(object sender, System.EventArgs e)
        {
            if (_vm != null)
                await MessageActionsViewModel.ViewImageOne(_vm.ImageGroup);
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await UploadPhoto();
        }

        async System.Threading.Tasks.Task UploadPhoto()
        {
            try
            {
                if (_vm == null)
                    return;

                // Read-only meetings never open the camera.
                if (!_vm.IsReadOnly)
                {
                    var Path = await MediaService.TakePhotoAsync();
                    // A null or empty path leaves the existing ImageGroup unchanged.
                    if (string.IsNullOrEmpty(Path) == false)
                        _vm.ImageGroup = Path;
                }
            }
            catch(Exception)
            {
                // Exceptions from the capture stop here, so none reaches the async void button
                // handler.
                MediaService.MessageError();
            }
        }
        #endregion
    }
}
