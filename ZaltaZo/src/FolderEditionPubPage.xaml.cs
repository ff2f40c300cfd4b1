/*
 * Builds a folder editing or publishing page in code on top of the XAML gridMain, with every added
 * control bound to one FolderEditionViewModel chosen by the current group key. The constructor
 * adds two toolbar items (a view toggle and an add command), then either a two-step publish layout
 * or a save layout in row 4, and last the items view (carousel or grid) in row 3. The view toggle
 * depends on that order, because it removes the grid's last child before rebuilding the items
 * view. OnAppearing subscribes once to the view model's page-changed event, which shows or clears
 * the toolbar items, and UnsubcribedEvents detaches that handler.
 */
using SkiaSharp;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderEditionPubPage : ContentPage
    {
        /// <summary>
        /// Shared binding context for the page and for every control created in code; it stays null
        /// if the constructor fails before creating it.
        /// </summary>
        FolderEditionViewModel _vm;
        ToolbarItem _toolbarItemPlus;
        ToolbarItem _toolbarItemView;


        /// <summary>
        /// Set once the page-changed handler is attached, so repeated OnAppearing calls do not
        /// attach it again.
        /// </summary>
        bool _isInitEvents;

        /// <summary>
        /// Only one of these two templates is live at a time; the other is null, depending on the
        /// folder's current view mode.
        /// </summary>
        FolderInfoCarouselViewTemplate _carouselTemplate;
        FolderInfoCollectionViewEdit2Template _editTemplate;



        /// <summary>
        /// Builds the page for one of two modes: a new publication (no FolderID and IsPublication)
        /// gets the two-step Next/Publish flow, anything else gets a single save button. Any
        /// exception during setup only shows an error message, so a failure leaves a partly built
        /// page instead of crashing navigation.
        /// </summary>
        public FolderEditionPubPage()
        {
            try
            {
                InitializeComponent();
                // With an empty group key the view model is built with no arguments; otherwise it
                // is built from that key.
                var group = AppShellViewModel.GetGroup();
                if (string.IsNullOrEmpty(group.keyGroup))
                {
                    _vm = new FolderEditionViewModel();
                }
                else
                {
                    _vm = new FolderEditionViewModel(group.keyGroup, false);
                }

                if (_vm.IsPublication)
                {
                    AppShellRoutes.SetGeneralTheme();
                }

                _toolbarItemView = new ToolbarItem
                {
                    IconImageSource = new FontImageSource()
                    { FontFamily = "MaterialCommunityIcons", Glyph = "\uF56C", Size = 26 },
                    Order = ToolbarItemOrder.Primary
                };
                _toolbarItemView.Clicked += ChangeViewTapped;
                ToolbarItems.Add(_toolbarItemView);

                _toolbarItemPlus = new ToolbarItem
                {
                    IconImageSource = new FontImageSource()
                    { FontFamily = "MaterialCommunityIcons", Glyph = "\uF415", Size = 26 },
                    Command = _vm.AddItemsCommand,
                    Order = ToolbarItemOrder.Primary
                };
                ToolbarItems.Add(_toolbarItemPlus);


                // The plain Bindings created later with no source, such as IsEnabled and IsBusy in
                // AddViewEdit, resolve against this inherited context.
                BindingContext = _vm;

                // The two-step layout is used only when there is no group key and the view model
                // reports a publication; an existing group or a non-publication gets the single
                // save layout.
                if (string.IsNullOrEmpty(group.keyGroup) && _vm.IsPublication)
                {
                    AddViewNew();
                }
                else
                {
                    AddViewEdit();
                }

                // AddView must run after the layout methods so that the items view is the grid's
                // last child, which ChangeViewTapped relies on.
                AddView();
            }
            catch (Exception)
            {
                DialogService.MessageSimple(Resx.AppResources.ErrorTitle, string.Format(Resx.AppResources.ErrorMessage, "119"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The theme is applied again on every appearance, not only at construction.
            if (_vm != null && _vm.IsPublication)
            {
                AppShellRoutes.SetGeneralTheme();
            }
            if (!_isInitEvents)
            {
                if (_vm != null)
                {
                    _vm.PageChangedEvent += _vm_PageChangedEvent;
                    _isInitEvents = true;
                }
            }

        }
        public void UnsubcribedEvents()
        {
            if (_vm != null)
            {
                if (_isInitEvents)
                {
                    _vm.PageChangedEvent -= _vm_PageChangedEvent;
                }
            }
        }

        private void _vm_PageChangedEvent(object sender, EventArgs e)
        {
            // Convert.ToInt16 returns 0 for a null sender, so a null sender clears the toolbar;
            // only a sender converting to 1 adds both items back.
            if (Convert.ToInt16(sender) == 1)
            {
                ToolbarItems.Add(_toolbarItemView);
                ToolbarItems.Add(_toolbarItemPlus);
            }
            else
            {
                ToolbarItems.Clear();
            }
        }

        private void AddViewNew()
        {
            // The controls for step two are shown when IsStep1 is false, through the inverted
            // converter.
            Binding bindingNext2Visible = new Binding();
            bindingNext2Visible.Path = "IsStep1";
            bindingNext2Visible.Converter = new InvertedBoolConverter();

            var foldersPubEntriesControl = new FolderPubEndTemplate()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BindingContext = _vm
            };
            foldersPubEntriesControl.SetBinding(IsVisibleProperty, bindingNext2Visible);
            Grid.SetColumn(foldersPubEntriesControl, 0);
            Grid.SetRow(foldersPubEntriesControl, 1);
            // Spanning rows 1 to 3, this end template covers the area where the items view sits in
            // row 3.
            Grid.SetRowSpan(foldersPubEntriesControl, 3);
            gridMain.Children.Add(foldersPubEntriesControl);

            // The step-one Next bar and the step-two bar share row 4; their visibility bindings
            // are opposite, so exactly one of them shows at a time.
            Binding bindingNextVisible = new Binding();
            bindingNextVisible.Path = "IsStep1";

            var buttonsBeforeNextSubControlNext = new ButtonsBeforeNextControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BindingContext = _vm,
                NextIsImportant = false,
                BeforeIsVisible = false,
                NextCommand = _vm.NextCommand,
            };
            buttonsBeforeNextSubControlNext.SetBinding(IsVisibleProperty, bindingNextVisible);
            Grid.SetColumn(buttonsBeforeNextSubControlNext, 0);
            Grid.SetRow(buttonsBeforeNextSubControlNext, 4);
            gridMain.Children.Add(buttonsBeforeNextSubControlNext);

            Binding bindingSaveVisible = new Binding();
            bindingSaveVisible.Path = "IsStep1";
            bindingSaveVisible.Converter = new InvertedBoolConverter();

            var buttonsBeforeNextControlSave = new ButtonsBeforeNextControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BindingContext = _vm,
                NextIsImportant = true,
                BeforeIsVisible = true,
                BeforeCommand = _vm.NextCommand,
                NextCommand = _vm.SaveCommand,
                NextButton = Resx.AppResources.Publish
            };
            buttonsBeforeNextControlSave.SetBinding(IsVisibleProperty, bindingSaveVisible);
            Grid.SetColumn(buttonsBeforeNextControlSave, 0);
            Grid.SetRow(buttonsBeforeNextControlSave, 4);
            gridMain.Children.Add(buttonsBeforeNextControlSave);
        }

        private void AddViewEdit()
        {
            // The path control, save button and activity indicator are all placed in row 4 and
            // overlap in the same cell.
            PathControl pathControl = new PathControl();
            Grid.SetColumn(pathControl, 0);
            Grid.SetRow(pathControl, 4);
            gridMain.Children.Add(pathControl);

            Button buttonOption = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = _vm.ButtonAction,
                Command = _vm.SaveCommand,
                BackgroundColor = ResourceHelper.FindResource<Color>("AccentColor"),
                Margin = new Thickness(24, 15, 24, 0)
            };
            Binding bindingButtonOption = new Binding();
            bindingButtonOption.Path = "IsEnabled";
            buttonOption.SetBinding(IsEnabledProperty, bindingButtonOption);
            Grid.SetColumn(buttonOption, 0);
            Grid.SetRow(buttonOption, 4);
            gridMain.Children.Add(buttonOption);

            ActivityIndicator activity = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = ResourceHelper.FindResource<Color>("AccentColor")
            };

            // One IsBusy binding drives both IsRunning and IsVisible, so the indicator is shown
            // only while it spins.
            Binding bindingActivity = new Binding();
            bindingActivity.Path = "IsBusy";
            activity.SetBinding(ActivityIndicator.IsRunningProperty, bindingActivity);
            activity.SetBinding(IsVisibleProperty, bindingActivity);
            Grid.SetColumn(activity, 0);
            Grid.SetRow(activity, 4);
            gridMain.Children.Add(activity);
        }

        private void AddView()
        {
            // The items view is visible only while IsStep1 is true; in the publish flow it is
            // hidden in step two, when the end template is shown instead.
            Binding bindingNext2Visible = new Binding();
            bindingNext2Visible.Path = "IsStep1";

            // IsCarousel is tested before IsGrid; if neither flag is set, no items view is added
            // and the toolbar icon stays unchanged.
            if (_vm != null && _vm.Folder.IsCarousel)
            {
                _carouselTemplate = new FolderInfoCarouselViewTemplate()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BindingContext = _vm
                };
                _carouselTemplate.SetBinding(IsVisibleProperty, bindingNext2Visible);
                // This Add overload takes column then row, so the view goes to column 0, row 3.
                gridMain.Children.Add(_carouselTemplate, 0, 3);
                _toolbarItemView.IconImageSource = new FontImageSource()
                { FontFamily = "MaterialCommunityIcons", Glyph = "\uF570", Size = 26 };
            }
            else if (_vm != null && _vm.Folder.IsGrid)
            {
                _editTemplate = new FolderInfoCollectionViewEdit2Template()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BindingContext = _vm
                };

                _editTemplate.SetBinding(IsVisibleProperty, bindingNext2Visible);
                gridMain.Children.Add(_editTemplate, 0, 3);
                _toolbarItemView.IconImageSource = new FontImageSource()
                { FontFamily = "MaterialCommunityIcons", Glyph = "\uF56C", Size = 26 };
            }
        }

        private void ChangeViewTapped(object sender, EventArgs e)
        {
            // Removes the items view added by the last AddView call, on the rule that it is still
            // the grid's last child.
            this.gridMain.Children.RemoveAt(this.gridMain.Children.Count - 1);
            if (_vm.Folder.IsCarousel)
            {
                // The carousel's events are cleared before the reference is dropped; the edit
                // template is just set to null.
                _carouselTemplate.ClearEvents();
                _carouselTemplate = null;
                _vm.Folder.IsGrid = true;
            }
            else
            {
                _editTemplate = null;
                _vm.Folder.IsCarousel = true;
            }
            // AddView reads the flags just changed, testing IsCarousel first, and adds the other
            // view type as the new last child.
            this.AddView();
        }
    }
}
