/*
 * Code-behind for a view whose XAML is compiled at build time and loaded when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatDateTemplate : ContentView
    {
        public ChatDateTemplate()
        {
            // Builds the view's content from its XAML.
            InitializeComponent();
        }
    }
}
