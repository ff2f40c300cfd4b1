/*
 * Builds a page from compiled XAML and binds it to a new view model created by the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LibraryImagePelicanPage : ContentPage
    {
        private LibraryImagePelicanViewModel _vm;


        public LibraryImagePelicanPage()
        {
            InitializeComponent();
            _vm = new LibraryImagePelicanViewModel();

            // Each page instance gets its own view model, and XAML bindings resolve against it.
            BindingContext = _vm;
        }
    }
}
