/*
 * Code-behind for a page bound to a GroupFoldersViewModel created with String.Empty in place of a
 * user or group key, with a secondary toolbar item wired to NewFolderCommand. Appearing sets the
 * general theme, raises IsVisibleViewModel and calls news.GoToPositionLast; disappearing clears
 * the flag.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage
    {
        GroupFoldersViewModel _vm;
        ToolbarItem _toolbarItemPlus;

        public NewsPage()
        {
            InitializeComponent();

            _vm = new GroupFoldersViewModel(true, String.Empty);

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
            // Set true on every appearance and back to false in OnDisappearing, so it is true only
            // while this page is shown.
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
