/*
 * Content view whose layout is defined entirely in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingListTemplate : ContentView
    {
        public MeetingListTemplate()
        {
            // Builds the controls declared in the markup; they exist only after this call.
            InitializeComponent();
        }
    }
}
