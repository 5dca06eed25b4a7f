using System.Collections.Generic;
using VelvaRia.WeeklyOffers.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class AllOffersLoadedEvent : IMessage
    {
        public List<Product> Products { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// IsOnMainThread stays false unless it is set after construction.
        /// </summary>
        public AllOffersLoadedEvent(List<Product> products)
        {
            Products = products;
        }
    }
}
