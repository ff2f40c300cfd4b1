/*
 * Shows a profile page whose toolbar changes with the view model's current tab. The constructor
 * builds every toolbar item, wires each to a view model command, then fills the toolbar once for
 * the starting tab. After that, OnAppearing subscribes to the view model's tab-change event so
 * each later switch rebuilds the toolbar. The theme in effect when the page was created is
 * restored when the page disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        ProfileViewModel _vm;
        ToolbarItem _toolBarItem;
        ToolbarItem _toolBarPlusItem;
        ToolbarItem _toolOpProfile;
        ToolbarItem _toolOpFolders;
        bool _isInitEvents;

        /// <summary>
        /// Field initializers run before the constructor body, so this holds the theme from before
        /// the SetGeneralTheme call below.
        /// </summary>
        string _themeOriginal = AppShellRoutes.ThemeNow;

        public ProfilePage()
        {
            AppShellRoutes.SetGeneralTheme();
            InitializeComponent();

            _vm = new ProfileViewModel();
            BindingContext = _vm;

            // The folders view gets the nested folder view model rather than the page's own view
            // model.
            folders.BindingContext = _vm.Folders;

            _toolOpProfile = new ToolbarItem();
            _toolOpProfile.Order = ToolbarItemOrder.Primary;
            _toolOpProfile.IconImageSource = new FontImageSource
            {
                FontFamily = "MaterialCommunityIcons",
                Glyph = "\uF1D8",
                Size = 26
            };
            _toolOpProfile.Command = _vm.OpProfileCommand;


            _toolBarItem = new ToolbarItem();
            _toolBarItem.Order = ToolbarItemOrder.Primary;
            _toolBarItem.IconImageSource = new FontImageSource
            {
                FontFamily = "MaterialCommunityIcons",
                Glyph = "喇",
                Size = 28
            };
            _toolBarItem.Command = _vm.EditProfileCommand;

            // The folder toolbar items exist only when the profile is editable; otherwise both
            // fields stay null and tab 1 gets an empty toolbar.
            if(_vm.CanEdit)
            {
                _toolOpFolders = new ToolbarItem();
                _toolOpFolders.Order = ToolbarItemOrder.Primary;
                _toolOpFolders.IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1D8",
                    Size = 26
                };
                _toolOpFolders.Command = _vm.Folders.FolderOptionsCommand;


                _toolBarPlusItem = new ToolbarItem();
                _toolBarPlusItem.Order = ToolbarItemOrder.Primary;
                _toolBarPlusItem.IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF415",
                    Size = 26
                };
                _toolBarPlusItem.Command = _vm.EditProfileCommand;
                ToolbarItems.Add(_toolBarPlusItem);
            }


            _vm.SubcribedEvents();
            // The event handler is only attached in OnAppearing, so it is called directly here to
            // build the toolbar for the starting PositionNow, replacing anything added above.
            _vm_TabChangedEvent(null, null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppShellRoutes.SetGeneralTheme();

            // OnAppearing can run many times, and the flag keeps the handler from being attached
            // more than once.
            if(!_isInitEvents)
            {
                _vm.TabChangedEvent += _vm_TabChangedEvent;
                _isInitEvents = true;
            }
        }
        public void UnsubcribedEvents()
        {
            // Removes the handler only if OnAppearing attached it.
            if (_isInitEvents && _vm != null)
            {
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
            }
        }
        /// <summary>
        /// Clears the toolbar and refills it for the tab: 0 gets the edit and profile-options
        /// items, 1 gets the plus and folder-options items when they exist, and any other position
        /// leaves it empty.
        /// </summary>
        void _vm_TabChangedEvent(object sender, EventArgs e)
        {
            switch(_vm.PositionNow)
            {
                case 0:
                    ToolbarItems.Clear();
                    if (_toolBarItem != null)
                    {
                        ToolbarItems.Add(_toolBarItem);
                    }
                    ToolbarItems.Add(_toolOpProfile);
                    break;
                case 1:
                    ToolbarItems.Clear();
                    if (_toolBarPlusItem != null)
                    {
                        ToolbarItems.Add(_toolBarPlusItem);
                    }
                    if (_toolOpFolders != null)
                    {
                        ToolbarItems.Add(_toolOpFolders);
                    }
                    break;
                default:
                    ToolbarItems.Clear();
                    break;
            }
            
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AppShellRoutes.SetThisTheme(_themeOriginal);
        }
    }
}
