/*
 * Reusable Xamarin.Forms view whose layout is defined in XAML, which is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MembersSubscriptionTemplate : ContentView
    {
        public MembersSubscriptionTemplate()
        {
            // Builds the XAML-defined children; they exist only after this call.
            InitializeComponent();
        }
    }
}
