using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class CloseMenuItemEvent : IMessage
    {
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// Carries nothing beyond the main-thread flag.
        /// </summary>
        public CloseMenuItemEvent(bool main)
        {
            IsOnMainThread = main;
        }
    }
}
