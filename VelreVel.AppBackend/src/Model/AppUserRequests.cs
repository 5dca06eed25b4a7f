using System;

namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// Looks a user up by the padded, encoded account number in Reference.
    /// </summary>
    public class AppUserByRossoRequest
    {
        public string AppId { get; set; }
        public long Timestamp { get; set; }
        public string Reference { get; set; }
    }

    /// <summary>
    /// Looks a user up by account number ("r") or push player id ("o").
    /// </summary>
    public class AppUserRequest : AppUserByRossoRequest
    {
        public string ReferenceType { get; set; }
    }

    public class AppUserBasedRequest
    {
        public string AppUserId { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public enum RequestType
    {
        ROSSO,
        ONE_SIGNAL
    }
}
