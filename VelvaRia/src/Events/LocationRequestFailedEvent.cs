using System;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class LocationRequestFailedEvent : IMessage
    {
        public Exception exception { get; set; }
        public bool IsOnMainThread { get; set; }

        public LocationRequestFailedEvent(Exception ex, bool main)
        {
            exception = ex;
            IsOnMainThread = main;
        }
    }
}
