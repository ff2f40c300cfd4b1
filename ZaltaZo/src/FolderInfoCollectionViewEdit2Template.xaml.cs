/*
 * Code-behind for a folder-edit item list view that picks its column layout from the window width
 * and intercepts drops onto the list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderInfoCollectionViewEdit2Template : ContentView
    {
        FolderEditionViewModel _vm;
        public FolderInfoCollectionViewEdit2Template()
        {
            InitializeComponent();

            // The width is read once, at construction, so a resize later does not change the
            // layout; at 600 or below the layout from the XAML stays.
            if(AppShellViewModel.WidthWindow > 600)
                listItems.ItemsLayout = new GridItemsLayout(3,ItemsLayoutOrientation.Vertical);

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The `as` cast leaves _vm null when the context is any other type.
            _vm = this.BindingContext as FolderEditionViewModel;
        }

        private void DragGestureRecognizer_DragStarting_Collection(object sender, DragStartingEventArgs e)
        {

        }

        private void DropGestureRecognizer_Drop_Collection(object sender, DropEventArgs e)
        {
            // Marking the drop handled stops Xamarin.Forms from running its default drop behavior
            // on the target.
            e.Handled = true;
        }
    }
}
