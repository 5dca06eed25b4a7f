using System.Collections.Generic;

namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// A push registration: the OneSignal player of an app user.
    /// </summary>
    public class RegisteredPushUser
    {
        public string Id { get; set; }
        public string PlayerId { get; set; }
        public string AppUserId { get; set; }
    }

    public class OneSignalUserNotificationModel
    {
        public string OneSignalAppId { get; set; }
        public List<string> PlayerIds { get; set; }
        public string TemplateId { get; set; }
    }
}
