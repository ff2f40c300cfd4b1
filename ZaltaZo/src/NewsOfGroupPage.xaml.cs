/*
 * Code-behind for a page bound to a GroupFoldersViewModel built from the second value of
 * AppShellViewModel.GetGroup(), shown under the channel theme. Appearing and disappearing switch
 * the view model's IsVisibleViewModel flag.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsOfGroupPage : ContentPage
    {
        GroupFoldersViewModel _vm;
        public NewsOfGroupPage()
        {
            // The theme is applied before InitializeComponent and again in OnAppearing, so it is
            // in place while the XAML loads and is restored whenever the page returns.
            AppShellRoutes.SetChannelTheme();
            InitializeComponent();

            _vm = new GroupFoldersViewModel(true, AppShellViewModel.GetGroup().Item2);

            BindingContext = _vm;

            // The toolbar item is added only when GetParameterBool returns true; otherwise this
            // page offers no toolbar entry for NewFolderCommand.
            if (AppShellViewModel.GetParameterBool())
            {
                var item = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Secondary,
                    IconImageSource = new FontImageSource { FontFamily = "MaterialCommunityIcons", Glyph = $"{(char)0xF415}", Size = 26 },
                    Command = _vm.NewFolderCommand,
                };

                ToolbarItems.Add(item);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetChannelTheme();
            _vm.IsVisibleViewModel = true;
            news.GoToPositionLast();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.IsVisibleViewModel = false;
        }
    }
}
