/*
 * Holds three version delegates. The latest-version and requested-version delegates share
 * VersionReceivedEventArgs, while the list delegate gets VersionListReceivedEventArgs. Each raise
 * method does nothing when no handler is attached.
 */
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class VersionApiEvents
    {
        /// <summary>
        /// These are public delegate fields, not events, so assigning with = replaces every
        /// existing handler instead of adding one.
        /// </summary>
        public EventHandler<VersionReceivedEventArgs> LatestVersionReceived;
        public EventHandler<VersionReceivedEventArgs> RequestedVersionReceived;
        public EventHandler<VersionListReceivedEventArgs> VersionListReceived;

        public void RaiseLatestVersionReceivedEvent(object sender, VersionReceivedEventArgs e)
        {
            LatestVersionReceived?.Invoke(sender, e);
        }

        public void RaiseRequestedVersionReceivedEvent(object sender, VersionReceivedEventArgs e)
        {
            RequestedVersionReceived?.Invoke(sender, e);
        }

        public void RaiseVersionListReceivedEvent(object sender, VersionListReceivedEventArgs e)
        {
            VersionListReceived?.Invoke(sender, e);
        }
    }
}
