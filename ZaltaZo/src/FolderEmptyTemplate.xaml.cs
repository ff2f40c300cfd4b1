/*
 * A Xamarin.Forms view whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderEmptyTemplate : ContentView
    {
        public FolderEmptyTemplate()
        {
            // Without this call the children declared in the XAML are not built, so the view stays
            // blank.
            InitializeComponent();
        }
    }
}
