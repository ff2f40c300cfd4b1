/*
 * Code-behind for a page bound to a GroupFoldersViewModel keyed by the current user's KeyUser,
 * with a secondary toolbar item running the view model's NewFolderCommand. OnAppearing and
 * OnDisappearing switch the view model's IsVisibleViewModel flag on and off, so it follows whether
 * the page is on screen.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsMyPage : ContentPage
    {
        GroupFoldersViewModel _vm;
        ToolbarItem _toolbarItemPlus;

        public NewsMyPage()
        {
            InitializeComponent();

            // The current user is read once, at construction, so this page instance keeps that
            // KeyUser for its whole life.
            _vm = new GroupFoldersViewModel(true, AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser);

            BindingContext = _vm;

            _toolbarItemPlus = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Secondary,
                IconImageSource = new FontImageSource { FontFamily = "MaterialCommunityIcons", Glyph = $"{(char)0xF415}", Size = 26 },
                Command = _vm.NewFolderCommand,
            };

            ToolbarItems.Add(_toolbarItemPlus);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetGeneralTheme();
            _vm.IsVisibleViewModel = true;
            // Runs on every appearance, not only the first, so news is repositioned each time the
            // page is shown again.
            news.GoToPositionLast();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.IsVisibleViewModel = false;
        }
    }
}
