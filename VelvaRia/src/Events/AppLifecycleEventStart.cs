using EventBus.Interfaces;

namespace VelvaRia.Events
{
    /// <summary>
    /// Base type of the launch and resume events; its constructor leaves IsOnMainThread false.
    /// </summary>
    public class AppLifecycleEventStart : IMessage
    {
        public string Description { get; set; }
        public bool IsOnMainThread { get; set; }

        public AppLifecycleEventStart(string desc)
        {
            Description = desc;
        }
    }
}
