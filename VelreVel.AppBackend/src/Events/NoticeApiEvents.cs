/*
 * Holds the delegate for finished app notice requests; raising it with no subscribers does
 * nothing.
 */
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class NoticeApiEvents
    {
        public EventHandler<AppNoticeEventArgs> RequestComplete;
        public void RaiseRequestCompleteEvent(Object sender, AppNoticeEventArgs e)
        {
            RequestComplete?.Invoke(sender, e);
        }
    }
}
