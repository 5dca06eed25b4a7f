/*
 * Signal-only message whose sole content is the thread flag.
 */
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class TrackingTransparencyCheckEvent: IMessage
    {
        // IMessage
        public bool IsOnMainThread { get; set; }

        public TrackingTransparencyCheckEvent(bool main)
        {
            IsOnMainThread = main;
        }
    }
}
