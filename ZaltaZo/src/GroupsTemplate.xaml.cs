/*
 * Keeps a Xamarin.Forms collection of groups scrolled near the group the user last opened, on iOS.
 * The Scrolled handler, attached only on iOS and removed when the view is unparented, records the
 * first and last visible indices. Selecting an item copies that range and widens the largest span
 * seen. GoToPositionLast later reads the saved indices against the bound InboxViewModel's Groups
 * and scrolls the chosen group into view, so it does nothing until a selection has happened.
 * GoToPosition instead returns to the top after a one-second delay.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupsTemplate : ContentView
    {
        /// <summary>
        /// Visible range from the latest Scrolled event; -1 until the first event arrives.
        /// </summary>
        private int _firstItem = -1;
        private int _lastItem = -1;
        /// <summary>
        /// Snapshot of the visible range taken at the last selection, read by GoToPositionLast.
        /// </summary>
        private int _selectFirstItem = -1;
        private int _selectLastItem = -1;

        /// <summary>
        /// Widest last-minus-first span seen at any selection.
        /// </summary>
        private int _difMax = 0;
        private int _difMin = 1000;
        InboxViewModel vm;

        public GroupsTemplate()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                collectionView.Scrolled += collectionView_Scrolled;
            }


        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null Parent means the view was removed, so the handler subscribed in the
            // constructor is detached.
            if (Device.RuntimePlatform == Device.iOS && Parent == null)
            {
                collectionView.Scrolled -= collectionView_Scrolled;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Null when the context is not an InboxViewModel; the selection handler then skips all
            // of its work.
            vm = BindingContext as InboxViewModel;

        }

        public void GoToPosition()
        {
            try
            {
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    collectionView.ScrollTo(0, -1, ScrollToPosition.MakeVisible, false); //scroll to the first item
                    return false; //stop timer
                });
            }
            catch (Exception ex)
            {

            }
        }

        public void GoToPositionLast()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {

                        // Nothing to restore until a selection has saved a range.
                        if (_selectLastItem < 0) { return; }

                        IGroup data = null;

                        // If the last visible index was at or past the final group, that group is
                        // targeted directly.
                        if (_selectLastItem >= vm.Groups.Count - 1 && _selectLastItem >= 0 && _selectLastItem < vm.Groups.Count)
                        {
                            data = vm.Groups[_selectLastItem];
                        }
                        else if (_selectLastItem > 0)
                        {
                            // Example: with 10 groups, a saved range of 3..7 and _difMax of 4,
                            // index 7 is not the final one and the span equals _difMax, so
                            // Groups[5] is scrolled to; with a narrower span Groups[6] is used.
                            // Each candidate index is bounds-checked before it is read.
                            if (_difMax > 0)
                            {
                                if (_selectLastItem - _selectFirstItem == _difMax && _selectLastItem > 1 && _selectLastItem - 2 >= 0 && _selectLastItem - 2 < vm.Groups.Count)
                                {
                                    data = vm.Groups[_selectLastItem - 2];
                                }
                                else
                                {
                                    if (_selectLastItem - 1 >= 0 && _selectLastItem - 1 < vm.Groups.Count)
                                    {
                                        data = vm.Groups[_selectLastItem - 1];
                                    }
                                }
                            }
                            else
                            {
                                if (_selectLastItem - 1 >= 0 && _selectLastItem - 1 < vm.Groups.Count)
                                {
                                    data = vm.Groups[_selectLastItem - 1];
                                }
                            }
                        }

                        if (data != null)
                        {
                            // The scroll runs after a short delay, and _lastItem is reset to the
                            // saved value so that a following selection records it even if no
                            // Scrolled event fires.
                            Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
                            {
                                collectionView.ScrollTo(data, null, ScrollToPosition.MakeVisible, false);
                                _lastItem = _selectLastItem;
                                return false; //stop timer
                            });
                        }
                    }
                    catch (Exception ex)
                    {

                    }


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
            if (vm != null)
            {
                // The command runs before the range is saved, and it receives the collection view
                // itself rather than the selected item.
                vm.ItemSelectedCommand.Execute(sender);

                // The range is saved only when an item is selected, not when the selection is
                // cleared.
                if (collectionView.SelectedItem != null)
                {
                    _selectFirstItem = _firstItem;
                    _selectLastItem = _lastItem;

                    int dif = _selectLastItem - _selectFirstItem;

                    if (dif > _difMax)
                    {
                        _difMax = dif;
                    }

                    if (dif < _difMin)
                    {
                        _difMin = dif;
                    }
                }

            }

        }
    }
}
