using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class AppLifecycleEventSleep : IMessage
    {
        public string Description { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// IsOnMainThread stays false unless it is set after construction.
        /// </summary>
        public AppLifecycleEventSleep(string desc)
        {
            Description = desc;
        }
    }
}
