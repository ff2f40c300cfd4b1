/*
 * Hosts a group or channel view in which messages, group info, members and folders each bind to
 * their own part of one GroupViewModel. The constructor prebuilds toolbar items according to the
 * user's edit rights and the group's flags. It then fills the toolbar for the view model's current
 * position. Whenever that position changes, _vm_TabChangedEvent swaps in the toolbar set that
 * belongs to it. View model events are attached once, on the first OnAppearing, and detached by
 * UnsubcribedEvents. The channel theme is applied while the page shows, and the earlier theme is
 * restored when it disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZaltaZo.Resx;
using ZaltaZo;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and shared by every handler. Most members use it without a
        /// null check, so they assume the constructor succeeded.
        /// </summary>
        GroupViewModel _vm;
        /// <summary>
        /// Toolbar items are built once and kept in fields so that tab switches only re-add
        /// existing instances. A null field means that item is withheld for this user or group.
        /// </summary>
        ToolbarItem _toolbarItem;
        ToolbarItem _toolbarPlusItem;
        ToolbarItem _toolOpGroup;
        ToolbarItem _toolOpFolders;
        ToolbarItem _toolOpEvents;
        ToolbarItem _toolOpPub;

        public SubscriptionPage()
        {
            // Any failure during setup is caught and shown as a generic error dialog, so the page
            // still opens in a partial state rather than crashing.
            try
            {
                AppShellRoutes.SetChannelTheme();
                InitializeComponent();
                _vm = new GroupViewModel();
                this.BindingContext = _vm;
                // Each subview binds to its own sub view model, not to the page-level context set
                // above.
                this.messages.BindingContext = this._vm.Messages;
                this.groupInfo1.BindingContext = this._vm.GroupInfo.Params;
                this.groupInfo2.BindingContext = this._vm.GroupInfo;
                this.members.BindingContext = this._vm.MembersSubscription;
                this.folders.BindingContext = this._vm.Folders;

                SetInterfaceCanEdit();
                // Messages sent under "GMChangeAdmin" carry a (group, old, news) tuple and are
                // routed to ChangeAdmin. The subscription is keyed on this page instance.
                MessagingCenter.Subscribe <object, (string group, string old, string news)>(this, "GMChangeAdmin", ChangeAdmin);
                // Runs the tab handler by hand before any event is wired, so the toolbar matches
                // the initial PositionNow.
                _vm_TabChangedEvent(null, null);
            }
            catch (Exception)
            {
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "8"));
            }
        }
        private bool _isInitEvents = false;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the theme in effect
        /// before SetChannelTheme switches it.
        /// </summary>
        private string _themeOriginal = AppShellRoutes.ThemeNow;

        private void SetInterfaceCanEdit()
        {
            if (_vm.CanEdit)
            {
                _toolbarItem = new ToolbarItem();
                _toolbarItem.Order = ToolbarItemOrder.Primary;
                _toolbarItem.IconImageSource = new FontImageSource()
                                    { FontFamily = "MaterialCommunityIcons", Glyph = "喇", Size = 28 };
                _toolbarItem.Command = _vm.EditGroupCommand;
            }
            else _toolbarItem = null;

            // The add item is withheld in two cases: for a server-deleted group, or for a
            // restricted group when the user cannot edit. For example, with OnlyAdminCanWrite true
            // and CanEdit false it stays null, but with CanEdit true it is created.
            if (_vm.Group.IsDeletedFromServer) _toolbarPlusItem = null;
            else
            {
                if ((_vm.Group.OnlyAdminCanWrite || _vm.Group.MembershipListIsPrivate) && !_vm.CanEdit)
                    _toolbarPlusItem = null;
                else
                {
                    _toolbarPlusItem = new ToolbarItem();
                    _toolbarPlusItem.Order = ToolbarItemOrder.Primary;
                    _toolbarPlusItem.IconImageSource = new FontImageSource()
                                        { FontFamily = "MaterialCommunityIcons", Glyph = "\uF415", Size = 26 };
                    _toolbarPlusItem.Command = _vm.EditGroupCommand;
                }
            }

            // The folder, group, events and publication options items are created unconditionally,
            // so their null checks in the tab handler only matter if setup failed earlier.
            _toolOpFolders = new ToolbarItem();
            _toolOpFolders.Order = ToolbarItemOrder.Primary;
            _toolOpFolders.IconImageSource = new FontImageSource()
            { FontFamily = "MaterialCommunityIcons", Glyph = "\uF1D8", Size = 26 };
            _toolOpFolders.Command = _vm.Folders.FolderOptionsCommand;


            _toolOpGroup = new ToolbarItem();
            _toolOpGroup.Order = ToolbarItemOrder.Primary;
            _toolOpGroup.IconImageSource = new FontImageSource()
                                    { FontFamily = "MaterialCommunityIcons", Glyph = "\uF1D8", Size = 26 };
            _toolOpGroup.Command = GroupNewViewModel.OpGeneralGroupCommand;
            // The static group command receives the current group through CommandParameter, since
            // it has no view model instance of its own.
            _toolOpGroup.CommandParameter = _vm.Group;


            _toolOpEvents = new ToolbarItem();
            _toolOpEvents.Order = ToolbarItemOrder.Primary;
            _toolOpEvents.IconImageSource = new FontImageSource()
                                    { FontFamily = "PelicanFonts", Glyph = PelicanFonts.CalendarStar, Size = 22 };
            _toolOpEvents.Command = _vm.ViewEventsCommand;

            _toolOpPub = new ToolbarItem();
            _toolOpPub.Order = ToolbarItemOrder.Primary;
            _toolOpPub.IconImageSource = new FontImageSource()
                                    { FontFamily = "MaterialCommunityIcons", Glyph = "\uF2C1", Size = 24 };
            _toolOpPub.Command = _vm.ViewPubCommand;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetChannelTheme();
            // The flag prevents duplicate handler subscriptions, because OnAppearing fires every
            // time the page is shown again.
            if (!_isInitEvents && this._vm != null)
            {
                this._vm.Messages.MessageAdded += Messages_MessageAdded;
                _vm.TabChangedEvent += _vm_TabChangedEvent;
                if (this._vm.GroupInfo.Params != null)
                {
                    _vm.GroupInfo.Params.TabChangedEvent += GroupInfo_TabChangedEvent;
                    _vm.GroupInfo.Params.NameGroupChangedEvent += Params_NameGroupChangedEvent;
                }
                _isInitEvents = true;
            }
            // Re-scrolls the folder list to its last position whenever the page reappears with
            // folders visible.
            if (_vm.Folders.IsVisibleViewModel) this.folders.GoToPositionLast();
        }

        /// <summary>
        /// Detaches exactly the handlers OnAppearing attached, and only if they were attached.
        /// Callers must invoke this themselves, since OnDisappearing does not.
        /// </summary>
        public void UnsubcribedEvents()
        {
            if (_isInitEvents && this._vm != null)
            {
                this._vm.Messages.MessageAdded -= Messages_MessageAdded;
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
                if (this._vm.GroupInfo.Params != null)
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

        private void GroupInfo_TabChangedEvent(object sender, EventArgs e)
        {
            // The sender carries the target position as a boxed int. Any other sender type makes
            // the cast throw.
            _vm.ChangeView((int)sender);
        }

        private void _vm_TabChangedEvent(object sender, EventArgs e)
        {
            // Each position gets its own toolbar set, and unknown positions get an empty one.
            // Position 2 shows the edit item only for a non-personal group that needs acceptance.
            switch (_vm.PositionNow)
            {
                case 0:
                    this.ToolbarItems.Clear();
                    if (_toolOpEvents != null) this.ToolbarItems.Add(_toolOpEvents);
                    if (_toolOpPub != null) this.ToolbarItems.Add(_toolOpPub);
                    break;
                case 1:
                    this.ToolbarItems.Clear();
                    if (_toolbarItem != null) this.ToolbarItems.Add(_toolbarItem);
                    if (_toolOpGroup != null) this.ToolbarItems.Add(_toolOpGroup);
                    break;
                case 2:
                    this.ToolbarItems.Clear();
                    if (_toolbarItem != null && _vm.Group != null && !_vm.Group.IsPersonalGroup
                            && _vm.Group.NeedAcceptance)
                        this.ToolbarItems.Add(_toolbarItem);
                    break;
                case 3:
                    this.ToolbarItems.Clear();
                    if (_toolbarPlusItem != null) this.ToolbarItems.Add(_toolbarPlusItem);
                    if (_toolOpFolders != null) this.ToolbarItems.Add(_toolOpFolders);
                    break;
                default:
                    this.ToolbarItems.Clear();
                    break;
            }
        }

        private void Messages_MessageAdded(object sender, EventArgs e)
        {
            // The sender is the index of the added message, used to scroll the list to it.
            messages.GoToPosition((int)sender);
        }


        public void ChangeAdmin(object sender, (string group, string old, string news) change)
        {
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Restores the theme captured at construction, undoing the channel theme applied in
            // OnAppearing.
            AppShellRoutes.SetThisTheme(_themeOriginal);
        }


    }
}
