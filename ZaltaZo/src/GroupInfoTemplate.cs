/*
 * Shows a group's details in Xamarin.Forms, caching the bound GroupParams so its tap handlers can
 * open the group image or, when editable, replace it with a newly taken photo.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupInfoTemplate : ContentView
    {
        GroupParams _vm;

        public GroupInfoTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Matching by type name means a subclass, or a null context, leaves _vm holding the
            // previous object.
            if (BindingContext != null && BindingContext.GetType().Name == "GroupParams")
            {
                _vm = (GroupParams)BindingContext;
            }
        }

        async void ViewImage(System.Object sender, System.EventArgs e)
        {
            if (_vm != null)
            {
                await MessageActionsViewModel.ViewImageOne(
                    _vm.ImageGroup);
            }
        }

        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            await UploadPhoto();
        }

        async Task UploadPhoto()
        {
            try
            {
                if (_vm == null)
                {
                    return;
                }

                if (!_vm.IsReadOnly)
                {
                    string newImage = await MediaService.TakePhotoAsync();

                    // A null or empty photo result leaves the current image unchanged.
                    if (!String.IsNullOrEmpty(newImage))
                    {
                        _vm.ImageGroup = newImage;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from capture or assignment is reported here instead of escaping
                // the async void handler.
                MediaService.MessageError();
            }
        }
    }
}
