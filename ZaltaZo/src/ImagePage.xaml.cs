/*
 * Builds a ContentViewModel for the image folder item id and makes it the binding context of the
 * page's compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePage : ContentPage
    {
        private ContentViewModel _vm;
        public ImagePage()
        {
            InitializeComponent();

            
              _vm = new ContentViewModel(FolderItemEnum.GetFolderItemImageId());
             
               // Bindings declared in the page's XAML resolve their paths against this view model.
               BindingContext = _vm;
        }
    }
}
