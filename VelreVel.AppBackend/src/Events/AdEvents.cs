/*
 * Holds the delegate notified when an ad request finishes; raising it with no subscribers does
 * nothing.
 */
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class AdEvents
    {
        public EventHandler<AdEventArgs> RequestComplete;
        public void RaiseRequestCompleteEvent(Object sender, AdEventArgs e)
        {
            RequestComplete?.Invoke(sender, e);
        }
    }
}
