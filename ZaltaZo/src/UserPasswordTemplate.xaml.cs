/*
 * Code-behind for a reusable XAML view whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserPasswordTemplate : ContentView
    {
        public UserPasswordTemplate()
        {
            // Builds the child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
