/*
 * Displays one group in a Xamarin.Forms page with tabbed views for messages, group info, members
 * and folders, each bound to its own part of a GroupViewModel. SetInterfaceCanEdit builds toolbar
 * items from the group's flags and the user's edit rights, and _vm_TabChangedEvent chooses which
 * of them to show for the view model's current PositionNow. View-model events are hooked once, on
 * first appearance, and are detached only through UnsubcribedEvents. Role changes arrive through
 * MessagingCenter and can rebuild the toolbar when edit rights change.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupPage : ContentPage
    {
        /// <summary>
        /// Source for every binding and handler on the page; it stays null if the constructor
        /// throws before it is assigned.
        /// </summary>
        GroupViewModel _vm;
        /// <summary>
        /// Cached toolbar items; a null item is never added, so null means hidden under the current
        /// permissions.
        /// </summary>
        ToolbarItem _toolbarItem;
        ToolbarItem _toolbarPlusItem;
        ToolbarItem _toolOpGroup;
        ToolbarItem _toolOpFolders;
        /// <summary>
        /// Stops a second subscription, because OnAppearing runs every time the page is shown.
        /// </summary>
        bool _isInitEvents;

        public GroupPage()
        {
            // Any exception during setup, including one from InitializeComponent, is turned into a
            // generic error dialog formatted with "8", so the page may be only partly initialised.
            try
            {
                AppShellRoutes.SetGroupTheme();
                InitializeComponent();
                _vm = new GroupViewModel();
                BindingContext = _vm;
                // Each child view gets its own slice of the view model as its binding context, so
                // its XAML bindings resolve against that object rather than the page's.
                messages.BindingContext = _vm.Messages;
                groupInfo1.BindingContext = _vm.GroupInfo.Params;
                groupInfo2.BindingContext = _vm.GroupInfo;
                members.BindingContext = _vm.MembersGroup;
                folders.BindingContext = _vm.Folders;
                // Must follow the _vm assignment, since it reads CanEdit, Group and Folders.
                SetInterfaceCanEdit();
                MessagingCenter.Subscribe<object, (string, string, string)>(this, "GMChangeAdmin", ChangeAdmin);
                // Fills the toolbar for the starting tab; the TabChangedEvent handler is not
                // attached until OnAppearing.
                _vm_TabChangedEvent(null, null);
            }
            catch (Exception)
            {
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "8"));
            }
        }

        /// <summary>
        /// The edit item exists only when CanEdit is true. The plus item is dropped for a group
        /// deleted from the server, or when OnlyAdminCanWrite or MembershipListIsPrivate is set and
        /// the user cannot edit. For example, OnlyAdminCanWrite true with CanEdit false gives null.
        /// Both options items are always built.
        /// </summary>
        void SetInterfaceCanEdit()
        {
            if (_vm.CanEdit)
            {
                _toolbarItem = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Primary,
                    IconImageSource = new FontImageSource()
                    {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "喇",
                        Size = 28
                    },
                    Command = _vm.EditGroupCommand
                };
            }
            else _toolbarItem = null;

            if (_vm.Group.IsDeletedFromServer) _toolbarPlusItem = null;
            else if ((_vm.Group.OnlyAdminCanWrite || _vm.Group.MembershipListIsPrivate) && !_vm.CanEdit)
            {
                _toolbarPlusItem = null;
            }
            else
            {
                _toolbarPlusItem = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Primary,
                    IconImageSource = new FontImageSource()
                    {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "\uF415",
                        Size = 26
                    },
                    Command = _vm.EditGroupCommand
                };
            }

            _toolOpFolders = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = new FontImageSource()
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1D8",
                    Size = 26
                },
                Command = _vm.Folders.FolderOptionsCommand
            };

            // Uses a static command and passes the group itself as its parameter.
            _toolOpGroup = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = new FontImageSource()
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1D8",
                    Size = 26
                },
                Command = GroupNewViewModel.OpGeneralGroupCommand,
                CommandParameter = _vm.Group
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetGroupTheme();
            // If Messages is still null, the hookup is retried on the next appearance.
            if (!_isInitEvents && _vm != null && _vm.Messages != null)
            {
                _vm.Messages.MessageAdded += Messages_MessageAdded;
                _vm.TabChangedEvent += _vm_TabChangedEvent;
                _vm.Messages.TabChangedEvent += GroupInfo_TabChangedEvent;
                // Params events are hooked only when Params exists, and UnsubcribedEvents checks
                // the same condition.
                if (_vm.GroupInfo.Params != null)
                {
                    _vm.GroupInfo.Params.TabChangedEvent += GroupInfo_TabChangedEvent;
                    _vm.GroupInfo.Params.NameGroupChangedEvent += Params_NameGroupChangedEvent;
                }
                _isInitEvents = true;
            }

            // Each time the page reappears with the folders view visible, that view scrolls to its
            // last position.
            if (_vm.Folders != null && _vm.Folders.IsVisibleViewModel)
            {
                folders.GoToPositionLast();
            }
        }
        /// <summary>
        /// Nothing in this class calls it. _isInitEvents stays true afterwards, so a later
        /// OnAppearing will not subscribe again.
        /// </summary>
        public void UnsubcribedEvents()
        {
            if (_isInitEvents && _vm != null)
            {
                _vm.Messages.MessageAdded -= Messages_MessageAdded;
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
                _vm.Messages.TabChangedEvent -= GroupInfo_TabChangedEvent;
                if (_vm.GroupInfo.Params != null)
                {
                    _vm.GroupInfo.Params.TabChangedEvent -= GroupInfo_TabChangedEvent;
                    _vm.GroupInfo.Params.NameGroupChangedEvent -= Params_NameGroupChangedEvent;
                }
            }
        }
        private void Params_NameGroupChangedEvent(object sender, EventArgs e)
        {
            _vm.SetTitle();
        }
        /// <summary>
        /// The sender is the boxed tab index; any other type makes the cast throw.
        /// </summary>
        void GroupInfo_TabChangedEvent(object sender, EventArgs e)
        {
            _vm.ChangeView((int)sender);
        }
        /// <summary>
        /// Ignores its arguments and reads PositionNow. Each branch clears the toolbar first, so
        /// items from the previous tab never remain. The members tab shows the edit item only for
        /// groups that are not personal.
        /// </summary>
        void _vm_TabChangedEvent(object sender, EventArgs e)
        {
            switch (_vm.PositionNow)
            {
                case (int)PositionsPage.ShowMessages:
                    ToolbarItems.Clear();
                    break;
                case (int)PositionsPage.ShowEditInfo:
                    ToolbarItems.Clear();
                    if (_toolbarItem != null) ToolbarItems.Add(_toolbarItem);
                    if (_toolOpGroup != null) ToolbarItems.Add(_toolOpGroup);
                    break;
                case (int)PositionsPage.ShowMembers:
                    ToolbarItems.Clear();
                    if (_toolbarItem != null && _vm.Group != null && (!_vm.Group.IsPersonalGroup)) ToolbarItems.Add(_toolbarItem);
                    break;
                case (int)PositionsPage.ShowFolders:
                    ToolbarItems.Clear();
                    if (_toolbarPlusItem != null) ToolbarItems.Add(_toolbarPlusItem);
                    if (_toolOpFolders != null) ToolbarItems.Add(_toolOpFolders);
                    break;
                default:
                    ToolbarItems.Clear();
                    break;
            }
        }
        /// <summary>
        /// The sender carries the index that the message list scrolls to.
        /// </summary>
        private void Messages_MessageAdded(object sender, EventArgs e)
        {
            messages.GoToPosition((int)sender);
        }


        public void ChangeAdmin(object sender, (string, string, string) change)
        {
            // Runs on the main thread because it changes bound members and toolbar items.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!_vm.MembersGroup.ChangeRol(change.Item1, change.Item2, change.Item3, true)) return;

                // Edit rights are compared before and after re-evaluation, so the toolbar is
                // rebuilt and re-selected only when they actually change.
                bool before = _vm.CanEdit; 
                _vm.CanEditEvaluate();
                if(before != _vm.CanEdit)
                {
                    SetInterfaceCanEdit();
                    _vm_TabChangedEvent(null, null);
                    if (_vm.Group.OnlyAdminCanWrite) _vm.Group.SetNotifyIsMessageEnabled();
                }
            });
        }

    }
}
