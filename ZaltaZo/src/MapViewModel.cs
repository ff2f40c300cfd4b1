/*
 * Drives a map page used either to edit saved places, when opened without an ILocationConnect
 * parent, or to pick a location for a parent that receives the result. The constructor reads
 * navigation parameters from AppShellViewModel: the parent, a list of address strings, the current
 * index, a read-only flag and the key of the place being edited. These decide IsUpdate and the
 * accept-button text. SetContent shows the address at _ind, and Next/Before step through the list.
 * GotoLocation is the common end point: it centers the map, replaces the pin and records
 * LocationLast, which AcceptCommand saves and ProcessOptions uses for navigation.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZaltaZo
{
    public class MapViewModel : BaseViewModel
    {
        #region "Variables y constantes"

        private bool _isVisibleBefore;
        private bool _isVisibleNext;
        private bool _isVisibleCoord;
        private bool _isChecked;
        private bool _isCheckedIsVisible; //Viene el check
        /// <summary>
        /// Index into _list1 of the address on show; a negative value means no list entry is shown.
        /// </summary>
        private int _ind = -1;
        /// <summary>
        /// When empty, saving inserts a new place; otherwise it updates that key. A non-empty key
        /// also enables the delete option from the list.
        /// </summary>
        private string _keyLocationPlace = string.Empty; //Key que viene para editar

        public bool IsVisibleBefore { get => _isVisibleBefore; set => SetPropertyInterface(ref _isVisibleBefore, value); }
        public bool IsVisibleNext { get => _isVisibleNext; set => SetPropertyInterface(ref _isVisibleNext, value); }
        public bool IsVisibleCoord { get => _isVisibleCoord; set => SetPropertyInterface(ref _isVisibleCoord, value); }
        public bool IsChecked { get => _isChecked; set => SetPropertyInterface(ref _isChecked, value); }
        public bool IsCheckedIsVisible
        {
            get => _isCheckedIsVisible;
            set => SetPropertyInterface(ref _isCheckedIsVisible, value);
        }
        public bool IsChoosingPlace { get; set; } //Manejo de cuando me voy a otro lugar sin que pierda la select de lugares
        public string? ButtonAccept { get; set; }
        public bool IsReadOnly { get; set; }

        private readonly Command _nextCommand;
        private readonly Command _beforeCommand;
        private readonly Command _optionsCommand;
        private readonly Command _searchCommand;
        private readonly Command _sendCommand;
        private readonly Command _cancelCommand;
        private readonly Command _placesCommand;
        private ILocationConnect? _parent;
        private Xamarin.Forms.Maps.Map? _map;
        private Location? _locationDefault;
        /// <summary>
        /// Address strings passed in by the opener, each parsed through Address.InitLocation.
        /// </summary>
        private List<string>? _list1;

        #endregion

        #region "Commands"

        public ICommand NextCommand => _nextCommand;
        public ICommand BeforeCommand => _beforeCommand;
        public ICommand OptionsCommand => _optionsCommand;
        public ICommand SearchCommand => _searchCommand;
        public ICommand SendCommand => _sendCommand;
        public ICommand CancelCommand => _cancelCommand;
        public ICommand PlacesCommand => _placesCommand;

        /// <summary>
        /// True when the page was opened from the places list rather than by a parent.
        /// </summary>
        public bool IsParentList => _parent == null;

        #endregion

        #region "Propiedades"

        /// <summary>
        /// Bound fields: address text, place name, coordinates as strings and zoom distance.
        /// </summary>
        public LocationPelican Address { get; set; } = new LocationPelican();
        /// <summary>
        /// Last point shown on the map. It stays null until GotoLocation receives a location, and
        /// Accept refuses to continue while it is null.
        /// </summary>
        public Location? LocationLast { get; set; }
        public string KeyLocationPlace => _keyLocationPlace;
        public bool IsUpdate { get; set; }

        #endregion

        #region "Constructor"

        public MapViewModel(Xamarin.Forms.Maps.Map map)
        {
            _parent = AppShellViewModel.GetParameterObject() as ILocationConnect;
            _list1 = AppShellViewModel.GetParameterObject2() as List<string>;
            _ind = Convert.ToInt16(AppShellViewModel.GetParameterTxt());
            _map = map;
            IsReadOnly = AppShellViewModel.GetParameterBool();
            _keyLocationPlace = AppShellViewModel.GetParameterTxt2();

            _sendCommand = new Command(async () => await AcceptCommand());
            _cancelCommand = new Command(async () => await Cancel());
            _searchCommand = new Command(async () => await SearchAddress());
            _optionsCommand = new Command(async () => await ProcessOptions());
            _nextCommand = new Command(async () => await MoveImage(1));
            _beforeCommand = new Command(async () => await MoveImage(-1));
            _placesCommand = new Command(async () => await ChoosePlace());

            // Update mode needs both a non-negative index and a list.
            if (_ind >= 0 && _list1 != null)
                IsUpdate = true;
            else
                IsUpdate = false;

            if (_parent == null)
            {
                IsVisibleCoord = true; //Si se viene de Locations siempre se ven las coordenadas y los botones de editar lugar
                ButtonAccept = AppResources.ButtonSave2;
            }
            else
            {
                ButtonAccept = AppResources.ButtonAccept;
            }
        }

        #endregion

        #region "Métodos"

        /// <summary>
        /// An out-of-range index leaves the map unchanged but still sets the arrows. With 3
        /// entries, _ind 0 hides Before and shows Next, and _ind 2 shows Before and hides Next.
        /// </summary>
        public async Task SetContent()
        {
            if (_list1 == null)
                return;

            if (_ind >= 0 && _list1.Count > _ind)
            {
                LocationLast = Address.InitLocation(_list1[_ind]);

                // An entry with address text but no coordinates is geocoded. Otherwise
                // GotoLocation is called, and it returns at once if the location is null.
                if (LocationLast == null && !string.IsNullOrEmpty(Address.Address))
                    await SearchAddress();
                else
                    GotoLocation(LocationLast, true);
            }

            IsVisibleBefore = _ind > 0;
            IsVisibleNext = _ind < _list1.Count - 1 && _ind >= 0;
        }

        #endregion

        #region "Acciones asincrónicas y eventos"

        private async Task MoveImage(int move)
        {
            // The step is applied before SetContent, which skips the map update if the new index
            // falls outside the list.
            _ind = _ind + move;
            await SetContent();
        }

        private async Task AcceptCommand()
        {
            try
            {
                // Nothing to save or return without a point on the map.
                if (LocationLast == null)
                {
                    DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationNotAddress);
                    return;
                }

                // Coordinates are copied from the map point into the text fields that get saved.
                Address.Latitude = LocationLast?.Latitude.ToString();
                Address.Longitude = LocationLast?.Longitude.ToString();

                // A place record is written when the checkbox is set or when editing from the
                // list.
                if (IsChecked || _parent == null) //Si es el caso que necesito guardar el lugar
                {
                    if (string.IsNullOrEmpty(Address.Place))
                    {
                        DialogService.MessageSimple(AppResources.LocationOption, string.Format(AppResources.FieldRequired, AppResources.LocationPlace));
                        return;
                    }

                    // The current key is passed along with the name to the duplicate check.
                    if (_dataService.LocationNameRepeated(Address.Place, _keyLocationPlace))
                    {
                        DialogService.MessageSimple(AppResources.LocationOption, string.Format(AppResources.LocationNameRepeated, Address.Place));
                        return;
                    }

                    LocationPlace location = new LocationPlace()
                    {

                        Address = Address.GetLocation(),
                        Place = Address.Place
                    };

                    if (string.IsNullOrEmpty(_keyLocationPlace))
                    {
                        // SetKey draws a key from the data service before the insert.
                        location.SetKey(_dataService);
                        _dataService.InsertLocation(location);
                    }
                    else
                    {
                        location.Key = _keyLocationPlace;
                        _dataService.UpdateLocation(location);
                    }
                }

                // Navigate back first, then hand the address and key to the parent.
                await Shell.Current.GoToAsync("..");

                if (_parent != null)
                    await _parent.SaveLocation(Address, _keyLocationPlace);
            }
            catch { }
        }

        private async Task Cancel()
        {
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// A null location is ignored.
        /// </summary>
        public void GotoLocation(Location? location, bool showData)
        {
            if (location == null)
                return;

            // Distances under 100 m become 500 m, for example 50 → 500 and 0 → 500, while 800
            // stays 800. The value is also written back to Address.Distance.
            int distance = Address.Distance < 100 ? 500 : Address.Distance;

            // Pin label is the place name, followed by ": address" when an address exists.
            string label = Address.Place;
            if (!string.IsNullOrEmpty(Address.Address))
                label += ": " + Address.Address;

            _map?.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromMeters(distance)));
            // Clearing first keeps a single pin on the map.
            _map?.Pins.Clear();

            _map?.Pins.Add(new Pin()
            {
                Type = PinType.Place,
                Position = new Position(location.Latitude, location.Longitude),
                Label = label,
            });

            // Passing false, as for the device position, keeps the coordinate fields unchanged.
            if (showData)
            {
                Address.Latitude = location.Latitude.ToString();
                Address.Longitude = location.Longitude.ToString();
            }

            Address.Distance = distance;
            LocationLast = location;
        }

        public async Task GotoMyLocationDefault()
        {
            try
            {
                // Medium accuracy with a 30-second timeout.
                var request2 = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(30));
                Location? location = await Geolocation.GetLocationAsync(request2);
                // Cached so SearchAddress can fall back to it when there is neither an address nor
                // coordinates.
                _locationDefault = location;

                if (_locationDefault != null)
                {
                    GotoLocation(_locationDefault, false);
                }
                else
                {
                    DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationError);
                }
            }
            catch (Exception)
            {
                DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationError);
            }
        }

        public async Task SearchAddress()
        {
            try
            {
                // Order of preference: address text, then typed coordinates, then the device
                // location.
                if (!string.IsNullOrEmpty(Address.Address))
                {
                    Location? location = (await Geocoding.GetLocationsAsync(Address.Address))?.FirstOrDefault();
                    if (location != null)
                    {
                        GotoLocation(location, true);
                    }
                    else
                    {
                        DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationAddressSearchError);
                    }
                }
                else if (!string.IsNullOrEmpty(Address.Latitude) && !string.IsNullOrEmpty(Address.Longitude))
                {
                    Location? location = new Location(Convert.ToDouble(Address.Latitude), Convert.ToDouble(Address.Longitude));

                    if (location != null)
                    {
                        GotoLocation(location, true);
                    }
                    else
                    {
                        DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationAddressSearchError);
                    }
                }
                else if (_locationDefault != null)
                {
                    GotoLocation(_locationDefault, false);
                }
            }
            catch (Exception)
            {
                DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationError);
            }
        }

        public async Task MarkPosition(Position position)
        {
            try
            {
                // Reverse geocodes the tapped point; the pin goes to the placemark's location,
                // which may differ from the tap.
                var placemark = (await Geocoding.GetPlacemarksAsync(position.Latitude, position.Longitude))?.FirstOrDefault();
                if (placemark != null)
                {
                    GotoLocation(placemark.Location, true);
                }
                else
                {
                    DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationAddressSearchError);
                }
            }
            catch (Exception)
            {
                DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationError);
            }
        }

        public async Task ProcessOptions()
        {
            try
            {
                List<string> options = new List<string>();

                // Navigation options are offered only when a point exists.
                if (LocationLast != null)
                {
                    options.Add(AppResources.LocationGoByCar);
                    options.Add(AppResources.LocationGoOnFoot);
                    options.Add(AppResources.LocationOpenMapApp);
                }

                if (!IsVisibleCoord)
                {
                    options.Add(AppResources.LocationViewCoordinates);
                }
                else
                {
                    options.Add(AppResources.LocationHideCoordinates);
                }

                // Delete is offered only when editing a saved place opened from the list.
                if (!string.IsNullOrEmpty(KeyLocationPlace) && IsParentList) //Solo para el listado
                {
                    options.Add(AppResources.ButtonDelete);
                }

                options.Add(AppResources.MessageActionForward);

                // The result is matched against the option labels; a result that matches none does
                // nothing.
                string selection = await DialogService.MessageActionSheetAsync("Pelican", options.ToArray());

                if (selection == AppResources.MessageActionForward)
                {
                    await Shell.Current.GoToAsync("..");

                    // The place name and its location string are wrapped as a single folder item
                    // to forward.
                    FolderItem item = new FolderItem() { TypeItem = FolderItemEnum.GetFolderItemLocationId(), OrderItem = 0, ItemSourceLocal = string.Empty, ItemSource = Address.Place, ItemSourceComplement = Address.GetLocation() };

                    await GroupNewViewModel.CopyListFolderItems(new List<FolderItem>() { item }, null, string.Empty, string.Empty);
                }

                else if (selection == AppResources.LocationGoByCar)
                {
                    var optionsLocation = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                    await Xamarin.Essentials.Map.OpenAsync(LocationLast, optionsLocation);
                }

                else if (selection == AppResources.LocationGoOnFoot)
                {
                    var optionsLocation = new MapLaunchOptions { NavigationMode = NavigationMode.Walking };
                    await Xamarin.Essentials.Map.OpenAsync(LocationLast, optionsLocation);
                }

                else if (selection == AppResources.LocationOpenMapApp)
                {
                    await Xamarin.Essentials.Map.OpenAsync(LocationLast);
                }

                else if (selection == AppResources.LocationViewCoordinates)
                {
                    IsVisibleCoord = true;
                }

                else if (selection == AppResources.LocationHideCoordinates)
                {
                    IsVisibleCoord = false;
                }

                else if (selection == AppResources.ButtonDelete)
                {
                    // Delete, then leave the page.
                    _dataService.DeleteLocation(_keyLocationPlace);
                    await Shell.Current.GoToAsync("..");
                }
            }
            catch
            {
                DialogService.MessageSimple("Pelican", string.Format(AppResources.ErrorMessage, "112"));
            }
        }

        private async Task ChoosePlace()
        {
            // Names of saved places fill the picker; the first place whose name matches the choice
            // is used.
            List<LocationPlace> listLocal = _dataService.GetLocations();

            if (listLocal.Count < 1)
            {
                DialogService.MessageSimple(AppResources.LocationOption, AppResources.LocationNotSaved);
                return;
            }

            List<string> listOptions = new List<string>();

            foreach (var local in listLocal)
            {
                listOptions.Add(local.Place);
            }

            string? result = await DialogService.MessageActionSheetAsync(AppResources.LocationOption, listOptions.ToArray());
            if (string.IsNullOrEmpty(result))
                return;

            LocationPlace? chosen = listLocal.Where(l => l.Place == result).FirstOrDefault();

            if (chosen != null)
            {
                // Flag set before moving to the chosen place.
                IsChoosingPlace = true;
                Location? loc = Address.InitLocation(chosen.Address);
                if (loc != null)
                {
                    GotoLocation(loc, true);
                }
            }
        }

        #endregion

        #region Métodos estáticos

        /// <summary>
        /// Inserts one sample place into the given data service, with a key from SetKey.
        /// </summary>
        public static void CreateMapExample(IDataService ds)
        {
            LocationPelican address = new LocationPelican()
            {
                Address = "Avenida de las Leyes y Avenida General Flores, 11800, Montevideo, Uruguay",
                Distance = 500,
                Latitude = "-34.890302",
                Longitude = "-56.1867382",
                Place = "Palacio Legislativo"
            };

            LocationPlace location = new LocationPlace()
            {
                Address = address.GetLocation(),
                Place = address.Place
            };
            location.SetKey(ds);
            ds.InsertLocation(location);
        }

        #endregion
    }
}
