/*
 * Creates one SettingViewModel, binds the page to it, and passes page lifecycle events on:
 * appearing reaches both settingTemplate and the view model, while disappearing reaches only
 * settingTemplate.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : ContentPage
    {
        SettingViewModel _vm;
        public SettingPage()
        {			
			InitializeComponent();
            _vm = new SettingViewModel();
            this.BindingContext = _vm;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The template is notified before the view model each time the page appears.
            settingTemplate.OnAppearing();
            _vm.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            settingTemplate.OnDisappearing();
        }
        
    }
}
