/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RepetitionPage : ContentPage
    {
        public RepetitionPage()
        {
            InitializeComponent();
        }
    }
}
