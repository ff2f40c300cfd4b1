/*
 * Code-behind for a ContentView whose layout comes from build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRightReplyTemplate : ContentView
    {
        public ChatRightReplyTemplate()
        {
            // Builds the XAML-declared controls; without it the view stays empty.
            InitializeComponent();
        }
    }
}
