/*
 * Receives geofence state changes from Shiny, finds the locally stored geofence whose Identifier
 * matches the region, and passes the region identifier and that geofence's Id to the shared
 * ServiceManager. Entered and Exited go to their own handlers, and every other state counts as
 * lingering. Any exception, including a failed lookup, is logged and not rethrown.
 */
using VelreVel.AppBackend.Model;
using DravaVo.Features.Push;
using VelvaRia;
using Shiny.Locations;
using Shiny.Notifications;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using GeofenceRegion = Shiny.Locations.GeofenceRegion;
using GeofenceState = Shiny.Locations.GeofenceState;

namespace DravaVo.Features.Geofencing
{
    public class GeofenceDelegate : IGeofenceDelegate
    {
        readonly INotificationManager notificationManager;
        ServiceManager serviceManager => ServiceManager.Instance;

        public async Task OnStatusChanged(GeofenceState newStatus, GeofenceRegion region)
        {            
            var methodName = $"{this}.OnStatusChanged";
            try
            {
                Track.Info(methodName, $"{newStatus} {region.Identifier}");
                // Loads the stored geofences by blocking on a background task, so the match below
                // runs on the full list.
                var geofences = Task.Run(() => Gateway.Instance.Storage.LocalDrive.GetCurrentGeofences()).Result;
                // First throws when no stored geofence has this identifier, so no ServiceManager
                // call is made and the catch logs the error.
                var geofence = geofences.Where(f => f.Identifier.Equals(region.Identifier)).First();
                if (newStatus == GeofenceState.Entered) serviceManager.OnGeofenceEntered(region.Identifier, geofence.Id);
                else if (newStatus == GeofenceState.Exited) serviceManager.OnGeofenceExited(region.Identifier, geofence.Id);
                else serviceManager.OnGeofenceLingered(region.Identifier, geofence.Id);
            }
            catch (Exception ex)
            {
                Track.Exception(methodName, ex);
            }
        }
    }
}
