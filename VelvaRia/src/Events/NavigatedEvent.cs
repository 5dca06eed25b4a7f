using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class NavigatedEvent : IMessage
    {
        public string Target { get; set; }
        public bool IsOnMainThread { get; set; }

        public NavigatedEvent(string target, bool main)
        {
            Target = target;
            IsOnMainThread = main;
        }
    }
}
