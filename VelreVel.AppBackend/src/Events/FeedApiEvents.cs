/*
 * Holds the feed request delegate; raising it runs the attached handlers synchronously, or does
 * nothing if none are attached.
 */
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class FeedApiEvents
    {
        public EventHandler<FeedEventArgs> RequestComplete;
        public void RaiseRequestCompleteEvent(Object sender, FeedEventArgs e)
        {
            RequestComplete?.Invoke(sender, e);
        }
    }
}
