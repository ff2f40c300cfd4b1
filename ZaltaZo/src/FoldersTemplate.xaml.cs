/*
 * Shows the group's folders in a vertical grid CollectionView and, on iOS, lets callers scroll
 * back near where the user last made a selection. On iOS, scroll events keep the current visible
 * index range up to date. Each selection copies that range into the _select fields and widens the
 * largest range seen. GoToPositionLast later uses those copies to pick a folder and scroll to it,
 * so it has an effect only after at least one scroll event and one selection.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoldersTemplate : ContentView
    {
        /// <summary>
        /// Set from BindingContext; stays null when the context is not a GroupFoldersViewModel, and
        /// selection handling then does nothing.
        /// </summary>
        GroupFoldersViewModel _vm;

        /// <summary>
        /// Visible index range from the latest Scrolled event; -1 until the first event arrives.
        /// </summary>
        int _firstItem = -1;
        int _lastItem = -1;

        /// <summary>
        /// Snapshot of the visible range taken at the last selection; -1 means nothing has been
        /// recorded yet.
        /// </summary>
        int _selectFirstItem = -1;
        int _selectLastItem = -1;

        /// <summary>
        /// Largest visible range width seen at any selection.
        /// </summary>
        int _difMax = 0;
        int _difMin = 1000;
        
        public FoldersTemplate()
        {
            InitializeComponent();

            // Only iOS tracks the visible range, so on other platforms the range stays -1 and
            // GoToPositionLast returns early.
            if (Device.RuntimePlatform is "iOS")
            {
                this.collectionView.Scrolled += collectionView_Scrolled;
            }
            
            // Set columns.
            collectionView.ItemsLayout = new GridItemsLayout(GroupFoldersViewModel.GetCountColumns(), ItemsLayoutOrientation.Vertical);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null Parent means the view has been removed, so the handler added in the
            // constructor is detached.
            if (Device.RuntimePlatform is "iOS" && Parent == null)
            {
                this.collectionView.Scrolled -= collectionView_Scrolled;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _vm = BindingContext as GroupFoldersViewModel;
        }

        public void GoToPositionLast()
        {
            if (Device.RuntimePlatform is "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (_selectLastItem < 0) return;

                        Folder folder = null;

                        // If the last visible item was the final folder, that folder is used, e.g.
                        // index 19 of 20 folders.
                        if (_selectLastItem >= _vm.Folders.Count - 1
                            && _selectLastItem >= 0 && _selectLastItem < _vm.Folders.Count)
                        {
                            folder = _vm.Folders[_selectLastItem];
                        }
                        else
                        {
                            if (_selectLastItem > 0)
                            {
                                if (_difMax > 0)
                                {
                                    // With a recorded range of 3 to 9 (width 6) equal to _difMax,
                                    // folder 7 is chosen; any smaller width picks folder 8, one
                                    // before the last visible item.
                                    if (_selectLastItem - _selectFirstItem == _difMax
                                        && _selectLastItem > 1 && _selectLastItem - 2 >= 0 && _selectLastItem - 2 < _vm.Folders.Count)
                                    {
                                        folder = _vm.Folders[_selectLastItem - 2];
                                    }
                                    else if (_selectLastItem - 1 >= 0 && _selectLastItem - 1 < _vm.Folders.Count)
                                    {
                                        folder = _vm.Folders[_selectLastItem - 1];
                                    }
                                }
                                else if (_selectLastItem - 1 >= 0 && _selectLastItem - 1 < _vm.Folders.Count)
                                {
                                    folder = _vm.Folders[_selectLastItem - 1];
                                }
                            }
                        }

                        if (folder != null)
                        {
                            // The 0.1 second timer runs the scroll once, since returning false
                            // stops it; _lastItem is then reset to the recorded value.
                            Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
                            {
                                collectionView.ScrollTo(folder, position: ScrollToPosition.MakeVisible, animate: false);
                                _lastItem = _selectLastItem;
                                return false;
                            });
                        }
                    }
                    catch (Exception) { }
                });
            }
        }

        void collectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            _firstItem = e.FirstVisibleItemIndex;
            _lastItem = e.LastVisibleItemIndex;                
        }
        
        void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            if (_vm != null)
            {
                _vm.ItemSelectedCommand.Execute(sender);

                if (collectionView.SelectedItem != null)
                {                    
                    _selectFirstItem = _firstItem;
                    _selectLastItem = _lastItem;
                    
                    // The visible range width, e.g. last 9 minus first 3 gives 6.
                    int delta = _selectLastItem - _selectFirstItem;
                    
                    if (delta > _difMax) _difMax = delta;
                    if (delta < _difMin) _difMin = delta;
                }
            }

        }
    }
}
