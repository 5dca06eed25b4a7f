using VelvaRia.ShoppingList.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    /// <summary>
    /// Holds the model itself, so subscribers get the sender's instance.
    /// </summary>
    public class RemoveShoppingListEvent : IMessage
    {
        public ShoppingListModel ShoppingList { get; set; }
        public bool IsOnMainThread { get; set; }

        public RemoveShoppingListEvent(ShoppingListModel shoppingList, bool main)
        {
            ShoppingList = shoppingList;
            IsOnMainThread = main;
        }
    }
}
