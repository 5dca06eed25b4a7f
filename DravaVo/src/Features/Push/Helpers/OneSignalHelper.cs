/*
 * Builds request models for a templated OneSignal push notification aimed at one recipient. Each
 * factory method wraps the given player id in a one-element list and pairs it with the same app id
 * and its own fixed template id. The template id is the only difference between the methods, and
 * nothing is sent here.
 */
using System.Collections.Generic;
using VelreVel.AppBackend.Model;

namespace DravaVo.Features.Push.Helpers
{
    /// <summary>
    /// https://documentation.onesignal.com/v3.0/reference
    /// </summary>
    public static class OneSignalHelper
    {
        public static OneSignalUserNotificationModel GetEnterOfficeNotification(string playerId)
        {
            // PlayerIds takes a list even for a single recipient, and a null playerId is added
            // as-is rather than rejected.
            List<string> list = new List<string>();
            list.Add(playerId);
            return new OneSignalUserNotificationModel()
            {
                OneSignalAppId = "YOUR_ONESIGNAL_APP_ID",
                PlayerIds = list,
                TemplateId = "4e29ff76-1979-4812-944f-38dab53fcbc8"
            };
        }

        /// <summary>
        /// Same shape as the enter-office request; only the template id differs.
        /// </summary>
        public static OneSignalUserNotificationModel GetEnterTorrarexNotification(string playerId)
        {
            List<string> list = new List<string>();
            list.Add(playerId);
            return new OneSignalUserNotificationModel()
            {
                OneSignalAppId = "YOUR_ONESIGNAL_APP_ID",
                PlayerIds = list,
                TemplateId = "d14040fd-06b1-4347-8cde-7ae85054dd12"
            };
        }

        /// <summary>
        /// Same shape again, with its own template id.
        /// </summary>
        public static OneSignalUserNotificationModel GetDwellTorrarexNotification(string playerId)
        {
            List<string> list = new List<string>();
            list.Add(playerId);
            return new OneSignalUserNotificationModel()
            {
                OneSignalAppId = "YOUR_ONESIGNAL_APP_ID",
                PlayerIds = list,
                TemplateId = "2ea1a3f6-ba76-4b39-afb4-f96aaeb018e0"
            };
        }
        
        /// <summary>
        /// Same shape again, with its own template id.
        /// </summary>
        public static OneSignalUserNotificationModel GetEnterWfpNotification(string playerId)
        {
            List<string> list = new List<string>();
            list.Add(playerId);
            return new OneSignalUserNotificationModel()
            {
                OneSignalAppId = "YOUR_ONESIGNAL_APP_ID",
                PlayerIds = list,
                TemplateId = "ff5f1e2e-b9c9-451b-af8c-55c9e4cade3e"
            };
        }
    }
}
