/*
 * Code-behind for a content view whose only work is loading its compiled XAML layout.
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
            InitializeComponent();
        }

    }
}
