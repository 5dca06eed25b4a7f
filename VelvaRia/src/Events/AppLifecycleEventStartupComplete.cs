using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class AppLifecycleEventStartupComplete : IMessage
    {
        public string Description { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// main is optional and defaults to false.
        /// </summary>
        public AppLifecycleEventStartupComplete(string desc, bool main = false)
        {
            Description = desc;
            IsOnMainThread = main;
        }
    }
}
