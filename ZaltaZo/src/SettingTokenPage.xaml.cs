/*
 * Compiled XAML page that creates its own view model when constructed and sets it as the binding
 * context for the page's bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingTokenPage : ContentPage
    {
        SettingTokenViewModel _vm;
        public SettingTokenPage()
        {
            InitializeComponent();
            _vm = new SettingTokenViewModel();
            BindingContext = _vm;
        }
    }
}
