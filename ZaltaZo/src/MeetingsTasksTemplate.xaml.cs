/*
 * Keeps the place of a grouped list on iOS. Each scroll stores the last visible index, a selection
 * copies that index, and GoToPositionLast later scrolls back near it. Selections are also passed
 * to the view model's command, and GoToPosition jumps to the top after one second.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingsTasksTemplate : ContentView
    {
        MeetingsTasksViewModel _vm;

        /// <summary>
        /// Last visible item index from the latest scroll event; it is -1 until one arrives.
        /// </summary>
        int _lastItem = -1;

        /// <summary>
        /// Index saved at the last non-null selection; GoToPositionLast does nothing while it is
        /// negative.
        /// </summary>
        int _selectLastItem = -1;

        public MeetingsTasksTemplate()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == "iOS")
            {
                // Scroll tracking is wired only on iOS, so elsewhere _lastItem stays -1 and
                // selections copy -1.
                collectionView.Scrolled += collectionView_Scrolled;
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Device.RuntimePlatform == "iOS")
            {
                if (Parent == null)
                {
                    // Detaches the handler once the view leaves its parent.
                    collectionView.Scrolled -= collectionView_Scrolled;
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _vm = BindingContext as MeetingsTasksViewModel;
        }

        public void GoToPosition()
        {
            try
            {
                // Waits one second, then scrolls to the first item without animation; returning
                // false makes the timer run once.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    collectionView.ScrollTo(0, -1, ScrollToPosition.Start, false);
                    return false;
                });
            }
            catch (Exception)
            {

            }
        }

        public void GoToPositionLast()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (_selectLastItem < 0)
                        {
                            return;
                        }

                        IGroup item = null;

                        // With 5 groups, index 4 picks group 4 and index 3 picks group 2. Index 7
                        // or 0 picks none, and nothing scrolls.
                        if (_selectLastItem >= _vm.MeetingsTasks.Count - 1 && _selectLastItem >= 0 && _selectLastItem < _vm.MeetingsTasks.Count)
                        {
                            item = _vm.MeetingsTasks[_selectLastItem];
                        }
                        else if (_selectLastItem > 0 && (_selectLastItem - 1) < _vm.MeetingsTasks.Count)
                        {
                            item = _vm.MeetingsTasks[_selectLastItem - 1];
                        }

                        if (item != null)
                        {
                            // After a 0.1 second delay it scrolls, then resets _lastItem to the
                            // saved index.
                            Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
                            {
                                collectionView.ScrollTo(item, position: ScrollToPosition.Start, animate: false);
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
            _lastItem = e.LastVisibleItemIndex;
        }

        private void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.ItemSelectedCommand.Execute(sender);

                if(collectionView.SelectedItem != null)
                {
                    // Only a real selection saves the index; clearing the selection keeps the
                    // earlier one.
                    _selectLastItem = _lastItem;
                }
            }
        }
    }
}
