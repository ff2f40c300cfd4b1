/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChatLeftAudioTemplate : global::Xamarin.Forms.ContentView
    {
        public ChatLeftAudioTemplate()
        {
            // Builds the XAML-declared children; without this call the view would render empty.
            InitializeComponent();
        }
    }
}
