/*
 * Builds a meeting screen whose toolbar follows the selected tab and the user's edit rights. The
 * constructor binds each child view to its part of the view model, prebuilds toolbar items from
 * the meeting flags, subscribes to admin-change messages and fills the toolbar for the starting
 * tab. OnAppearing attaches view-model events once, UnsubcribedEvents detaches them, and a tab
 * change rebuilds the toolbar from the prebuilt items. When an admin change flips the edit right,
 * the items are rebuilt and the toolbar is refreshed.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    public partial class MeetingPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor; every handler and toolbar choice reads through it.
        /// </summary>
        private MeetingViewModel _vm;

        /// <summary>
        /// Null when the user cannot edit, so tabs 1 and 2 then show no edit button.
        /// </summary>
        private ToolbarItem _toolbarItem = null;
        /// <summary>
        /// Null when the meeting is deleted from the server, or when writing or the member list is
        /// restricted and the user cannot edit.
        /// </summary>
        private ToolbarItem _toolbarPlusItem = null;
        private ToolbarItem _toolOpGroup = null;
        private ToolbarItem _toolOpFolders = null;

        /// <summary>
        /// Set once the handlers are attached, so later appearances of the page do not attach them
        /// a second time.
        /// </summary>
        private bool _isInitEvents = false;

        public MeetingPage()
        {
            try
            {
                AppShellRoutes.SetMeetingTheme();

                InitializeComponent();

                _vm = new MeetingViewModel();

                this.BindingContext = _vm;
                // Each child view gets its own slice of the view model, so its bindings resolve
                // against that object rather than the page.
                messages.BindingContext = _vm.Messages;
                groupInfo1.BindingContext = _vm.MeetingInfo.Params;
                groupInfo2.BindingContext = _vm.MeetingInfo;
                members.BindingContext = _vm.MembersGroup;
                folders.BindingContext = _vm.Folders;

                // Needs _vm to exist because it reads CanEdit and Meeting, and must come before
                // the tab call below, which adds the items built here.
                this.SetInterfaceCanEdit();

                if (AppResources.CultureTxt == "fr")
                {
                    gridMain.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                }

                MessagingCenter.Subscribe<Object, (string name, string token, string chatId)>(this, "GMChangeAdmin", ChangeAdmin);

                // Null arguments are fine because the handler reads only PositionNow; this makes
                // the first toolbar match the starting tab.
                _vm_TabChangedEvent(null, null);
            }
            catch (Exception)
            {
                // Any failure during setup shows a generic error dialog instead of propagating,
                // and the steps after the failing one do not run.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "43"));
            }
        }

        /// <summary>
        /// Rebuilds the items only and leaves ToolbarItems untouched, so callers must refresh the
        /// toolbar afterwards. Example: CanEdit false, OnlyAdminCanWrite true, not deleted gives
        /// null edit and plus items, while the folder and group option items are still created.
        /// </summary>
        private void SetInterfaceCanEdit()
        {
            if (_vm.CanEdit)
            {
                _toolbarItem = new ToolbarItem();
                _toolbarItem.Order = ToolbarItemOrder.Primary;
                _toolbarItem.IconImageSource = new FontImageSource() { FontFamily = "MaterialCommunityIcons", Glyph = "喇", Size = 28 };
                _toolbarItem.Command = _vm.EditGroupCommand;
            }
            else
            {
                _toolbarItem = null;
            }

            if (_vm.Meeting.IsDeletedFromServer)
            {
                _toolbarPlusItem = null;
            }
            else
            {
                if ((_vm.Meeting.OnlyAdminCanWrite || _vm.Meeting.MembershipListIsPrivate) && !_vm.CanEdit)
                {
                    _toolbarPlusItem = null;
                }
                else
                {
                    _toolbarPlusItem = new ToolbarItem();
                    _toolbarPlusItem.Order = ToolbarItemOrder.Primary;
                    _toolbarPlusItem.IconImageSource = new FontImageSource() { FontFamily = "MaterialCommunityIcons", Glyph = "\uF415", Size = 26 };
                    _toolbarPlusItem.Command = _vm.EditGroupCommand;
                }
            }

            _toolOpFolders = new ToolbarItem();
            _toolOpFolders.Order = ToolbarItemOrder.Primary;
            _toolOpFolders.IconImageSource = new FontImageSource() { FontFamily = "MaterialCommunityIcons", Glyph = "\uF1D8", Size = 26 };
            _toolOpFolders.Command = _vm.Folders.FolderOptionsCommand;

            _toolOpGroup = new ToolbarItem();
            _toolOpGroup.Order = ToolbarItemOrder.Primary;
            _toolOpGroup.IconImageSource = new FontImageSource() { FontFamily = "MaterialCommunityIcons", Glyph = "\uF1D8", Size = 26 };
            // A static command that receives the meeting as its parameter.
            _toolOpGroup.Command = GroupNewViewModel.OpGeneralGroupCommand;
            _toolOpGroup.CommandParameter = _vm.Meeting;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppShellRoutes.SetMeetingTheme();

            if (!_isInitEvents && _vm != null && _vm.Messages != null)
            {
                _vm.Messages.MessageAdded += Messages_MessageAdded;
                _vm.TabChangedEvent += _vm_TabChangedEvent;
                _vm.MeetingInfo.Params.TabChangedEvent += MeetingInfo_TabChangedEvent;
                _vm.Messages.TabChangedEvent += MeetingInfo_TabChangedEvent;
                _isInitEvents = true;
            }

            // Each time the page appears with folders visible, the folder view scrolls to its last
            // position.
            if (_vm.Folders != null && _vm.Folders.IsVisibleViewModel)
            {
                folders.GoToPositionLast();
            }
        }

        private void MeetingInfo_TabChangedEvent(object sender, EventArgs e)
        {
            // The sender carries the target tab index as a boxed int, not the raising object;
            // anything else makes the unboxing cast throw.
            _vm.ChangeView((int)sender);
        }

        private void Messages_MessageAdded(object sender, EventArgs e)
        {
            // The sender is the index of the added message, which is scrolled into view.
            messages.GoToPosition((int)sender);
        }

        public void UnsubcribedEvents()
        {
            // Does nothing if the handlers were never attached or there is no view model.
            if (_isInitEvents && _vm != null)
            {
                _vm.Messages.MessageAdded -= Messages_MessageAdded;
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
                _vm.MeetingInfo.Params.TabChangedEvent -= MeetingInfo_TabChangedEvent;
                _vm.Messages.TabChangedEvent -= MeetingInfo_TabChangedEvent;
            }
        }

        private void _vm_TabChangedEvent(object sender, EventArgs e)
        {
            // Tab 0 shows nothing, 1 shows edit and group options, 2 shows edit only, 3 shows plus
            // and folder options. Clearing first stops items from the previous tab remaining.
            // Example: tab 3 with a null plus item shows only folder options.
            switch (_vm.PositionNow)
            {
                case 0:
                    ToolbarItems.Clear();
                    break;
                case 1:
                    ToolbarItems.Clear();
                    if (_toolbarItem != null)
                    {
                        ToolbarItems.Add(_toolbarItem);
                    }
                    if (_toolOpGroup != null)
                    {
                        ToolbarItems.Add(_toolOpGroup);
                    }
                    break;
                case 2:
                    ToolbarItems.Clear();
                    if (_toolbarItem != null)
                    {
                        ToolbarItems.Add(_toolbarItem);
                    }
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

        public void ChangeAdmin(Object sender, (string name, string token, string chatId) change)
        {
            // The toolbar and view model are changed here, so the work is queued on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Stops when ChangeRol returns false, so nothing else changes.
                if (!_vm.MembersGroup.ChangeRol(change.name, change.token, change.chatId, true))
                {
                    return;
                }

                // Comparing before and after CanEditEvaluate rebuilds the toolbar only when the
                // edit right actually flips.
                var oldCanEdit = _vm.CanEdit;
                _vm.CanEditEvaluate();
                if (oldCanEdit != _vm.CanEdit)
                {
                    SetInterfaceCanEdit();
                    _vm_TabChangedEvent(null, null);

                    if (_vm.Meeting.OnlyAdminCanWrite)
                    {
                        _vm.Meeting.SetNotifyIsMessageEnabled();
                    }
                }
            });
        }
    }
}
