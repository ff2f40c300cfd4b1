/*
 * Binds one SyncViewModel to the page and calls its Load each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncPage : ContentPage
    {
        private SyncViewModel _vm;

        public SyncPage()
        {
            InitializeComponent();

            _vm = new SyncViewModel();
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so coming back to the page loads again.
            _vm.Load();
        }
    }
}
