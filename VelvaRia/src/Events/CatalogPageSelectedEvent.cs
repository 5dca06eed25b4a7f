using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class CatalogPageSelectedEvent : IMessage
    {
        /// <summary>
        /// Stored as given; nothing here checks the page's range.
        /// </summary>
        public int PageNumber { get; set; }
        public bool IsToGoBack { get; set; }
        public bool IsOnMainThread { get; set; }

        public CatalogPageSelectedEvent(int pageNumber, bool isToGoBack, bool main)
        {
            PageNumber = pageNumber;
            IsToGoBack = isToGoBack;
            IsOnMainThread = main;
        }
    }
}
