/*
 * Code-behind for a Xamarin.Forms ContentView whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilesTemplate : ContentView
    {
        public ProfilesTemplate()
        {
            // Builds the child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
