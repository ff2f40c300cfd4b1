/*
 * Code-behind for a reusable view whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingListSimpleTemplate : ContentView
    {
        public MeetingListSimpleTemplate()
        {
            // Creates the controls declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
