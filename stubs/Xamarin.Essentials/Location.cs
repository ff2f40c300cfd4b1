// Stand-in for Xamarin.Essentials Location, Geolocation, Geocoding and Map: the device position comes from
// environment variable ZALTAZO_LOCATION ("lat,lon"), and opening the maps app is printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A place on Earth.
    /// </summary>
    public class Location
    {
        /// <summary>
        /// Creates the place.
        /// </summary>
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Degrees north.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Degrees east.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Reads "lat,lon" in invariant numbers; null when the text is not that.
        /// </summary>
        internal static Location Parse(string text)
        {
            string[] parts = (text ?? string.Empty).Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude)
                && Math.Abs(latitude) <= 90 && Math.Abs(longitude) <= 180)
            {
                return new Location(latitude, longitude);
            }
            return null;
        }

        /// <inheritdoc/>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
    }

    /// <summary>
    /// The device's position.
    /// </summary>
    public static class Geolocation
    {
        /// <summary>
        /// The position in ZALTAZO_LOCATION ("lat,lon"); null when it is unset, as on a device without a fix.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
            => Task.FromResult(Location.Parse(Environment.GetEnvironmentVariable("ZALTAZO_LOCATION")));
    }

    /// <summary>
    /// How and how long to look for the position.
    /// </summary>
    public class GeolocationRequest
    {
        /// <summary>
        /// Creates the request.
        /// </summary>
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        /// <summary>
        /// Wanted accuracy.
        /// </summary>
        public GeolocationAccuracy DesiredAccuracy { get; set; }

        /// <summary>
        /// Longest wait.
        /// </summary>
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>
    /// Position accuracy.
    /// </summary>
    public enum GeolocationAccuracy
    {
        /// <summary>Platform default.</summary>
        Default,
        /// <summary>Lowest.</summary>
        Lowest,
        /// <summary>Low.</summary>
        Low,
        /// <summary>Medium.</summary>
        Medium,
        /// <summary>High.</summary>
        High,
        /// <summary>Best.</summary>
        Best
    }

    /// <summary>
    /// Between addresses and positions. This machine has no address database: only coordinates are understood.
    /// </summary>
    public static class Geocoding
    {
        /// <summary>
        /// The place named by "lat,lon" text; no result for any other address.
        /// </summary>
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var location = Location.Parse(address);
            return Task.FromResult(location == null ? Enumerable.Empty<Location>() : new[] { location });
        }

        /// <summary>
        /// The place at the position.
        /// </summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
            => Task.FromResult<IEnumerable<Placemark>>(new[] { new Placemark { Location = new Location(latitude, longitude) } });
    }

    /// <summary>
    /// A place found by geocoding.
    /// </summary>
    public class Placemark
    {
        /// <summary>
        /// Its position.
        /// </summary>
        public Location Location { get; set; }
    }

    /// <summary>
    /// The maps app.
    /// </summary>
    public static class Map
    {
        /// <summary>
        /// Hands the place to the maps app.
        /// </summary>
        public static Task OpenAsync(Location location) => OpenAsync(location, new MapLaunchOptions());

        /// <summary>
        /// Hands the place and the way of travel to the maps app.
        /// </summary>
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            Console.WriteLine($"[device] open map at {location} ({options.NavigationMode})");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// How the maps app opens.
    /// </summary>
    public class MapLaunchOptions
    {
        /// <summary>
        /// Way of travel for directions; None shows the place.
        /// </summary>
        public NavigationMode NavigationMode { get; set; }
    }

    /// <summary>
    /// Way of travel.
    /// </summary>
    public enum NavigationMode
    {
        /// <summary>No directions.</summary>
        None,
        /// <summary>The app's default.</summary>
        Default,
        /// <summary>Cycling.</summary>
        Bicycling,
        /// <summary>Driving.</summary>
        Driving,
        /// <summary>Public transport.</summary>
        Transit,
        /// <summary>Walking.</summary>
        Walking
    }
}
