/*
 * A Xamarin.Forms page that creates its own TopicsViewModel as binding context, applies the
 * general theme each time it appears, and keeps the model's visibility flag true only while shown.
 */
using ZaltaZo.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicsMenuPage : ContentPage
    {
        TopicsViewModel _vm;

        public TopicsMenuPage()
        {
            InitializeComponent();

            _vm = new TopicsViewModel(true, false);
            // Bindings in the compiled XAML resolve against this single view model for the page's
            // lifetime.
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppShellRoutes.SetGeneralTheme();

            _vm.IsVisibleViewModel = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Cleared after the base call so the model knows the page is hidden.
            _vm.IsVisibleViewModel = false;
        }

    }
}
