/*
 * Code-behind for a compiled XAML ContentView whose constructor only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePelicanListTemplate : ContentView
    {
        public ImagePelicanListTemplate()
        {
            // Builds the views declared in the XAML.
            InitializeComponent();

        }
    }
}
