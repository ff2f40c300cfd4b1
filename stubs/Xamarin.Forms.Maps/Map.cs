// Stand-in for the Xamarin.Forms.Maps package, whose map is drawn by a platform renderer: the map view keeps its
// region and pins, and a tap on it comes in through SendMapClicked.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A map view.
    /// </summary>
    public class Map : View
    {
        /// <summary>
        /// Raised when the user taps the map.
        /// </summary>
        public event EventHandler<MapClickedEventArgs> MapClicked;

        /// <summary>
        /// The pins on the map.
        /// </summary>
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>
        /// The region on screen; null until the map is moved.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Shows the region.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
        }

        /// <summary>
        /// Reports a tap at the position, as the platform does.
        /// </summary>
        public void SendMapClicked(Position position) => MapClicked?.Invoke(this, new MapClickedEventArgs(position));
    }

    /// <summary>
    /// A tap on the map.
    /// </summary>
    public sealed class MapClickedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        /// <summary>
        /// Where the map was tapped.
        /// </summary>
        public Position Position { get; }
    }

    /// <summary>
    /// A pin on the map.
    /// </summary>
    public class Pin : Element
    {
        /// <summary>
        /// Kind of pin.
        /// </summary>
        public PinType Type { get; set; }

        /// <summary>
        /// Where it stands.
        /// </summary>
        public Position Position { get; set; }

        /// <summary>
        /// Its text.
        /// </summary>
        public string Label { get; set; }
    }

    /// <summary>
    /// Kind of pin.
    /// </summary>
    public enum PinType
    {
        /// <summary>Plain pin.</summary>
        Generic,
        /// <summary>A place.</summary>
        Place,
        /// <summary>A saved pin.</summary>
        SavedPin,
        /// <summary>A search result.</summary>
        SearchResult
    }

    /// <summary>
    /// A point on Earth in degrees.
    /// </summary>
    public readonly struct Position
    {
        /// <summary>
        /// Creates the position.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Degrees north.
        /// </summary>
        public double Latitude { get; }

        /// <summary>
        /// Degrees east.
        /// </summary>
        public double Longitude { get; }
    }

    /// <summary>
    /// A region of the map: a centre and a radius.
    /// </summary>
    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        /// <summary>
        /// Centre of the region.
        /// </summary>
        public Position Center { get; }

        /// <summary>
        /// Distance from the centre to the region's edge.
        /// </summary>
        public Distance Radius { get; }

        /// <summary>
        /// The region around the centre out to the radius.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    /// <summary>
    /// A distance on the map.
    /// </summary>
    public readonly struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        /// <summary>
        /// The distance in metres.
        /// </summary>
        public double Meters { get; }

        /// <summary>
        /// A distance in metres.
        /// </summary>
        public static Distance FromMeters(double meters) => new Distance(meters);
    }
}
