using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class LogoutEvent : IMessage
    {
        public bool IsOnMainThread { get; set; }

        public LogoutEvent(bool main)
        {
            IsOnMainThread = main;
        }
    }
}
