// Stand-in for Xamarin.Essentials: positions, distances, the device's position and a small place list.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double CalculateDistance(Location other, DistanceUnits units) => CalculateDistance(this, other, units);

        /// <summary>Great-circle distance (haversine).</summary>
        public static double CalculateDistance(Location a, Location b, DistanceUnits units)
        {
            const double earthRadiusKm = 6371.0;
            double rad(double deg) => deg * Math.PI / 180.0;
            var dLat = rad(b.Latitude - a.Latitude);
            var dLon = rad(b.Longitude - a.Longitude);
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(rad(a.Latitude)) * Math.Cos(rad(b.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = 2 * earthRadiusKm * Math.Asin(Math.Sqrt(h));
            return units == DistanceUnits.Kilometers ? km : km / 1.609344;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The request is ignored here; the real Geolocation honours its accuracy and Timeout.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(StandIn.Position);

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(StandIn.Position);
    }

    /// <summary>Looks a place name or postal code up in the stand-in's place list.</summary>
    public static class Geocoding
    {
        private class Place
        {
            public string Name { get; set; }
            public List<string> PostalCodes { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        private static readonly Lazy<List<Place>> _places = new Lazy<List<Place>>(() =>
        {
            using (var stream = typeof(Geocoding).Assembly.GetManifestResourceStream("places.json"))
            using (var reader = new StreamReader(stream))
                return JsonConvert.DeserializeObject<List<Place>>(reader.ReadToEnd());
        });

        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            // Only the text before the first comma is matched, by prefix, against the bundled
            // list; the real Geocoding asks the platform geocoder.
            var query = (address ?? string.Empty).Split(',')[0].Trim();
            var hits = _places.Value
                .Where(p => query.Length > 0 && (p.Name.StartsWith(query, StringComparison.CurrentCultureIgnoreCase)
                    || p.PostalCodes.Any(c => c.StartsWith(query, StringComparison.Ordinal))))
                .Select(p => new Location(p.Latitude, p.Longitude))
                .ToList();
            return Task.FromResult<IEnumerable<Location>>(hits);
        }
    }

    /// <summary>The device has no such feature (such as location).</summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
