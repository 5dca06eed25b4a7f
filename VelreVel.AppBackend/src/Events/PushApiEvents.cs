/*
 * Holds the delegate notified when a registered push user is received; raising it without
 * subscribers does nothing.
 */
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class PushApiEvents
    {
        public EventHandler<PushUserReceivedEventArgs> PushUserReceived;
        public void RaisePushUserReceivedEvent(object sender, PushUserReceivedEventArgs e)
        {
            PushUserReceived?.Invoke(sender, e);
        }
    }
}
