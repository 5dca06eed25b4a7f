using VelvaRia.WeeklyOffers.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class AddProductToShoppingListEvent : IMessage
    {
        public Product Product { get; set; }
        public string CurrentShoppingListName { get; set; }
        public bool IsOnScanner { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// main sets IsOnMainThread; without other arguments, the list name is null and both flags
        /// are false.
        /// </summary>
        public AddProductToShoppingListEvent(Product product, string currentShoppingListName = null, bool main = false, bool isOnScanner = false)
        {
            Product = product;
            CurrentShoppingListName = currentShoppingListName;
            IsOnMainThread = main;
            IsOnScanner = isOnScanner;
        }
    }
}
