/*
 * Backs a XAML-compiled content view whose layout comes wholly from its markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLeftReplyTemplate : ContentView
    {
        public ChatLeftReplyTemplate()
        {
            // Builds the view's elements from its XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
