using VelvaRia.WeeklyOffers.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class CurrentCatalogLoadedEvent : IMessage
    {
        public Catalog Catalog { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// The catalog is kept as given; IsOnMainThread stays false.
        /// </summary>
        public CurrentCatalogLoadedEvent(Catalog catalog)
        {
            Catalog = catalog;
        }
    }
}
