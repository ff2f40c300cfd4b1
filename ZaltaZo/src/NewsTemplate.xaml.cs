/*
 * Shows folders in a grid CollectionView and, on iOS, scrolls back near the last-seen spot after a
 * folder is chosen. On iOS the Scrolled handler keeps the first and last visible indexes. A
 * selection copies them into the _select fields and widens the record of the largest and smallest
 * visible spans. GoToPositionLast then picks a folder just above the saved last index and scrolls
 * it to the top. GoToPosition instead scrolls to the first item after a short delay.
 */
using SkiaSharp;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsTemplate : ContentView
    {
        private GroupFoldersViewModel _vm;

        /// <summary>
        /// -1 means no scroll event has been seen; on other platforms Scrolled is never hooked, so
        /// these stay -1.
        /// </summary>
        private int _firstItem = -1;
        private int _lastItem = -1;
        private int _selectFirstItem = -1;
        private int _selectLastItem = -1;
        /// <summary>
        /// The starting values let the first real span replace them. For example, a first visible
        /// index of 3 and a last of 9 give a span of 6, which raises _difMax to 6.
        /// </summary>
        private int _difMax = 0;
        private int _difMin = 1000;

        public NewsTemplate()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                collectionView.Scrolled += collectionView_Scrolled;
            }

            // The grid's column count comes from the view model's static helper, not from the
            // bound instance.
            collectionView.ItemsLayout = new GridItemsLayout(GroupFoldersViewModel.GetCountColumns(), ItemsLayoutOrientation.Vertical);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                if (Parent == null)
                {
                    // Once the view leaves its parent, the handler added in the constructor is
                    // removed.
                    collectionView.Scrolled -= collectionView_Scrolled;
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _vm = BindingContext as GroupFoldersViewModel;
        }

        public void GoToPosition()
        {
            try
            {
                // The timer runs once because the callback returns false; the delay gives the list
                // time to lay out before scrolling.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                {
                    collectionView.ScrollTo(0, -1, ScrollToPosition.Start, false);

                    return false;
                });
            }
            catch (Exception e)
            { }
        }

        public void GoToPositionLast()
        {
            if (Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (_selectLastItem < 0)
                        {
                            return;
                        }

                        Folder item = null;
                        // If the saved last index is the final folder, that folder is the target
                        // itself. With 20 folders and a saved index of 19, item 19 is scrolled to.
                        if (_selectLastItem >= _vm.Folders.Count - 1 && _selectLastItem >= 0 && _selectLastItem < _vm.Folders.Count)
                        {
                            item = _vm.Folders[_selectLastItem];
                        }
                        else if (_selectLastItem > 0)
                        {
                            if (_difMax > 0)
                            {
                                // When the saved span equals the widest span seen, the target
                                // steps back two items instead of one. With first 4, last 10 and
                                // _difMax 6, item 8 becomes the target; otherwise it is item 9.
                                if (_selectLastItem - _selectFirstItem == _difMax && _selectLastItem > 1 && _selectLastItem - 2 >= 0 && _selectLastItem - 2 < _vm.Folders.Count)
                                {
                                    item = _vm.Folders[_selectLastItem - 2];
                                }
                                else
                                  if (_selectLastItem - 1 >= 0 && _selectLastItem - 1 < _vm.Folders.Count)
                                {
                                    item = _vm.Folders[_selectLastItem - 1];
                                }
                            }
                            else
                              if (_selectLastItem - 1 >= 0 && _selectLastItem - 1 < _vm.Folders.Count)
                            {
                                item = _vm.Folders[_selectLastItem - 1];
                            }
                        }

                        if (item != null)
                        {
                            Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
                            {
                                collectionView.ScrollTo(item, null, ScrollToPosition.Start, false);
                                // Writing the saved index back into _lastItem means a new
                                // selection made before any scroll saves the same position again.
                                _lastItem = _selectLastItem;
                                return false;
                            });
                        }
                    }
                    catch (Exception e)
                    {
                    }
                });
            }
        }

        private void collectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            _firstItem = e.FirstVisibleItemIndex;
            _lastItem = e.LastVisibleItemIndex;

        }

        private void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_vm != null)
            {
                // The CollectionView itself, not the selected item, is passed as the command
                // parameter.
                _vm.ItemSelectedCommand.Execute(sender);

                if (collectionView.SelectedItem != null)
                {
                    // Positions are saved only when an item stays selected, so clearing the
                    // selection keeps the earlier snapshot.
                    _selectFirstItem = _firstItem;
                    _selectLastItem = _lastItem;
                    int _delta = _selectLastItem - _selectFirstItem;
                    if (_delta > _difMax)
                        _difMax = _delta;

                    if (_delta < _difMin)
                        _difMin = _delta;
                }
            }
        }
    }
}
