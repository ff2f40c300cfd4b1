/*
 * Lists saved places and opens the map page to create or edit one. LoadData reads the places from
 * the data service, parses each address into display data and refills Locations. It runs from the
 * constructor and again whenever IsVisibleViewModel changes to true. New and selected places both
 * go through MessageActionsViewModel.LocationAttachmentAsync: no list, index -1 and an empty key
 * for a new place, or the address, index 0 and the key for an existing one.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class LocationsViewModel : BaseViewModelList
    {
        #region "Constantes y variables"

        private readonly Command _newLocationCommand;

        private bool _isVisibleViewModel;

        #endregion

        #region "Commands"

        /// <summary>
        /// Setting true reloads the list, for example when the page shows again after a map edit;
        /// assigning the current value does nothing.
        /// </summary>
        public bool IsVisibleViewModel 
        {
            get => _isVisibleViewModel;
            set
            {
                if (_isVisibleViewModel != value)
                {
                    SetPropertyInterface(ref _isVisibleViewModel, value);

                    if (value)
                        LoadData();
                }
            }
        }

        #endregion

        #region "Propiedades"

        public ObservableCollection<LocationPlace> Locations { get; set; } = new ObservableCollection<LocationPlace>();

        public ICommand NewLocationCommand => _newLocationCommand;

        #endregion

        #region "Constructor"

        public LocationsViewModel()
        {
            Title = AppResources.Locations;

            _newLocationCommand = new Command(async () => await NewLocationPage());

            LoadData();
        }

        #endregion

        #region "Métodos"

        private void LoadData()
        {
            try
            {
                IsRefreshing = true;
                // Writes the backing field directly, so the property setter does not run and
                // LoadData is not called again from inside itself.
                _isVisibleViewModel = true;

                List<LocationPlace> locations = _dataService.GetLocations();

                foreach (var place in locations)
                {
                    // Parsed data is computed before the items reach the bound collection.
                    place.Data = LocationPelican.GetLocationPelican(place.Address);
                }

                Locations.Clear();

                foreach (var place in locations)
                {
                    Locations.Add(place);
                }

                // Applied after the refill so every new item is covered.
                ResetColor(Locations);
            }

            catch (Exception)
            {
                IsRefreshing = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "20"));
            }

            finally
            {
                IsRefreshing = false;
            }
        }

        #endregion

        #region "Eventos y acciones asincrónicas"

        public async Task NewLocationPage()
        {
            await MessageActionsViewModel.LocationAttachmentAsync(null, null, -1, false, string.Empty);
        }

        #endregion

        #region "Acciones"

        public override async Task SelectedItemAction()
        {
            if (_selectedItem != null)
            {
                // The cast relies on the list holding only LocationPlace items, as LoadData fills
                // it.
                LocationPlace location = (LocationPlace)_selectedItem;
                // A single-address list at index 0 points the map at this place; the key marks it
                // for update.
                List<string> list1 = new List<string>() { location.Address };

                await MessageActionsViewModel.LocationAttachmentAsync(null, list1, 0, false, location.Key);
            }
        }

        #endregion
    }
}
