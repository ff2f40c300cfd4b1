/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in build-time-compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicAllElementsTemplate : ContentView
    {
        public TopicAllElementsTemplate()
        {
            // Creates the XAML-declared child elements, which stay unset until this call runs.
            InitializeComponent();
        }
    }
}
