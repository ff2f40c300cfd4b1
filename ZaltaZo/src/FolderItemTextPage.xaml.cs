/*
 * Creates the XAML-declared controls, then makes a new FolderItemTextViewModel, kept in _vm, their
 * binding source.
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public partial class FolderItemTextPage : ContentPage
    {
        FolderItemTextViewModel _vm;

        public FolderItemTextPage()
        {
            this.InitializeComponent();

            _vm = new FolderItemTextViewModel();
            this.BindingContext = _vm;
        }
    }
}
