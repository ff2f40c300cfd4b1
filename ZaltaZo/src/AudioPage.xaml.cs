/*
 * Binds the page to a ContentViewModel created from FolderItemEnum.GetFolderItemAudioId(), and its
 * close handler navigates back through Shell.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioPage : ContentPage
    {
        ContentViewModel _vm;
		public AudioPage ()
		{
			InitializeComponent ();

			_vm = new ContentViewModel(FolderItemEnum.GetFolderItemAudioId());
			BindingContext = _vm;
		}

        private async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            // In Shell routing, ".." goes back to the previous page.
            await Shell.Current.GoToAsync("..");
        }
    }
}
