/*
 * Code-behind for a meeting page that binds a MeetingViewModel and its sub-models to the page's
 * named views, and swaps the toolbar buttons to match the selected tab. The constructor builds the
 * view model and creates the toolbar buttons once, then fills the toolbar for the starting tab.
 * OnAppearing hooks the view-model events a single time, guarded by _isInitEvents, and
 * UnsubcribedEvents detaches them. Tab changes reach _vm_TabChangedEvent, which rebuilds
 * ToolbarItems from the stored buttons based on _vm.PositionNow.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionMeetingPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor; the other members read it, and the event code checks it for
        /// null because construction can fail inside the try block.
        /// </summary>
        MeetingViewModel _vm;

        ToolbarItem _toolbarItem;
        ToolbarItem _toolbarPlusItem;
        ToolbarItem _toolOpGroup;
        ToolbarItem _toolOpFolders;

        /// <summary>
        /// Keeps OnAppearing from attaching the same handlers again each time the page reappears.
        /// </summary>
        bool _isInitEvents = false;

        public SubscriptionMeetingPage()
        {
            try
            {
                // The theme is set before InitializeComponent so the XAML is built with the
                // channel theme in place.
                AppShellRoutes.SetChannelTheme();

                InitializeComponent();

                _vm = new MeetingViewModel();
                BindingContext = _vm;
                messages.BindingContext = _vm.Messages;
                groupInfo1.BindingContext = _vm.MeetingInfo.Params;
                members.BindingContext = _vm.MembersSubscription;
                folders.BindingContext = _vm.Folders;

                // Must run after _vm exists, because the toolbar buttons take their commands from
                // it.
                SetInterfaceCanEdit();

                // For the French culture, column 1 becomes a one-star proportional column instead
                // of its XAML width.
                if (Resx.AppResources.CultureTxt == "fr")
                {
                    gridMain.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                }

                MessagingCenter.Subscribe<object, (string ConnectionId, string GroupId, string UserId)>(this, "GMChangeAdmin", ChangeAdmin);
                // Fills the toolbar for the starting tab. The handler ignores its arguments, so
                // passing null is fine.
                _vm_TabChangedEvent(null, null);
            }
            catch (Exception)
            {
                // Any failure during construction shows a generic error dialog, and the page is
                // left partly set up.
                DialogService.MessageSimple(Resx.AppResources.ErrorTitle, String.Format(Resx.AppResources.ErrorMessage, "43"));
            }
        }

        /// <summary>
        /// Chooses the toolbar buttons once. Later changes to CanEdit or the meeting flags have no
        /// effect until this runs again.
        /// </summary>
        void SetInterfaceCanEdit()
        {
            if (_vm.CanEdit)
            {
                _toolbarItem = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    IconImageSource = new FontImageSource
                    {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "喇",
                        Size = 28
                    },
                    Command = _vm.EditGroupCommand
                };
            }
            else
            {
                _toolbarItem = null;
            }


            // The add button is hidden for meetings deleted from the server. It is also hidden for
            // non-editors when only admins can write or the member list is private. For example,
            // CanEdit false and OnlyAdminCanWrite true leave it null, so tab 3 shows only the
            // folder-options button.
            if (_vm.Meeting.IsDeletedFromServer)
            {
                _toolbarPlusItem = null;
            }
            else if ((_vm.Meeting.OnlyAdminCanWrite || _vm.Meeting.MembershipListIsPrivate) && (!_vm.CanEdit))
            {
                _toolbarPlusItem = null;
            }
            else
            {
                // Runs the same EditGroupCommand as the edit button, but shows a different icon.
                _toolbarPlusItem = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    IconImageSource = new FontImageSource
                    {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "\uF415",
                        Size = 26
                    },
                    Command = _vm.EditGroupCommand
                };
            }

            _toolOpFolders = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1D8",
                    Size = 26
                },
                Command = _vm.Folders.FolderOptionsCommand
            };

            _toolOpGroup = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF1D8",
                    Size = 26
                },
                Command = GroupNewViewModel.OpGeneralGroupCommand,
                CommandParameter = _vm.Meeting
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AppShellRoutes.SetChannelTheme();

            if (!_isInitEvents && _vm != null)
            {
                _vm.Messages.MessageAdded += Messages_MessageAdded;
                _vm.TabChangedEvent += _vm_TabChangedEvent;
                _vm.MeetingInfo.Params.TabChangedEvent += MeetingInfo_TabChangedEvent;

                _isInitEvents = true;
            }

            // When the folders view is visible, it scrolls to its last position each time the page
            // appears.
            if (_vm.Folders.IsVisibleViewModel)
            {
                folders.GoToPositionLast();
            }
        }

        private void MeetingInfo_TabChangedEvent(object sender, EventArgs e)
        {
            // The sender must be a boxed int holding the target tab index; any other value throws
            // InvalidCastException.
            _vm.ChangeView((int)sender);
        }

        private void Messages_MessageAdded(object sender, EventArgs e)
        {
            // The sender carries the index of the added message. The list scrolls to that index so
            // the new message comes into view.
            messages.GoToPosition((int)sender);
        }

        public void UnsubcribedEvents()
        {
            if (_isInitEvents && _vm != null)
            {
                _vm.Messages.MessageAdded -= Messages_MessageAdded;
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
                _vm.MeetingInfo.Params.TabChangedEvent -= MeetingInfo_TabChangedEvent;
            }
        }
        /// <summary>
        /// Clears the toolbar and rebuilds it for the current tab. Tab 0 and unknown tabs have no
        /// buttons. Tab 1 shows edit and group options. Tab 2 shows edit only when the meeting
        /// needs acceptance. Tab 3 shows add and folder options.
        /// </summary>
        private void _vm_TabChangedEvent(object sender, EventArgs e)
        {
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
                    {
                        ToolbarItems.Clear();

                        if (_toolbarItem != null && _vm.Meeting != null && _vm.Meeting.NeedAcceptance)
                        {
                            ToolbarItems.Add(_toolbarItem);
                        }
                        break;
                    }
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
            };
        }

        /// <summary>
        /// Handler registered for the "GMChangeAdmin" MessagingCenter message in the constructor.
        /// </summary>
        public void ChangeAdmin(object sender, (string ConnectionId, string GroupId, string UserId) change)
        {
        }
    }
}
