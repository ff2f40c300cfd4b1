/*
 * Reusable Xamarin.Forms view whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicSelectListTemplate : ContentView
    {
        public TopicSelectListTemplate()
        {
            // Builds the XAML-defined child elements; without it the view stays empty.
            InitializeComponent();
        }
    }
}
