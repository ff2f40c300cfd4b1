/*
 * Code-behind for a reusable view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicInfoTemplate : ContentView
    {
        public TopicInfoTemplate()
        {
            // Without this call, the XAML-declared children are never created.
            InitializeComponent();
        }
    }
}
