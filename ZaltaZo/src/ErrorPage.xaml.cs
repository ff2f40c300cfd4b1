/*
 * Xamarin.Forms page that loads its compiled XAML layout, then binds it to an ErrorViewModel.
 */
using Xamarin.Forms;
using ZaltaZo.Common;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ContentPage
    {
        public ErrorPage()
        {
            InitializeComponent();

            // Each page instance gets its own new view model.
            BindingContext = new ErrorViewModel();
        }
    }
}
