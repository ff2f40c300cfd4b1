/*
 * Shows a contacts list bound to a ContactsViewModel and, on iOS, brings the list back near where
 * it was when the page reappears. While the page is visible on iOS, the Scrolled handler records
 * the last visible index, and selecting an item copies that index. OnAppearing then scrolls to the
 * item just before it after a short timer. The page also sets the view model's visibility flag
 * when it appears and disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactsPage : ContentPage
    {
		public ContactsViewModel _vm;
        public ContactsPage()
        {
            InitializeComponent();
			_vm = new ContactsViewModel();
            this.BindingContext = _vm;
        }
		/// <summary>
		/// Last visible item index from the Scrolled event; stays -1 until the first scroll.
		/// </summary>
		int _lastItem = -1;
		/// <summary>
		/// Copy of _lastItem taken when an item is selected; -1 means there is no position to
		/// restore.
		/// </summary>
		int _selectLastItem = -1;
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_vm.IsVisibleViewModel = false;
			if(Device.RuntimePlatform == "iOS")
			{
				// Detaching here matches the attach in OnAppearing, so each appearance adds the
				// handler only once.
				this.collectionView.Scrolled -= collectionView_Scrolled;

			}

		}
		protected override void OnAppearing()
        {
            base.OnAppearing();
			_vm.IsVisibleViewModel = true;
			if (Device.RuntimePlatform == "iOS")
			{
				this.collectionView.Scrolled += collectionView_Scrolled;
			}



			try
			{
				if( Device.RuntimePlatform == "iOS"  && _selectLastItem >= 0)
				{
					UserProfile item  = null;
					// Takes the entry one before the recorded index, e.g. a recorded 5 scrolls to
					// Contacts[4]; an out-of-range index throws and lands in the catch below.
					item = _vm.Contacts[_selectLastItem-1];
					if (item != null)
					{
						// Returning false makes the timer run only once, 0.1 s later.
						Device.StartTimer(TimeSpan.FromSeconds(.1), () =>
						{
							this.collectionView.ScrollTo(item, position: ScrollToPosition.MakeVisible, animate: true);
							_lastItem = _selectLastItem;
							return false;
						});
					}
				}
			}
			catch(Exception err)
			{
                
			}
		
		}

		void collectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
		{
			_lastItem = e.LastVisibleItemIndex;
		}
		void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_vm != null)
			{
				_vm.ItemSelectedCommand.Execute(sender);
				if (this.collectionView.SelectedItem != null)
				{
					// Records only while an item is selected, so clearing the selection keeps the
					// earlier copy.
					_selectLastItem = _lastItem;
				}
			}
		}
	}
}
