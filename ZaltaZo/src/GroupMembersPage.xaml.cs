/*
 * Builds the page from its compiled XAML, then gives it a new view model as its binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupMembersPage : ContentPage
    {
        private GroupMembersViewModel _vm;

        public GroupMembersPage()
        {
            InitializeComponent();

            _vm = new GroupMembersViewModel();
            // Until this runs, the XAML bindings have no source; they then resolve against this
            // view model.
            BindingContext = _vm;
        }
    }
}
