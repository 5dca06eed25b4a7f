/*
 * Message delivering a description together with a collection of stores.
 */
using System.Collections.ObjectModel;
using EventBus.Interfaces;
using VelvaRia.StoreInfo.Models;

namespace VelvaRia.Events
{
    public class StoresReceivedEvent: IMessage
    {
        public string Description { get; set; }
        public ObservableCollection<Store> Stores { get; set; }

        // IMessage
        public bool IsOnMainThread { get; set; }

        public StoresReceivedEvent(string desc, ObservableCollection<Store> stores, bool main)
        {
            Description = desc;
            // The collection reference itself is kept, so later changes to the collection are
            // visible to anyone holding the event.
            Stores = stores;
            IsOnMainThread = main;
        }
    }
}
