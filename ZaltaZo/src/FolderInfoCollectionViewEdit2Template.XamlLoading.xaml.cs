/*
 * Loads the view's layout from XAML at runtime and fills the named element fields, then binds the
 * item list to view-model properties; loading must run first because the binding step uses
 * listItems.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	public partial class FolderInfoCollectionViewEdit2Template : ContentView
	{
		void __InitComponentRuntime()
		{
			this.LoadFromXaml(typeof(FolderInfoCollectionViewEdit2Template));
			root = this.FindByName<ContentView>("root");
			gridMain = this.FindByName<Grid>("gridMain");
			listItems = this.FindByName<CollectionView>("listItems");
		}

		void ApplyListBindings()
		{
			listItems.SetBinding(ItemsView.ItemsSourceProperty, nameof(FolderEditionViewModel.ItemsList));
			listItems.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, nameof(FolderEditionViewModel.ItemSelectedCommand));
			// TwoWay lets a user's selection write back to SelectedItem on the binding context.
			listItems.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(FolderEditionViewModel.SelectedItem), BindingMode.TwoWay);
		}
	}
}
