/*
 * Code-behind for a folder-editing view that passes tapped FolderItem rows to its view model and
 * toggles amount controls. Handlers take the view model from the view's BindingContext and the
 * item from the sender's BindingContext, so both must be set.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo {
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\Templates\\Folder\\FolderInfoCollectionViewEdit2Template.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FolderInfoCollectionViewEdit2Template : ContentView {
        
    }
}

namespace ZaltaZo
{
    public partial class FolderInfoCollectionViewEdit2Template : ContentView
    {
        public FolderInfoCollectionViewEdit2Template()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            ViewModelFolderInfoCollectionViewEdit vm = (ViewModelFolderInfoCollectionViewEdit)BindingContext;
            Button btn = sender as Button;

            if (btn.BindingContext is FolderItem fruit)
            {
                // Re-binds the list to whatever SwitchItemFromList returns, then reselects the
                // tapped item so it stays highlighted.
                FolderListView.ItemsSource = vm.SwitchItemFromList(fruit);
                FolderListView.SelectedItem = fruit;
            }
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var btn = sender as CheckBox;
            ViewModelFolderInfoCollectionViewEdit vm = (ViewModelFolderInfoCollectionViewEdit)BindingContext;

            if (btn.BindingContext is FolderItem fruit)
            {
                // Runs on every change, checked or unchecked; either way the item goes to
                // AddToReductionList.
                vm.AddToReductionList(fruit);
            }
        }

        private void HideAmountButton_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            FolderItem item = btn.BindingContext as FolderItem;
            // Restores the stored "AmountOption" preference (0 if none is saved) and resets the
            // picker to its first entry.
            item.AmountOption = Preferences.Get("AmountOption", 0);
            HideAmountButton.IsVisible = false;
            ShowAmountButton.IsVisible = true;
            MultipleOption.SelectedIndex = 0;
        }

        private void ShowAmountButton_Clicked(object sender, EventArgs e)
        {
            // Only swaps button visibility; the item and picker are left untouched.
            HideAmountButton.IsVisible = true;
            ShowAmountButton.IsVisible = false;
        }
    }


}
