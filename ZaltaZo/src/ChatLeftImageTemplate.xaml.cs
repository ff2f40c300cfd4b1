/*
 * A content view whose layout comes from build-time-compiled XAML, with no added behavior.
 */
namespace ZaltaZo
{
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLeftImageTemplate : ContentView
    {
        public ChatLeftImageTemplate()
        {
            // Builds the child elements declared in the XAML; named elements are null before this
            // runs.
            InitializeComponent();
        }
    }
}
