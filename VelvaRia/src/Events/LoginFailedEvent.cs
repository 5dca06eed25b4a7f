using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class LoginFailedEvent : IMessage
    {
        public bool IsOnMainThread { get; set; }

        public LoginFailedEvent(bool main)
        {
            IsOnMainThread = main;
        }
    }
}
