/*
 * Code-behind for a Xamarin.Forms view whose layout is declared in XAML and compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderListNewsGroupTemplate : ContentView
    {
        public FolderListNewsGroupTemplate()
        {
            // Builds the children declared in XAML; without this call the view shows nothing.
            InitializeComponent ();
        }
    }
}
