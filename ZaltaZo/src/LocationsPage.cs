/*
 * Creates a view model as the page's binding context, passes collection selection changes to its
 * item-selected command, and keeps its visibility flag in step with the page being shown.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationsPage : ContentPage
    {
        LocationsViewModel _vm;

        public LocationsPage()
        {
            InitializeComponent();
            _vm = new LocationsViewModel();
            this.BindingContext = _vm;
        }

        void collectionView_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            // The command receives the sender, which is the collection view, rather than the
            // selection event arguments.
            if (_vm != null)
                _vm.ItemSelectedCommand.Execute(sender);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set true here and reset to false in OnDisappearing.
            if (_vm != null)
                _vm.IsVisibleViewModel = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_vm != null)
                _vm.IsVisibleViewModel = false;
        }
    }
}
