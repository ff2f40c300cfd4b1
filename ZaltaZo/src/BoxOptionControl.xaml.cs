/*
 * Code-behind for a reusable Xamarin.Forms view whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxOptionControl : ContentView
    {
        public BoxOptionControl()
        {
            // Builds the XAML-declared children; without it the view stays empty.
            InitializeComponent();
        }
    }
}
