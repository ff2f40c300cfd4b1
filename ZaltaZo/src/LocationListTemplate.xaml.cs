/*
 * Reusable Xamarin.Forms view whose constructor loads the layout declared in its build-compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationListTemplate : ContentView
    {
        public LocationListTemplate()
        {
            InitializeComponent();
        }
    }
}
