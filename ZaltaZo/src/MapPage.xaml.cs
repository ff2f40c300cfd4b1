/*
 * Code-behind for a map page that wraps the mapPelican map in a MapViewModel and makes it the
 * binding context. It forwards map taps, check taps and bottom-entry text changes to that model,
 * and reloads or recentres it each time the page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapPage : ContentPage
	{
		
		private MapViewModel _vm;

		public MapPage()
		{
			// Any construction exception is swallowed and leaves _vm null, which is why every
			// handler checks it.
			try
			{
				InitializeComponent();
				_vm = new MapViewModel(mapPelican);
				BindingContext = _vm;
			}
			catch (Exception)
			{
				// ignored
			}
		}


		protected override async void OnAppearing()
		{
			base.OnAppearing();
		
			if (_vm !=null)
			{
				//Si es una actualización de ubicacion existente (trae los datos de nuevo)
				if (_vm.IsUpdate)
				{
					await _vm.SetContent();
				}
				// This runs after SetContent, so a location reloaded there skips the default jump.
				if (_vm.LocationLast == null) await _vm.GotoMyLocationDefault();
			}
		}


		private async void mapPelican_MapClicked(object sender, Xamarin.Forms.Maps.MapClickedEventArgs e)
		{
			if (_vm != null) await _vm.MarkPosition(e.Position);
		}
		private void Checked_Tapped(object sender, EventArgs e)
		{
			if (_vm != null) _vm.IsChecked = !_vm.IsChecked;
		}

		private void EntryBottomControl_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_vm is null) return;
			// The check shows only for a non-empty place on a new, editable, non-list entry that
			// isn't choosing a place. Otherwise it is hidden and its flags are reset.
			if (!string.IsNullOrEmpty(_vm.Address.Place) && !_vm.IsReadOnly && !_vm.IsParentList && !_vm.IsUpdate && !_vm.IsChoosingPlace)
				_vm.IsCheckedIsVisible = true;
			else
			{
				_vm.IsCheckedIsVisible = false;
				_vm.IsChecked = false;
				_vm.IsChoosingPlace = false;
			}
		}
	}
}
