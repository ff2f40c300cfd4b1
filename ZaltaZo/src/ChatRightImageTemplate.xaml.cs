/*
 * Code-behind for a XAML-compiled ContentView; its constructor just builds the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRightImageTemplate : ContentView
    {
        public ChatRightImageTemplate()
        {
            // Without this call, no XAML-defined children exist.
            InitializeComponent();
        }
    }
}
