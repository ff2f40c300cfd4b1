/*
 * Builds a page bound to a new ContactSelectViewModel and, when that view model allows adding
 * contacts, puts one toolbar icon on it that runs the view model's new-contact command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotification;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactSelectPage : ContentPage
    {
        public ContactSelectViewModel _vm;

        public ContactSelectPage()
        {
            InitializeComponent();

            _vm = new ContactSelectViewModel();
            this.BindingContext = _vm;
            // CanAddContacts is read only once here, so a later change to it neither adds nor
            // removes the button.
            SetInterfaceCanEdit();
        }

        private void SetInterfaceCanEdit()
        {
            if (_vm.CanAddContacts)
            {
                var toolbarItem = new ToolbarItem();
                toolbarItem.Order = ToolbarItemOrder.Primary;
                toolbarItem.IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF415",
                    Size = 26,
                    Color = ResourceHelper.FindResource<Color>("NavigationBarTextColor")
                };
                toolbarItem.Command = _vm.NewContactCommand;
                this.ToolbarItems.Add(toolbarItem);
            }
        }
    }    
}
