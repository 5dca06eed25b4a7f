using VelvaRia.StoreInfo.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class MyStoreChangedEvent : IMessage
    {
        public Store Store { get; set; }
        public bool IsOnMainThread { get; set; }

        public MyStoreChangedEvent(Store store, bool main)
        {
            Store = store;
            IsOnMainThread = main;
        }
    }
}
