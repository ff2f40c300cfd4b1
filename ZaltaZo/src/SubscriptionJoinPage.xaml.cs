/*
 * Binds the page to a new SubscriptionJoinViewModel and, on iOS only, brings the list back to
 * where the user was when they return. While the page is shown, the Scrolled handler records the
 * last visible item index. A selection copies that index into _selectLastItem, and the next
 * OnAppearing scrolls to the group just before it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionJoinPage : ContentPage
    {
        private SubscriptionJoinViewModel _vm;
        /// <summary>
        /// Starts at -1 until the first scroll reports an index.
        /// </summary>
        private int _lastItem = -1;
        /// <summary>
        /// Stays -1 until an item is selected, and OnAppearing skips restoring while it is
        /// negative.
        /// </summary>
        private int _selectLastItem = -1;
        public SubscriptionJoinPage()
        {
            AppShellRoutes.SetChannelTheme();
            InitializeComponent();
            _vm = new SubscriptionJoinViewModel();
            this.BindingContext = _vm;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Detaching here pairs with the attach in OnAppearing, so the handler stays
                // attached only once.
                this.collectionView.Scrolled -= this.collectionView_Scrolled;
            }
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
            AppShellRoutes.SetChannelTheme();

            if (Device.RuntimePlatform == Device.iOS)
            {
                this.collectionView.Scrolled += this.collectionView_Scrolled;
            }
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (_selectLastItem >= 0 )
                    {
                        var lastGroup = (Group)null;
                        // For example, with _selectLastItem at 5 the page scrolls to Groups[4];
                        // any exception from this lookup is swallowed by the empty catch.
                        lastGroup = _vm.Groups[_selectLastItem-1];
                        if (lastGroup != null)
                            Device.StartTimer(TimeSpan.FromSeconds(0.10D), () => {
                                this.collectionView.ScrollTo(lastGroup, null, position: ScrollToPosition.MakeVisible, animate: true);
                                _lastItem = _selectLastItem;
                                return false;
                            });
                    }                   
                }
            }
            catch (Exception)
            {

            } 
        }

        void collectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            _lastItem = e.LastVisibleItemIndex;
        }

        private void collectionView_SelectionChanged(System.Object sender, SelectionChangedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.ItemSelectedCommand.Execute(sender);
                if (this.collectionView.SelectedItem != null)
                {                  
                    // Only a non-null selection saves the index, so clearing the selection keeps
                    // the earlier position.
                    _selectLastItem = _lastItem;
                }

            }
        }
    }
}
