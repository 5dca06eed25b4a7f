using System;

namespace VelreVel.AppBackend.Model
{
    public class GeofenceRegion
    {
        public string Id { get; set; }
        public string Identifier { get; set; }
        /// <summary>
        /// Stays null until set; GeofenceCenter holds the coordinates as doubles.
        /// </summary>
        public GeofenceCenter Position { get; set; }
        public GeofenceRadius Radius { get; set; }
    }

    public class GeofenceCenter
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class GeofenceRadius
    {
        /// <summary>
        /// Kilometres; for example, 0.5 is a radius of 500 metres.
        /// </summary>
        public double TotalKilometers { get; set; }
    }

    public enum GeofenceState
    {
        /// <summary>
        /// Entered is 0, so a request with no state set reports Entered.
        /// </summary>
        Entered,
        Exited,
        Lingered
    }

    public class GeofenceEventRequest
    {
        public string AppUserId { get; set; }
        public string GeofenceId { get; set; }
        public GeofenceState State { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
