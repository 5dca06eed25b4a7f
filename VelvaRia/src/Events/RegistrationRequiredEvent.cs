using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class RegistrationRequiredEvent : IMessage
    {
        public string Description { get; set; }
        public bool IsOnMainThread { get; set; }

        public RegistrationRequiredEvent(string desc, bool main)
        {
            Description = desc;
            IsOnMainThread = main;
        }
    }
}
