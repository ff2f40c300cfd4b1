/*
 * On iOS, tracks the visible index range of the collection view as it scrolls, saves that range
 * when an item is selected, and later scrolls back near the end of the saved range. The scroll
 * handler updates _firstItem and _lastItem. The selection handler runs the view model's command,
 * copies that range into the selection fields and widens _difMax and _difMin. GoToPositionLast
 * reads those fields on the main thread, so it needs a TasksViewModel binding context and an
 * earlier selection.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TasksTemplate : ContentView
    {
        #region Fields
        TasksViewModel _vm;

        /// <summary>
        /// The value -1 means no scroll event has been seen yet.
        /// </summary>
        int _firstItem = -1;
        int _lastItem = -1;
        int _selectFirstItem = -1;
        int _selectLastItem = -1;
        /// <summary>
        /// This is the largest visible span (last minus first) recorded at any selection, and it
        /// starts at 0. _difMin starts high so the first selection lowers it.
        /// </summary>
        int _difMax;
        int _difMin = 1000;
        #endregion

        #region Constructor
        public TasksTemplate()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
                collectionView.Scrolled += collectionView_Scrolled;
        }
        #endregion

        #region Override Method
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the view was removed, so this undoes the iOS-only subscription
            // made in the constructor.
            if (Device.RuntimePlatform == Device.iOS && Parent == null)
                collectionView.Scrolled -= collectionView_Scrolled;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This is null when the context is not a TasksViewModel. The selection handler checks
            // for that, but GoToPositionLast indexes _vm.Tasks directly.
            _vm = BindingContext as TasksViewModel;
        }
        #endregion

        #region Public Method
        public void GoToPositionLast()
        {
            if (Device.RuntimePlatform == Device.iOS)
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // A value of -1 means no selection has been recorded.
                        if (_selectLastItem < 0)
                            return;

                        TaskObj messageScrollTo = null;

                        // This case is taken only when the saved last index is exactly the final
                        // task, and it scrolls to that task.
                        if (_selectLastItem >= _vm.Tasks.Count - 1 && (_selectLastItem >= 0) && (_selectLastItem < _vm.Tasks.Count))
                        {
                            // max item and new message
                            messageScrollTo = _vm.Tasks[_selectLastItem];
                        }
                        else if (_selectLastItem > 0)
                        {
                            if (_difMax > 0)
                            {
                                // normal row size
                                if (((_selectLastItem - _selectFirstItem) == _difMax) && _selectLastItem > 1 && (_selectLastItem - 2) >= 0 && (_selectLastItem - 2) < _vm.Tasks.Count)
                                {
                                    // When the saved span equals the largest span seen, the target
                                    // is two rows back. For example, first 3 and last 9 with
                                    // _difMax 6 give index 7. Otherwise the target is one row
                                    // back.
                                    messageScrollTo = _vm.Tasks[_selectLastItem - 2];
                                }
                                else if ((_selectLastItem - 1) >= 0 && (_selectLastItem - 1) < _vm.Tasks.Count)
                                {
                                    messageScrollTo = _vm.Tasks[_selectLastItem - 1];
                                }
                            }
                            else
                            {
                                if ((_selectLastItem - 1) >= 0 && (_selectLastItem - 1) < _vm.Tasks.Count)
                                    messageScrollTo = _vm.Tasks[_selectLastItem - 1];
                            }
                        }

                        if (messageScrollTo != null)
                        {
                            // Scrolling waits 100 ms. The callback returns false, so it runs once.
                            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                            {
                                collectionView.ScrollTo(messageScrollTo, position: ScrollToPosition.MakeVisible, animate: false);
                                // This resets the tracked last index to the saved one, because
                                // scroll events during ScrollTo may have changed it.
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
        #endregion

        #region Events
        void collectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            _firstItem = e.FirstVisibleItemIndex;
            _lastItem = e.LastVisibleItemIndex;
        }

        void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_vm != null)
            {
                // The command receives the collection view itself, not the selected item.
                _vm.ItemSelectedCommand.Execute(sender);

                if (collectionView.SelectedItem != null)
                {
                    // iOS only
                    _selectFirstItem = _firstItem;
                    // Outside iOS the scroll fields stay at -1, because the handler is never
                    // attached.
                    _selectLastItem = _lastItem;

                    // get max size.
                    var dif = _selectLastItem - _selectFirstItem;
                    // For example, first 2 and last 8 give a dif of 6, which raises _difMax from 0
                    // to 6.
                    if (dif > _difMax)
                        _difMax = dif;
                    if (dif < _difMin)
                        _difMin = dif;
                }
            }
        }
        #endregion
    }
}
