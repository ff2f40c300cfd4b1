/*
 * Creates its own ProfilesViewModel as binding context, and keeps that view model's
 * IsVisibleViewModel flag true while the page is shown and false once it disappears.
 */
namespace ZaltaZo
{
    public partial class ProfilesPage
    {
        public ProfilesViewModel _vm;

        public ProfilesPage()
        {
            InitializeComponent();

            _vm = new ProfilesViewModel();
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.IsVisibleViewModel = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The flag is reset here so it stays true only between appearing and disappearing.
            _vm.IsVisibleViewModel = false;
        }
    }
}
