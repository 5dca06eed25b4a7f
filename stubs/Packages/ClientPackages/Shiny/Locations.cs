// Stand-in for Shiny.Locations (not served): the device's position comes from the Essentials stand-in; monitored
// geofences are checked against it every second, and entering or leaving one is told to the app's geofence delegate
// (and to the host, which shows it). As on the device, the monitored regions and their states outlive the app's
// process: they are kept in the phone's data folder until the app stops monitoring them.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Shiny.Locations
{
    public enum GeofenceState
    {
        Unknown,
        Entered,
        Exited
    }

    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class Distance
    {
        public Distance(double totalKilometers)
        {
            TotalKilometers = totalKilometers;
        }

        public double TotalKilometers { get; }
    }

    public class GeofenceRegion
    {
        public GeofenceRegion(string identifier, Position center, Distance radius)
        {
            Identifier = identifier;
            Center = center;
            Radius = radius;
        }

        public string Identifier { get; }

        public Position Center { get; }

        public Distance Radius { get; }

        public bool NotifyOnEntry { get; set; } = true;

        public bool NotifyOnExit { get; set; } = true;

        public bool SingleUse { get; set; }
    }

    public interface IGeofenceDelegate
    {
        Task OnStatusChanged(GeofenceState newStatus, GeofenceRegion region);
    }

    public interface IGeofenceManager
    {
        Task<AccessState> RequestAccess();

        Task<IEnumerable<GeofenceRegion>> GetMonitorRegions();

        Task StartMonitoring(GeofenceRegion region);

        Task StopAllMonitoring();
    }

    public interface IGpsReading
    {
        Position Position { get; }
    }

    public interface IGpsManager
    {
        IObservable<IGpsReading> GetLastReadingOrCurrentPosition();

        IObservable<IGpsReading> GetCurrentPosition();
    }

    public class GeofenceManager : IGeofenceManager
    {
        /// <summary>For the host: each change told to the app's delegate ("Exited IDENTIFIER").</summary>
        public static event EventHandler<string> Told;

        private readonly IGeofenceDelegate _delegate;
        private readonly Dictionary<string, (GeofenceRegion Region, GeofenceState State)> _regions = new Dictionary<string, (GeofenceRegion, GeofenceState)>();
        private readonly Timer _timer;
        private readonly string _path = Path.Combine(StandIn.DataFolder, "geofences.json");

        public GeofenceManager(IGeofenceDelegate geofenceDelegate)
        {
            _delegate = geofenceDelegate;
            if (File.Exists(_path))
                foreach (var kept in JsonConvert.DeserializeObject<List<(GeofenceRegion Region, GeofenceState State)>>(File.ReadAllText(_path)))
                    _regions[kept.Region.Identifier] = kept;
            // Regions are checked by polling the position every second, not by the platform's own
            // geofence monitoring, so changes are seen only at this pace.
            _timer = new Timer(_ => Check(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public async Task<AccessState> RequestAccess()
        {
            var status = await Permissions.RequestAsync<Permissions.LocationAlways>();
            // Any answer but Granted gives Denied here, whereas Shiny can also report states such
            // as Restricted or Disabled.
            return status == PermissionStatus.Granted ? AccessState.Available : AccessState.Denied;
        }

        public Task<IEnumerable<GeofenceRegion>> GetMonitorRegions()
        {
            lock (_regions)
                return Task.FromResult<IEnumerable<GeofenceRegion>>(_regions.Values.Select(r => r.Region).ToList());
        }

        public Task StartMonitoring(GeofenceRegion region)
        {
            lock (_regions)
            {
                _regions[region.Identifier] = (region, GeofenceState.Unknown);
                Save();
            }
            return Task.CompletedTask;
        }

        public Task StopAllMonitoring()
        {
            lock (_regions)
            {
                _regions.Clear();
                Save();
            }
            return Task.CompletedTask;
        }

        /// <summary>Writes the regions with their states to the data folder (called under the lock).</summary>
        private void Save()
        {
            File.WriteAllText(_path, JsonConvert.SerializeObject(_regions.Values));
        }

        /// <summary>Compares the position with each region; a region entered (also at the start) or left is told.</summary>
        private void Check()
        {
            if (!Monitor.TryEnter(_timer))
                return;
            try
            {
                var here = Geolocation.GetLastKnownLocationAsync().Result;
                var changes = new List<(GeofenceRegion Region, GeofenceState State)>();
                lock (_regions)
                {
                    foreach (var (region, state) in _regions.Values.ToList())
                    {
                        var inside = Location.CalculateDistance(here, new Location(region.Center.Latitude, region.Center.Longitude), DistanceUnits.Kilometers) <= region.Radius.TotalKilometers;
                        var now = inside ? GeofenceState.Entered : GeofenceState.Exited;
                        var told = now != state && (inside || state != GeofenceState.Unknown) && (inside ? region.NotifyOnEntry : region.NotifyOnExit);
                        _regions[region.Identifier] = (region, now);
                        if (!told)
                            continue;
                        changes.Add((region, now));
                        if (region.SingleUse)
                            _regions.Remove(region.Identifier);
                    }
                    if (changes.Count > 0)
                        Save();
                }
                foreach (var (region, state) in changes)
                {
                    Told?.Invoke(this, state + " " + region.Identifier);
                    _delegate.OnStatusChanged(state, region).Wait();
                }
            }
            catch (Exception)
            {
                // The next tick tries again, as the platform would.
            }
            finally
            {
                Monitor.Exit(_timer);
            }
        }
    }

    internal class GpsManager : IGpsManager
    {
        private IGpsReading _last;

        public IObservable<IGpsReading> GetLastReadingOrCurrentPosition()
        {
            return _last != null ? Observable.Return(_last) : GetCurrentPosition();
        }

        public IObservable<IGpsReading> GetCurrentPosition()
        {
            return Observable.FromAsync(async () =>
            {
                // Takes the last known location rather than waiting for a fresh fix as Shiny's GPS
                // manager does.
                var location = await Geolocation.GetLastKnownLocationAsync();
                return _last = new GpsReading(new Position(location.Latitude, location.Longitude));
            });
        }

        private class GpsReading : IGpsReading
        {
            public GpsReading(Position position)
            {
                Position = position;
            }

            public Position Position { get; }
        }
    }
}
