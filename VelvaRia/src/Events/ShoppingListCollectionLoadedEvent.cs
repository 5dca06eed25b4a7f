using System.Collections.ObjectModel;
using VelvaRia.ShoppingList.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class ShoppingListCollectionLoadedEvent : IMessage
    {
        public ObservableCollection<ShoppingListModel> ShoppingListCollection { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// Keeps the given collection itself, not a copy, and leaves IsOnMainThread false unless
        /// assigned.
        /// </summary>
        public ShoppingListCollectionLoadedEvent(ObservableCollection<ShoppingListModel> shoppingListCollection)
        {
            ShoppingListCollection = shoppingListCollection;
        }
    }
}
