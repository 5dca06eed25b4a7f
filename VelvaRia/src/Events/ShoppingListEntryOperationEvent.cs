/*
 * Message announcing an operation on a shopping list entry, carrying the entry, the operation and
 * the thread flag.
 */
using EventBus.Interfaces;
using VelvaRia.ShoppingList.Models;

namespace VelvaRia.Events
{
    public class ShoppingListEntryOperationEvent: IMessage
    {
        // IMessage
        public bool IsOnMainThread { get; set; }
        
        public ShoppingListEntryOperation Operation { get; set; }
        public ShoppingListEntry Entry { get; set; }

        /// <summary>
        /// All three values are stored as passed, with no null checks.
        /// </summary>
        public ShoppingListEntryOperationEvent(ShoppingListEntry entry, ShoppingListEntryOperation operation, bool main)
        {
            Entry = entry;
            Operation = operation;
            IsOnMainThread = main;
        }
    }
}
