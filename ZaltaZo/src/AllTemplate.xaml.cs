/*
 * Shows the view model's groups in a collection view and, on iOS, brings the list back near where
 * it was when an item was selected. Scroll events record the visible index range, a selection
 * snapshots that range, and GoToPositionLast later scrolls to a group near the snapshot's end.
 * GoToPosition scrolls to the top instead. The scroll handler is attached only on iOS and detached
 * once the view loses its parent.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllTemplate : ContentView
    {
		private InboxViewModel _vm;
		private int _firstItem = -1;
		private int _lastItem = -1;

		/// <summary>
		/// Visible range captured at the last selection; -1 means nothing was captured, so
		/// GoToPositionLast does nothing.
		/// </summary>
		private int _selectFirstItem = -1;
		private int _selectLastItem = -1;
		public AllTemplate()
        {
            InitializeComponent();
			if (Device.RuntimePlatform == "iOS")
				collectionView.Scrolled += collectionView_Scrolled;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if(Device.RuntimePlatform =="iOS")
            {
                if(Parent == null)
                    collectionView.Scrolled -= collectionView_Scrolled;
            }
        }

		/// <summary>
		/// _difMax is the widest visible span recorded at any selection; at 0 it disables the
		/// two-back choice below.
		/// </summary>
		private int _difMax = 0;
		private int _difMin = 1000;
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			_vm = BindingContext as InboxViewModel;
		}

		public void GoToPosition()
		{
			try
			{
				Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
				{
					collectionView.ScrollTo(0, -1, ScrollToPosition.MakeVisible, false);
					// Returning false makes the timer fire only once.
					return false;
				});
			}
			catch (Exception ex)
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
							return;

						IGroup group = null;

						// If the last visible index was at or beyond the final group, that group
						// itself is targeted.
						if (_selectLastItem >= _vm.Groups.Count - 1 && _selectLastItem >= 0 && _selectLastItem < _vm.Groups.Count)
						{
							group = _vm.Groups[_selectLastItem];
						}
						else if(_selectLastItem>0)
						{
							if (_difMax > 0)
							{
								// When the snapshot spans the widest range seen, e.g. first 3,
								// last 8, _difMax 5, this targets group 6; otherwise group 7.
								if ((_selectLastItem - _selectFirstItem == _difMax) && (_selectLastItem > 1) && (_selectLastItem - 2>=0) && (_selectLastItem - 2<_vm.Groups.Count))
								{
									group = _vm.Groups[_selectLastItem - 2];

								}
								else if(_selectLastItem - 1 >= 0 && _selectLastItem - 1 < _vm.Groups.Count)
								{
									group = _vm.Groups[_selectLastItem - 1];
								}
							}
							else if(_selectLastItem - 1 >= 0 && _selectLastItem - 1 < _vm.Groups.Count)
							{
								group = _vm.Groups[_selectLastItem - 1];
							}
						}

						if (group != null)
						{
							Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
							{
								collectionView.ScrollTo(group, null, ScrollToPosition.MakeVisible, false);

								_lastItem = _selectLastItem;

								return false;
							});
						}
					}
					catch (Exception ec)
					{
					}
				});
			}
		}

		void collectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
		{
			// Only iOS updates these, so elsewhere they stay -1.
			_firstItem = e.FirstVisibleItemIndex;
			_lastItem = e.LastVisibleItemIndex;
		}

		void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_vm != null)
			{
                // The command receives the collection view, not the selected item.
                _vm.ItemSelectedCommand.Execute(sender);

                // Clearing the selection keeps the previous snapshot.
                if(collectionView.SelectedItem!=null)
                {
                    _selectFirstItem = _firstItem;
                    _selectLastItem = _lastItem;

                    var difItem = _selectLastItem - _selectFirstItem;
                    if (difItem > _difMax)
                        _difMax = difItem;
                    if (difItem < _difMin)
                        _difMin = difItem;
                }
			}
		}
	}
}
