/*
 * Creates one view model per page, binds the page to it and the subscriptions element to its
 * Inbox, and keeps an Inbox flag set only while the page is on screen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionsPage : ContentPage
    {
        private SubscriptionsViewModel _vm;

        public SubscriptionsPage()
        {
            InitializeComponent();
            _vm = new SubscriptionsViewModel();
            BindingContext = _vm;
            // Overrides the inherited context so this element's bindings resolve against Inbox.
            subscriptions.BindingContext = _vm.Inbox;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_vm != null)
            {
                _vm.Inbox.IsVisibleGroupsViewModel = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_vm != null)
            {
                _vm.Inbox.IsVisibleGroupsViewModel = false;
            }
        }
    }
}
