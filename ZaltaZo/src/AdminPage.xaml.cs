/*
 * Builds the admin screen from its compiled XAML and binds it to a new AdminViewModel kept in a
 * public field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPage : ContentPage
    {
        public AdminViewModel _vm;
        public AdminPage()
        {
            InitializeComponent();
            _vm = new AdminViewModel();
            this.BindingContext = _vm;


        }
    }
}
