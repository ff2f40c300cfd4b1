/*
 * Code-behind for a compiled XAML content view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileDataTemplate : ContentView
    {
        public ProfileDataTemplate()
        {
            // Builds the views declared in the paired XAML before anything uses them.
            InitializeComponent();
        }
    }
}
