using System.Collections.Generic;
using VelreVel.AppBackend.Model;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class CurrentGeofenceListLoadedEvent : IMessage
    {
        public List<GeofenceRegion> GeofenceRegions { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// The list is kept as given, not copied; IsOnMainThread stays false.
        /// </summary>
        public CurrentGeofenceListLoadedEvent(List<GeofenceRegion> geofenceRegions)
        {
            GeofenceRegions = geofenceRegions;
        }
    }
}
