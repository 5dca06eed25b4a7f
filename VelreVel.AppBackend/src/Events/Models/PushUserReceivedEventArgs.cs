/*
 * Event data carrying a registered push user. The parameterless constructor leaves PushUser null,
 * so handlers should check it.
 */
using VelreVel.AppBackend.Model;
using System;

namespace VelreVel.AppBackend.Events.Models
{
    public class PushUserReceivedEventArgs
       : EventArgs
    {
        public RegisteredPushUser PushUser { get; set; }

        public PushUserReceivedEventArgs()
            : base()
        {

        }

        public PushUserReceivedEventArgs(RegisteredPushUser pushUser)
        {
            PushUser = pushUser;
        }
    }
}
