using VelvaRia.StoreInfo.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class MyStoreLoadedEvent : IMessage
    {
        public Store Store { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// IsOnMainThread is not set here, so it stays false unless assigned.
        /// </summary>
        public MyStoreLoadedEvent(Store store)
        {
            Store = store;
        }
    }
}
