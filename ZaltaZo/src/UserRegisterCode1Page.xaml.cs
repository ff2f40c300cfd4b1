/*
 * Creates a page bound to a new UserRegisterCodeViewModel; any exception during setup is caught
 * and reported in a dialog.
 */
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterCode1Page : ContentPage
    {
        private UserRegisterCodeViewModel _vm;

        public UserRegisterCode1Page()
        {
            try
            {
                InitializeComponent();
                _vm = new UserRegisterCodeViewModel();
                BindingContext = _vm;
            }
            catch(System.Exception)
            {
                // The constructor still completes after this, so the page may exist without a
                // binding context.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "16"));
            }
        }
    }
}
