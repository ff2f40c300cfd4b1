/*
 * Reusable Xamarin.Forms view whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpTemplate : ContentView
    {
        public HelpTemplate()
        {
            // Builds the child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
