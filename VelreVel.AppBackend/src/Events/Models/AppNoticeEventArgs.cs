/*
 * Event data for an app notice lookup: whether a notice is available, the notice itself and the
 * request time.
 */
using VelreVel.AppBackend.Model;
using System;

namespace VelreVel.AppBackend.Events.Models
{
    public class AppNoticeEventArgs
        : EventArgs
    {
        public bool IsAvailable { get; set; }
        public AppNoticeModel Notice { get; set; }
        public DateTime RequestedAt { get; set; }

        /// <summary>
        /// Leaves Notice null, so handlers must check it even when available is true.
        /// </summary>
        public AppNoticeEventArgs(bool available, DateTime requestedAt)
        {
            IsAvailable = available;
            Notice = null;
            RequestedAt = requestedAt;
        }
        public AppNoticeEventArgs(bool available, AppNoticeModel notice, DateTime requestedAt)
        {
            IsAvailable = available;
            Notice = notice;
            RequestedAt = requestedAt;
        }
    }
}
