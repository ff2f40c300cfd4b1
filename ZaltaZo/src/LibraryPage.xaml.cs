/*
 * Builds its own view model as binding context, shows a three-column grid on wide windows, and
 * hands selection changes to the view model's command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LibraryPage : ContentPage
    {
        private LibraryViewModel _vm;

        public LibraryPage()
        {
            InitializeComponent();
            _vm = new LibraryViewModel();
            BindingContext = _vm;
            
            // Width is read only at construction, so later resizes keep the chosen layout.
            if (AppShellViewModel.WidthWindow > 600)
            {
                collectionView.ItemsLayout= new GridItemsLayout(3, ItemsLayoutOrientation.Vertical);
            }
        }

        private void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The command gets the CollectionView (sender), not e.CurrentSelection.
            if (_vm != null)
                _vm.ItemSelectedCommand.Execute(sender);
        }
    }
}
