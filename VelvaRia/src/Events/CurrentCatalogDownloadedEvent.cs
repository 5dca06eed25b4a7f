using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class CurrentCatalogDownloadedEvent : IMessage
    {
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// Carries no catalog, unlike CurrentCatalogLoadedEvent.
        /// </summary>
        public CurrentCatalogDownloadedEvent(bool main)
        {
            IsOnMainThread = main;
        }
    }
}
