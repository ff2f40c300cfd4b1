/*
 * A reusable content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MembersMeetingTemplate : ContentView
    {
        public MembersMeetingTemplate()
        {
            // Loads the XAML-declared content, so named elements stay null until this call.
            InitializeComponent();
        }
    }
}
