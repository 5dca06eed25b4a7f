using System.Collections.Generic;
using VelvaRia.WeeklyOffers.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class AllOffersCategoriesLoadedEvent : IMessage
    {
        public List<Category> Categories { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// The list is kept as given, not copied; main becomes IsOnMainThread.
        /// </summary>
        public AllOffersCategoriesLoadedEvent(List<Category> categories, bool main)
        {
            Categories = categories;
            IsOnMainThread = main;
        }
    }
}
