/*
 * A form field that edits or displays a place name and a street address, with a map mark that
 * opens a location picker. The Place and Address bindable properties stay in sync with both the
 * editable entries and the read-only labels, and typing in an entry writes back into them.
 * AddressMap holds a serialized location; whenever it or IsReadOnly changes, the map mark's
 * visibility and glyph are recomputed from whether that location has a position. Tapping the mark
 * hands the current values to MessageActionsViewModel.LocationAttachmentAsync, and SaveLocation
 * writes a chosen location back into all three properties.
 */
using Plugin.FirebasePushNotification;
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldAddressControl : ContentView, ILocationConnect
    {
        public ViewFieldAddressControl()
        {
            InitializeComponent();
            // Captions are built once from localized resources with a trailing colon; they are not
            // refreshed if the culture changes later.
            labelPlace.Text = AppResources.LocationPlace + ":";
            labelAddress.Text = AppResources.MeetingAddress + ":";
        }

        /// <summary>
        /// Two-way, so text typed into entryPlace flows out to the bound view model through
        /// entryPlace_TextChanged.
        /// </summary>
        public static readonly BindableProperty PlaceProperty =
           BindableProperty.Create("Place", typeof(string),
                typeof(ViewFieldAddressControl), string.Empty, BindingMode.TwoWay, null,
                SetPlace);

        public string Place
        {
            get { return (string)GetValue(PlaceProperty); }
            set { SetValue(PlaceProperty, value); }
        }

        /// <summary>
        /// Copies the new value into both the entry and its read-only label so either view shows
        /// it. Typing sets Place to the entry's own text, so writing it back leaves the text
        /// unchanged and the loop stops there.
        /// </summary>
        private static void SetPlace(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldAddressControl control = bindable as ViewFieldAddressControl;

            if (control != null)
            {
                if (newValue == null || string.IsNullOrEmpty(newValue.ToString()))
                {
                    control.entryPlace.Text = string.Empty;
                    control.entryLabelPlace.Text = string.Empty;
                    // The saved map location is discarded only when both text fields are empty.
                    // For example, clearing Place while Address is already empty sets AddressMap
                    // to empty, which runs SetAddressMap and updates the mark.
                    if (string.IsNullOrEmpty(control.Address)) control.AddressMap = string.Empty;
                    return;
                }
                else
                {
                    control.entryPlace.Text = newValue.ToString();
                    control.entryLabelPlace.Text = newValue.ToString();
                }
            }
        }

        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create("Address", typeof(string),
                 typeof(ViewFieldAddressControl), string.Empty, BindingMode.TwoWay, null,
                 SetAddress);

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        /// <summary>
        /// Mirrors SetPlace for the address pair; AddressMap is cleared only if Place is also
        /// empty.
        /// </summary>
        private static void SetAddress(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldAddressControl control = bindable as ViewFieldAddressControl;

            if (control != null)
            {
                if (newValue == null || string.IsNullOrEmpty(newValue.ToString()))
                {
                    control.entryAddress.Text = string.Empty;
                    control.entryLabelAddress.Text = string.Empty;
                    if (string.IsNullOrEmpty(control.Place)) control.AddressMap = string.Empty;
                    return;
                }
                else
                {
                    control.entryAddress.Text = newValue.ToString();
                    control.entryLabelAddress.Text = newValue.ToString();
                }
            }
        }

        /// <summary>
        /// The default colour is looked up from the "Gray10" resource when the class is first
        /// initialised, not per instance.
        /// </summary>
        public static readonly BindableProperty ColorUnfocusedProperty =
            BindableProperty.Create("ColorUnfocused", typeof(Color),
                typeof(ViewFieldAddressControl), ResourceHelper.FindResource<Color>("Gray10"), BindingMode.OneWay, null,
                null);

        public Color ColorUnfocused
        {
            get { return (Color)GetValue(ColorUnfocusedProperty); }
            set { SetValue(ColorUnfocusedProperty, value); }
        }

        public static readonly BindableProperty ColorFocusedProperty =
            BindableProperty.Create("ColorFocused", typeof(Color),
                typeof(ViewFieldAddressControl), ResourceHelper.FindResource<Color>("AccentColor"), BindingMode.OneWay, null,
                SetColorFocused);

        /// <summary>
        /// Only recolours the two captions. The field underline boxes pick up ColorFocused later,
        /// in the focus handlers. The callback does not run for the default value, so the captions
        /// keep their XAML colour until ColorFocused is set.
        /// </summary>
        private static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldAddressControl control = bindable as ViewFieldAddressControl;

            if (control != null)
            {
                control.labelPlace.TextColor = (Color)newValue;
                control.labelAddress.TextColor = (Color)newValue;
            }
        }

        public Color ColorFocused
        {
            get { return (Color)GetValue(ColorFocusedProperty); }
            set { SetValue(ColorFocusedProperty, value); }
        }

        /// <summary>
        /// Switches the underline box under the place entry between the focused and unfocused
        /// colours as focus moves in and out.
        /// </summary>
        private void entryPlace_Focused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
                boxFieldPlace.BackgroundColor = ColorFocused;
            else
                boxFieldPlace.BackgroundColor = ColorUnfocused;
        }

        private void entryPlace_TextChanged(object sender, TextChangedEventArgs e)
        {
            Place = e.NewTextValue;
        }

        private void entryAddress_Focused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
                boxFieldAddress.BackgroundColor = ColorFocused;
            else
                boxFieldAddress.BackgroundColor = ColorUnfocused;
        }

        private void entryAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            Address = e.NewTextValue;
        }

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create("IsReadOnly", typeof(bool),
                typeof(ViewFieldAddressControl), false, BindingMode.OneWay, null,
                SetIsReadOnly);

        /// <summary>
        /// Read-only mode hides the entries and shows their labels instead. The mark is shown only
        /// when AddressMap decodes to a position, so there is nothing to open otherwise. Editable
        /// mode always shows the mark so the user can pick a location, and uses the glyph to tell
        /// whether one is already set.
        /// </summary>
        private static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldAddressControl control = bindable as ViewFieldAddressControl;

            if (control != null)
            {
                if ((bool)newValue)
                {
                    control.entryPlace.IsReadOnly = (bool)newValue;
                    control.entryPlace.Placeholder = string.Empty;
                    control.entryPlace.IsVisible = false;
                    control.entryLabelPlace.IsVisible = true;

                    control.entryAddress.IsReadOnly = (bool)newValue;
                    control.entryAddress.Placeholder = string.Empty;
                    control.entryAddress.IsVisible = false;
                    control.entryLabelAddress.IsVisible = true;

                    // GetLocationPelican parses the current AddressMap string; HasPosition decides
                    // which of the two glyphs is used.
                    if (LocationPelican.GetLocationPelican(control.AddressMap).HasPosition())
                    {
                        control.mapMark.IsVisible = true;
                        control.mapMark.Text = "\uF34E";
                    }
                    else
                    {
                        control.mapMark.IsVisible = false;
                        control.mapMark.Text = "\uF7D8";
                    }
                }
                else
                {
                    control.entryPlace.IsReadOnly = (bool)newValue;
                    control.entryPlace.Placeholder = AppResources.FieldEntryPlaceholder;
                    control.entryPlace.IsVisible = true;
                    control.entryLabelPlace.IsVisible = false;

                    control.entryAddress.IsReadOnly = (bool)newValue;
                    control.entryAddress.Placeholder = AppResources.FieldEntryPlaceholder;
                    control.entryAddress.IsVisible = true;
                    control.entryLabelAddress.IsVisible = false;

                    control.mapMark.IsVisible = true;
                    if (LocationPelican.GetLocationPelican(control.AddressMap).HasPosition())
                        control.mapMark.Text = "\uF34E";
                    else
                        control.mapMark.Text = "\uF7D8";
                }
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Guards the real handler: in read-only mode without a position the mark is hidden, and a
        /// tap on its area does nothing.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            if (mapMark.IsVisible)
                TapGestureRecognizer_Tapped(sender, e);
        }

        /// <summary>
        /// Any exception from building or opening the location picker is swallowed, so a failed tap
        /// leaves the control unchanged.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // With no text at all, the picker is opened with no locations and index -1.
                if (string.IsNullOrEmpty(Place) && string.IsNullOrEmpty(Address))
                {
                    await MessageActionsViewModel.LocationAttachmentAsync(this, null, -1, IsReadOnly, string.Empty);
                    return;
                }

                List<String> locations = new List<string>();
                // Without a saved AddressMap, the location is built from the typed text alone.
                if (string.IsNullOrEmpty(AddressMap))
                {
                    LocationPelican locationPelican = new LocationPelican();
                    locationPelican.Place = Place;
                    locationPelican.Address = Address;
                    locations.Add(locationPelican.GetLocation());
                }
                else
                {
                    LocationPelican locationPelican = new LocationPelican();
                    // Restores the saved location first, then overwrites its place and address
                    // with the current text so edits made after saving are sent too.
                    locationPelican.InitLocation(AddressMap);
                    locationPelican.Place = Place;
                    locationPelican.Address = Address;
                    locations.Add(locationPelican.GetLocation());
                }

                // Index 0 selects the single entry in the list; the control passes itself, which
                // implements ILocationConnect.
                await MessageActionsViewModel.LocationAttachmentAsync(this, locations, 0, IsReadOnly, string.Empty);
            }
            catch (Exception)
            {
            }
        }

        public static readonly BindableProperty AddressMapProperty =
            BindableProperty.Create("AddressMap", typeof(string),
                 typeof(ViewFieldAddressControl), string.Empty, BindingMode.TwoWay, null,
                 SetAddressMap);

        /// <summary>
        /// Reads control.AddressMap, which already holds newValue when this callback runs. The same
        /// visibility and glyph rules as SetIsReadOnly apply, so the two stay consistent whichever
        /// property changes last.
        /// </summary>
        private static void SetAddressMap(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldAddressControl control = bindable as ViewFieldAddressControl;

            if (control != null)
            {
                LocationPelican locationPelican = LocationPelican.GetLocationPelican(control.AddressMap);

                if (control.IsReadOnly)
                {
                    if (!locationPelican.HasPosition())
                    {
                        control.mapMark.IsVisible = false;
                    }
                    else
                    {
                        control.mapMark.IsVisible = true;
                        control.mapMark.Text = "\uF34E";
                    }
                }
                else
                {
                    control.mapMark.IsVisible = true;
                    if (!locationPelican.HasPosition())
                    {
                        control.mapMark.Text = "\uF7D8";
                    }
                    else
                    {
                        control.mapMark.Text = "\uF34E";
                    }
                }
            }
        }

        public string AddressMap
        {
            get { return (string)GetValue(AddressMapProperty); }
            set { SetValue(AddressMapProperty, value); }
        }
        /// <summary>
        /// AddressMap is assigned before Place and Address. If both bodies come back empty while
        /// the current text differs, the SetPlace and SetAddress callbacks then clear AddressMap
        /// again. The method completes synchronously and returns an already-finished task.
        /// </summary>
        public Task SaveLocation(LocationPelican locationPelican, string keyChanged)
        {
            AddressMap = locationPelican.GetLocation();
            Place = locationPelican.GetPlaceBody();
            Address = locationPelican.GetAddressBody();
            return Task.CompletedTask;
        }
    }
}
