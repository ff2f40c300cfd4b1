/*
 * Builds a compiled-XAML page and binds it to its own new GroupMembersSelectViewModel instance.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupMembersSelectPage : ContentPage
    {
        public GroupMembersSelectPage()
        {
            this.InitializeComponent();

            _vm = new GroupMembersSelectViewModel();
            // XAML bindings on this page resolve against this view model.
            this.BindingContext = _vm;
        }

        GroupMembersSelectViewModel _vm;
    }
}
