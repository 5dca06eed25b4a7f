using VelreVel.AppBackend.Model;
using DravaVo.Features.Push;
using VelvaRia;
using Shiny;
using Shiny.Locations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Xamarin.Essentials;
using GeofenceRegion = VelreVel.AppBackend.Model.GeofenceRegion;

namespace DravaVo.Features.Geofencing.Jobs
{
	/// <summary>
	/// Base for the geofence jobs. It holds the rule that only regions within
	/// UserRadiusInKilometers of the user are monitored, so the monitored set follows the user's
	/// position.
	/// </summary>
	public abstract class GeofenceJob
	{
        IGpsManager gpsManager;
        static Location lastSelectionLocation; // Position at which the monitored regions were last selected.
        protected readonly double UserRadiusInKilometers = 50.0; // Only geofences within this radius around the user are monitored.

		protected GeofenceJob() =>
			gpsManager = ShinyHost.Resolve<IGpsManager>();

		/// <summary>
		/// Monitors only the incoming geofences that are near the user's location.
        /// All monitored geofences are stopped before the new ones are started.
		/// </summary>
        /// <param name="newGeofences">Enumerable collection</param>
		protected async void MonitorNearbyGeofences(IEnumerable<GeofenceRegion> newGeofences)
        {
            var tag = $"{this}.{nameof(MonitorNearbyGeofences)}";

            try
            {
                var geofenceManager = ShinyHost.Resolve<IGeofenceManager>();
                // First stop geofence monitoring.
                await geofenceManager.StopAllMonitoring();
                // Monitoring is already stopped at this point, so an early return here or below
                // leaves no geofences monitored until the next run.
                if (gpsManager is null)
                    return;

                // Check if the geofence access is granted from the user.
                if (Task.Run(() => geofenceManager.RequestAccess()).Result != AccessState.Available)
                    return;

                // Now get the latest location from the device.
                var location = gpsManager.GetLastReadingOrCurrentPosition().ToTask().Result;
                if (location == null ||
                    location.Position == null)
                    return;

                var latitude = location.Position.Latitude;
                var longitude = location.Position.Longitude;
                var currentLocation = new Location(latitude, longitude);
                lastSelectionLocation = currentLocation;

                // Loop through all given geofences.
				foreach (var entry in newGeofences)
				{
					// The distance is measured to the region's centre, not its edge. A centre 52
					// km away with a 5 km radius is skipped even though its edge is 47 km away.
					if (Location.CalculateDistance(currentLocation, new Location(entry.Position.Latitude, entry.Position.Longitude), DistanceUnits.Kilometers) > UserRadiusInKilometers)
						continue;

					// Radius is converted through TotalKilometers into a Shiny Distance built from
					// kilometres, so a 500 m region becomes 0.5.
					var geofence = new Shiny.Locations.GeofenceRegion(entry.Identifier, new Shiny.Locations.Position(entry.Position.Latitude, entry.Position.Longitude),
						new Distance(entry.Radius.TotalKilometers))
					{
						NotifyOnEntry = true,
						NotifyOnExit = true,
						SingleUse = false
					};

					// Start checking this geofence now.
					await geofenceManager.StartMonitoring(geofence);
				}
			}
			catch (Exception ex)
			{
				// Errors are only tracked and never rethrown. Because the method is async void,
				// the caller cannot await it or see a failure.
				Track.Exception(tag, ex);
			}
		}

		/// <summary>
		/// Gets the current location and reselects the nearby geofences when the user has moved 30 km or more.
		/// </summary>
		protected async Task RefreshGeofencesIfMovedAsync()
        {
            var tag = $"{this}.RefreshGeofencesIfMoved";

            try
            {
                var geofenceManager = ShinyHost.Resolve<IGeofenceManager>();
				if (gpsManager is null)
					return;

				// Check if the geofence access is granted from the user.
				if (Task.Run(() => geofenceManager.RequestAccess()).Result != AccessState.Available)
					return;

				// Get the last known location. This is cache value.
				var lastKnownGpsReading = gpsManager.GetLastReadingOrCurrentPosition().ToTask().Result;
                // Get the current position in real-time.
                var currentGpsReading = gpsManager.GetCurrentPosition().ToTask().Result;
				// Both readings are needed for the comparison. If either is missing, the current
				// monitoring stays as it is.
				if (lastKnownGpsReading == null ||
					currentGpsReading == null)
					return;

                var referenceLocation = lastSelectionLocation ?? new Location(lastKnownGpsReading.Position.Latitude, lastKnownGpsReading.Position.Longitude);
                // Compare the distance from the last entry. If lower than 30 km nothing is changed.
                var toLastLocationDistance = Location.CalculateDistance(new Location(currentGpsReading.Position.Latitude,
                    currentGpsReading.Position.Longitude), referenceLocation, DistanceUnits.Kilometers);

                // Movement under 30 km keeps the existing regions. This threshold is smaller than
                // the 50 km selection radius, so regions near the old edge are reselected before
                // the user reaches them.
                if (toLastLocationDistance >= 30.0)
                {
                    // Differs too much. Getting the geofences computed and uses a new geolocation and sorts it.
					var geofences = Task.Run(() => Gateway.Instance.Storage.LocalDrive.GetCurrentGeofences()).Result;
                    // Watching is rebuilt from the saved list only, with no network call. The call
                    // is not awaited, so this method can return before monitoring restarts.
                    MonitorNearbyGeofences(geofences);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
		}

        /// <summary>
        /// Makes a weekly full update of geofences. It will save all received geofences.
        /// </summary>
        protected void WeeklyUpdate()
        {
            var tag = string.Format($"{this}.{nameof(WeeklyUpdate)}");

            try
            {
				var geofences = ServiceManager.Instance.GetAllGeofences();
				// With a null result the saved list and current monitoring are kept unchanged.
				if (geofences != null)
                {
                    // The list is saved before monitoring is set up, so the 30 km reset reads the
                    // newest list.
                    Gateway.Instance.Storage.SaveGeofenceListCollection(geofences.ToList());
                    // Set up the geofences.
                    MonitorNearbyGeofences(geofences);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
	}
}
