/*
 * Shows one folder's contents in a page that can switch between a carousel view and a grid view.
 * The constructor builds the view model from the group returned by AppShellViewModel, applies the
 * theme, adds toolbar items according to edit rights, and appends the first content view through
 * AddView. AddView, ChangeViewTapped and UpdateImages share one convention: the content view is
 * always the last child of gridMain, so swapping views means removing that child and calling
 * AddView again. A "Send_Update_Images" message from the view model triggers that rebuild after
 * the list is reloaded.
 */
using Plugin.AudioRecorder;
using Plugin.SimpleAudioPlayer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Folder view page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderPubPage : ContentPage
    {
        /// <summary>
        /// Page binding context, created once in the constructor; every handler reads the folder
        /// through it.
        /// </summary>
        FolderEditionViewModel _vm;

        /// <summary>
        /// Set once the MessagingCenter subscription exists, so OnAppearing subscribes only on the
        /// first appearance and UnsubcribedEvents unsubscribes only if it did.
        /// </summary>
        private bool _isInitEvents = false;

        /// <summary>
        /// Kept as a field because AddView replaces its icon each time the content view changes.
        /// </summary>
        ToolbarItem _toolbarItemView;
        /// <summary>
        /// Only one of these two templates is meant to be on screen; the carousel one also needs
        /// ClearEvents before it is discarded.
        /// </summary>
        private FolderInfoCarouselViewTemplate _carouselTemplate;
        private FolderInfoCollectionViewEdit2Template _editTemplate;

        public FolderPubPage()
        {
            InitializeComponent();

            var group = AppShellViewModel.GetGroup();
            // The second argument is passed as true for this page; the resulting view model
            // decides CanEdit, IsPublication and the Folder used everywhere below.
            _vm = new FolderEditionViewModel(group.Item2, true);
            this.BindingContext = _vm;

            // The theme is applied before the toolbar and content are built, and again in
            // OnAppearing.
            SetTheme();

            _toolbarItemView = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF56C",
                    Size = 26
                }
            };
            // Clicking the first toolbar item toggles between carousel and grid.
            _toolbarItemView.Clicked += ChangeViewTapped;
            ToolbarItems.Add(_toolbarItemView);

            // Add toolbar items
            if (_vm.CanEdit)
            {
                // The contacts item needs all three conditions: edit rights, a publication, and a
                // folder that needs acceptance.
                if (_vm.IsPublication && _vm.Folder.NeedAcceptance)
                {
                    this.ToolbarItems.Add(
                        new ToolbarItem
                        {
                            Order = ToolbarItemOrder.Secondary,
                            IconImageSource = new FontImageSource
                            {
                                FontFamily = "MaterialCommunityIcons",
                                Glyph = "\uF010",
                                Size = 28
                            },
                            Command = _vm.EditContactsCommand
                        }
                    );
                }

                this.ToolbarItems.Add(
                    new ToolbarItem
                    {
                        Order = ToolbarItemOrder.Secondary,
                        IconImageSource = new FontImageSource
                        {
                            FontFamily = "MaterialCommunityIcons",
                            Glyph = "喇",
                            Size = 28
                        },
                        Command = _vm.EditFolderCommand
                    }
                );
            }

            // Added whatever the edit rights are, and hands the folder itself to the shared static
            // command as its parameter.
            this.ToolbarItems.Add(
                new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    IconImageSource = new FontImageSource
                    {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "\uF1D8",
                        Size = 26
                    },
                    Command = GroupNewViewModel.OpGeneralGroupCommand,
                    CommandParameter = _vm.Folder,
                }
            );

            // Appends the initial content view; it must come last so later removals of the last
            // child hit it.
            AddView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reapplied on every appearance so the shell theme again matches this folder when the
            // page is shown after navigation.
            SetTheme();

            if (!_isInitEvents)
            {
                // Guarded by the flag because a second subscription would run UpdateImages more
                // than once per message, removing more than one child of gridMain.
                MessagingCenter.Subscribe<FolderEditionViewModel>(this, "Send_Update_Images", UpdateImages);
                _isInitEvents = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only cleared here; this page does not set it back to true.
            _vm.IsVisibleViewModel = false;
        }

        public void UnsubcribedEvents()
        {
            if (_isInitEvents == true)
            {
                MessagingCenter.Unsubscribe<FolderEditionViewModel>(this, "Send_Update_Images");
            }
        }

        /// <summary>
        /// Обновить вкладки с картинками в ленточки.
        /// </summary>
        private void UpdateImages(object objSender)
        {
            // The rebuild changes gridMain's children, so it is posted to the main thread whatever
            // thread sent the message.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_carouselTemplate != null)
                    {
                        // Releases the old carousel's handlers before it is taken off the grid.
                        _carouselTemplate.ClearEvents();
                    }

                    // Removes the view appended by the last AddView call, then the list is
                    // reloaded before a new view is built from it.
                    gridMain.Children.RemoveAt(gridMain.Children.Count - 1);
                    _vm.ReloadList();
                    AddView();
                }
                catch (Exception)
                {
                }
            });
        }

        private void SetTheme()
        {
            // Profile and Pub sources always get the general theme; other folders take the theme
            // of their parent group type, and none is set when there is no parent or the type
            // matches no branch.
            if (_vm.Folder.IdTypeGroupSource == "Profile" || _vm.Folder.IdTypeGroupSource == "Pub")
            {
                AppShellRoutes.SetGeneralTheme();
            }
            else if (_vm.Folder.GroupParent != null)
            {
                if (_vm.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    AppShellRoutes.SetGroupTheme();
                }
                else if (_vm.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    AppShellRoutes.SetMeetingTheme();
                }
                else if (_vm.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    AppShellRoutes.SetGroupDialog2Theme();
                }
                else if (_vm.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    // The parent is cast to TaskObj so its workflow type can pick the task theme.
                    AppShellRoutes.SetTaskTheme((_vm.Folder.GroupParent as TaskObj).TypeWF);
                }
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Goes back first and then checks which page is now current; the jump to the source
            // only happens from NewsPage, MainPage or IGroupSelectPage.
            await Shell.Current.GoToAsync("..");
            var pageLast= AppShellRoutes.GetPageNow();
            if (pageLast != "NewsPage" && pageLast != "MainPage" && pageLast != "IGroupSelectPage")
            {
                return;
            }
            // Персона или сообщество
            if (_vm.Folder.IdTypeGroupSource == "Profile" || _vm.Folder.IdTypeGroupSource == "Pub")
            {
                // The source key is stored before navigation so ProfilePage can read which profile
                // or community to open.
                AppShellViewModel.SetKeyObject(_vm.Folder.KeyGroupSource);
                await Shell.Current.GoToAsync("ProfilePage");
                return;
            }

            // Each parent type is cast to its concrete class and passed to that type's own
            // selection action.
            if (_vm.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                await GroupsViewModel.SelectedItemAction((Group)_vm.Folder.GroupParent);
            }
            else if (_vm.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
            {
                await GroupDialog2sViewModel.SelectedItemAction((GroupDialog2)_vm.Folder.GroupParent);
            }
            else if (_vm.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                await MeetingsViewModel.SelectedItemActionMeeting((Meeting)_vm.Folder.GroupParent);
            }
            else if (_vm.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                await TasksViewModel.SelectedItemActionTaskObj((TaskObj)_vm.Folder.GroupParent);
            }
        }

        /// <summary>
        /// Добавить вкладки с картинками в ленточки или грид
        /// </summary>
        private void AddView()
        {
            // IsGrid false builds the carousel, true builds the grid; both are placed at row 3,
            // column 0 and span two columns.
            if (_vm != null && _vm.Folder.IsGrid == false)
            {
                // Carousel ICONS + TEXT
                _carouselTemplate = new FolderInfoCarouselViewTemplate()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BindingContext = _vm,
                };
                Grid.SetColumn(_carouselTemplate, 0);
                Grid.SetRow(_carouselTemplate, 3);
                Grid.SetColumnSpan(_carouselTemplate, 2);
                gridMain.Children.Add(_carouselTemplate);

                // The view-toggle icon is replaced to match the view now shown; the grid branch
                // sets the same glyph the constructor starts with.
                _toolbarItemView.IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF570",
                    Size = 26
                };
            }
            else if (_vm != null && _vm.Folder.IsGrid == true)
            {
                // Grid
                _editTemplate = new FolderInfoCollectionViewEdit2Template()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BindingContext = _vm,
                };
                Grid.SetColumn(_editTemplate, 0);
                Grid.SetRow(_editTemplate, 3);
                Grid.SetColumnSpan(_editTemplate, 2);
                gridMain.Children.Add(_editTemplate);

                _toolbarItemView.IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialCommunityIcons",
                    Glyph = "\uF56C",
                    Size = 26
                };
            }
        }

        private void ChangeViewTapped(object sender, EventArgs e)
        {
            // Removes the current content view before the folder flags change and AddView builds
            // the other one.
            gridMain.Children.RemoveAt(gridMain.Children.Count - 1);

            // When the carousel is showing, its events are cleared and IsGrid is set to true;
            // otherwise IsCarousel is set to true. AddView then reads only IsGrid to choose the
            // new view.
            if (_vm.Folder.IsCarousel)
            {
                _carouselTemplate.ClearEvents();
                _carouselTemplate = null;
                _vm.Folder.IsGrid = true;
            }
            else
            {
                _editTemplate = null;
                _vm.Folder.IsCarousel = true;
            }

            AddView();
        }

        private async void Text_Tapped(object sender, EventArgs e)
        {
            if (_vm != null)
            {
                // Both parameters are stored before navigation so FolderItemTextPage can read
                // them; the item carries the folder description as its text source.
                AppShellViewModel.SetParameterBool(true);
                AppShellViewModel.SetParameterObject(new FolderItem()
                {
                    TypeItem = FolderItemEnum.GetFolderItemTextId(),
                    ItemSource = _vm.Folder.Description
                });
                await Shell.Current.GoToAsync("FolderItemTextPage");
            }
        }
    }
}
