/*
 * A Xamarin.Forms view holds a collection of inbox groups and, on iOS, remembers which rows were
 * visible when a group was selected so it can later scroll back near that spot. The scroll handler
 * records the first and last visible indexes. The selection handler runs the view model's command
 * and copies those indexes into a snapshot. GoToPositionLast picks a group from that snapshot and
 * scrolls to it. GoToPosition scrolls to the top after a one-second delay.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupsMainTemplate : ContentView
    {
        private InboxViewModel _vm;
        /// <summary>
        /// -1 means no index recorded yet; only the iOS scroll handler updates these, so on other
        /// platforms they stay -1.
        /// </summary>
        private int _firstItem = -1;
        private int _lastItem = -1;
        private int _selectFirstItem = -1;
        private int _selectLastItem = -1;
        /// <summary>
        /// The first selection's span always replaces _difMin because it starts at 1000; only
        /// _difMax is read when choosing a scroll target.
        /// </summary>
        private int _difMax = 0;
        private int _difMin = 1000;
        public GroupsMainTemplate()
        {
            InitializeComponent();
            // The scroll handler is attached only on iOS, so only iOS records visible indexes.
            if (Device.RuntimePlatform == Device.iOS)
            {
                collectionView.Scrolled += collectionView_Scrolled;
            }
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // A null Parent means the view was removed, so the iOS handler is detached.
                if (Parent == null)
                {
                    collectionView.Scrolled -= collectionView_Scrolled;
                }
            }
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _vm = BindingContext as InboxViewModel;
        }
        public void GoToPosition()
        {
            try
            {
                // Returning false makes the timer fire once, one second after the call.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    collectionView.ScrollTo(0, position: ScrollToPosition.MakeVisible, animate: false);
                    return false;
                });
            }
            catch (Exception)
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
                        // Without a snapshot from a selection there is no target, so nothing
                        // scrolls.
                        if (_selectLastItem < 0)
                        {
                            return;
                        }
                        IGroup item = null;
                        // If the snapshot's last row is the final group, that group is the target;
                        // with 10 groups and _selectLastItem 9, Groups[9].
                        if (_selectLastItem >= _vm.Groups.Count - 1 && _selectLastItem >= 0 && _selectLastItem < _vm.Groups.Count)
                        {
                            item = _vm.Groups[_selectLastItem];
                        }
                        else if (_selectLastItem > 0)
                        {
                            if (_difMax > 0)
                            {
                                // When the snapshot spans the widest range seen, the target is two
                                // rows back; with first 3, last 8 and _difMax 5, Groups[6].
                                // Otherwise it is one row back.
                                if (_selectLastItem - _selectFirstItem == _difMax && _selectLastItem > 1 && (_selectLastItem - 2) >= 0 && (_selectLastItem - 2) < _vm.Groups.Count)
                                {
                                    item = _vm.Groups[_selectLastItem - 2];
                                }
                                else if ((_selectLastItem - 1) >= 0 && (_selectLastItem - 1) < _vm.Groups.Count)
                                {
                                    item = _vm.Groups[_selectLastItem - 1];
                                }
                            }
                            else
                            {
                                if ((_selectLastItem - 1) >= 0 && (_selectLastItem - 1) < _vm.Groups.Count)
                                {
                                    item = _vm.Groups[_selectLastItem - 1];
                                }
                            }
                        }
                        if (item != null)
                        {
                            Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
                            {
                                collectionView.ScrollTo(item, position: ScrollToPosition.MakeVisible, animate: false);
                                // _lastItem takes the snapshot value, so a later selection made
                                // without scrolling copies it again.
                                _lastItem = _selectLastItem;
                                return false;
                            });
                        }
                    }
                    catch (Exception)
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
                _vm.ItemSelectedCommand.Execute(sender);
                if (collectionView.SelectedItem != null)
                {
                    // The visible range is copied only when something is selected, not when the
                    // selection is cleared.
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
