/*
 * Xamarin.Forms content view whose layout comes entirely from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupDialog2ListSimpleTemplate : ContentView
    {
        public GroupDialog2ListSimpleTemplate()
        {
            // Builds the XAML-declared elements, so nothing from the markup exists before this
            // call.
            InitializeComponent();
        }
    }
}
