/*
 * Code-behind for a tabbed group page. It builds a view model, hands its sub-models to named child
 * views, and swaps the toolbar items to match the active tab. The toolbar items are created once
 * in the constructor, and the tab handler chooses among them by `_vm.PositionNow`. Event
 * subscriptions are added on first appearance and are removed only through `UnsubcribedEvents`.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupDialog2Page : ContentPage
    {
        private GroupDialog2ViewModel _vm;
        private ToolbarItem _toolbarPlusItem;
        private ToolbarItem _toolOpGroup;
        private ToolbarItem _toolOpFolders;
        /// <summary>
        /// Set once the handlers are attached, so repeated `OnAppearing` calls do not subscribe
        /// them twice. `UnsubcribedEvents` leaves it true.
        /// </summary>
        bool _isInitEvents = false;

        public GroupDialog2Page()
        {
            try
            {
                AppShellRoutes.SetGroupDialog2Theme();
                InitializeComponent();

                _vm = new GroupDialog2ViewModel();
                BindingContext = _vm;

                messages.BindingContext = _vm.Messages;
                members.BindingContext = _vm.Members;
                folders.BindingContext = _vm.Folders;
                profileinfo.BindingContext = _vm.Profile;

                // Must run after `_vm` is assigned, because it reads `_vm.Folders` and
                // `_vm.EditGroupCommand`.
                SetInterfaceCanEdit();
          
                _toolOpGroup = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Primary
                };
                _toolOpGroup.IconImageSource = new FontImageSource()
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1D8",
                    Size = 26
                };
                _toolOpGroup.Command = GroupNewViewModel.OpGeneralGroupCommand;
                // The parameter is the group object held by the view model at construction time.
                _toolOpGroup.CommandParameter = _vm.Group;

                // Calls the tab handler directly with null arguments to fill the toolbar for the
                // starting tab. The handler reads only `PositionNow`, so the nulls are harmless.
                // This must come after every toolbar item above has been built.
                _vm_TabChangedEvent(null, null);
            }
            catch (Exception)
            {
                // Any failure during construction shows a generic error with code "8", and the
                // page keeps whatever was set up before the failure. `_vm` may then be null.
                DialogService.MessageSimple(
                    ZaltaZo.Resx.AppResources.ErrorTitle,
                    String.Format(ZaltaZo.Resx.AppResources.ErrorMessage, "8"));
            }

        }
        private void SetInterfaceCanEdit()
        {
            _toolOpFolders = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Primary
            };
            _toolOpFolders.IconImageSource = new FontImageSource()
            {
                FontFamily = "MaterialCommunityIcons",
                Glyph = "\uF1D8",
                Size = 26
            };
            _toolOpFolders.Command = _vm.Folders.FolderOptionsCommand;

            _toolbarPlusItem = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Primary
            };
            _toolbarPlusItem.IconImageSource = new FontImageSource()
            {
                FontFamily = "MaterialCommunityIcons",
                Glyph = "\uF415",
                Size = 26
            };
            _toolbarPlusItem.Command = _vm.EditGroupCommand;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetGroupDialog2Theme();
            // The null checks skip subscription when construction failed before the view model or
            // its `Messages` existed.
            if (!_isInitEvents && _vm != null && _vm.Messages != null)
            {
                _vm.Messages.MessageAdded += Messages_MessageAdded;
                _vm.TabChangedEvent += _vm_TabChangedEvent;
                _vm.Messages.TabChangedEvent += GroupInfo_TabChangedEvent;
                _isInitEvents = true;
            }
        }

        private void GroupInfo_TabChangedEvent(object sender, EventArgs e)
        {
            // `sender` carries the tab index as a boxed int. Any other type makes the cast throw.
            _vm.ChangeView((int)sender);
        }

        private void _vm_TabChangedEvent(object sender, EventArgs e)
        {
            // Tab 0 and any unlisted index, such as 2, show no toolbar items. Tab 1 shows the
            // group options item. Tab 3 shows the edit and folder options items.
            switch (_vm.PositionNow)
            {
                case 0:
                    ToolbarItems.Clear();
                    break;
                case 1:
                    ToolbarItems.Clear();
                    ToolbarItems.Add(_toolOpGroup);
                    break;
                case 3:
                    ToolbarItems.Clear();
                    if (_toolbarPlusItem != null)
                    {
                        ToolbarItems.Add(_toolbarPlusItem);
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

        private void Messages_MessageAdded(object sender, EventArgs e)
        {
            // `sender` carries the index of the new message, so the list scrolls to show it.
            messages.GoToPosition((int)sender);
        }

        public void UnsubcribedEvents()
        {
            // Detaches the three handlers added in `OnAppearing`. It does nothing if they were
            // never attached.
            if (_isInitEvents && _vm != null)
            {
                _vm.Messages.MessageAdded -= Messages_MessageAdded;
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
                _vm.Messages.TabChangedEvent -= GroupInfo_TabChangedEvent;
            }
        }
    }
}
