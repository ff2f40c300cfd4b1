/*
 * Code-behind for a Xamarin.Forms content view whose constructor only loads its compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLabelEmptyTemplate : ContentView
    {
        public ChatLabelEmptyTemplate()
        {
            InitializeComponent();
        }
    }
}
