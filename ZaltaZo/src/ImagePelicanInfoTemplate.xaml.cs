/*
 * Code-behind for a XAML-compiled Xamarin.Forms view that adds no logic beyond loading its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ImagePelicanInfoTemplate : global::Xamarin.Forms.ContentView {
        public ImagePelicanInfoTemplate() {
            // Builds the children declared in the paired XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
