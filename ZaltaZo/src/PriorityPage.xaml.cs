/*
 * Page whose view model is the page's binding context, while four named child controls each bind
 * to one of its Priority1 to Priority4 members.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriorityPage
    {
        private PriorityViewModel _vm;

        public PriorityPage()
        {
            // Runs before InitializeComponent, so the theme is set when the XAML elements are
            // created.
            AppShellRoutes.SetGeneralTheme();
            InitializeComponent();

            _vm = new PriorityViewModel();

            BindingContext = _vm;

            // Setting a child's BindingContext overrides the one it would inherit from the page.
            priority1.BindingContext = _vm.Priority1;

            priority2.BindingContext = _vm.Priority2;

            priority3.BindingContext = _vm.Priority3;

            priority4.BindingContext = _vm.Priority4;
        }

        protected override void OnAppearing()
        {
            // Reapplied on every appearance, not just at construction.
            AppShellRoutes.SetGeneralTheme();

            base.OnAppearing();
        }
    }
}
