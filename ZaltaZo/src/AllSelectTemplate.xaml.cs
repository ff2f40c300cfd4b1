/*
 * Code-behind for a Xamarin.Forms content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllSelectTemplate : ContentView

    {
       
        public AllSelectTemplate()
        {
            // Loads the content declared in XAML; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
