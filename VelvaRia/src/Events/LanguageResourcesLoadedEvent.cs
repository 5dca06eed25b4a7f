using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class LanguageResourcesLoadedEvent : IMessage
    {
        public bool IsOnMainThread { get; set; }

        public LanguageResourcesLoadedEvent(bool main)
        {
            IsOnMainThread = main;
        }
    }
}
