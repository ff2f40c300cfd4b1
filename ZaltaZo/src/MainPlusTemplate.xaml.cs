/*
 * Code-behind for a Xamarin.Forms ContentView whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPlusTemplate : ContentView
    {
        public MainPlusTemplate()
        {
            // Builds the children declared in the XAML, so it must run before any are used.
            InitializeComponent();
        }
    }
}
