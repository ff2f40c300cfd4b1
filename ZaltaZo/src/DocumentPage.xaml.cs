/*
 * Builds a view model from the document folder item's id and binds the page to it, navigates back
 * one level on close, and opens that view model's ImageToSend in a document viewer when text is
 * tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentPage : ContentPage
    {
        ContentViewModel _vm;
        public DocumentPage()
        {
            InitializeComponent();

            _vm = new ContentViewModel(FolderItemEnum.GetFolderItemDocumentId());
            BindingContext = _vm;
        }

        async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            // In Shell routing, ".." is the relative route that pops back to the previous page.
            await Shell.Current.GoToAsync("..");
        }

        async void TextTappedLabel(object sender, EventArgs e)
        {
            try
            {
                await MessageActionsViewModel.OpenDocument(_vm.ImageToSend, "DocViewer");
            }
            catch (Exception)
            {
            }
        }
    }
}
