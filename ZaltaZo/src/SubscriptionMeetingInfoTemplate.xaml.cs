/*
 * Keeps the binding context when it is a MeetingParams object and lets the user view or replace
 * that object's image. A button click takes a photo through MediaService and stores its path in
 * ImageGroup unless the object is read-only, and any exception shows MediaService's error message.
 */
using Plugin.AudioRecorder;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionMeetingInfoTemplate : ContentView
    {
        MeetingParams _vm;
        public SubscriptionMeetingInfoTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The check compares the simple type name, and on a mismatch _vm keeps its earlier
            // value.
            if (BindingContext != null && BindingContext.GetType().Name == "MeetingParams")
            {
                _vm = (MeetingParams)BindingContext;
            }
        }
        async void ViewImage(object sender, EventArgs e)
        {
            // Nothing happens until a MeetingParams context has been bound.
            if (_vm != null)
                await MessageActionsViewModel.ViewImageOne(_vm.ImageGroup);
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            await UploadPhoto();
        }
        async Task UploadPhoto()
        {
            try
            {
                if (_vm == null)
                    return;
                if (!_vm.IsReadOnly)
                {
                    string path = await MediaService.TakePhotoAsync();
                    // A null or empty path leaves ImageGroup unchanged.
                    if (!String.IsNullOrEmpty(path))
                        _vm.ImageGroup = path;
                }
            }
            catch (Exception)
            {
                MediaService.MessageError();
            }
        }
    }
}
