/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserTemplate : ContentView
    {
        public UserTemplate()
        {
            // Builds the view's elements from that XAML, so it must run first.
            InitializeComponent();
        }
    }
}
