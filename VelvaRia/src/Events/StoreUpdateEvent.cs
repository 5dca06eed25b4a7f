/*
 * Message describing a store update by a description, Bkz and two status flags.
 */
using EventBus.Interfaces;
namespace VelvaRia.Events
{
    public class StoreUpdateEvent: IMessage
    {
        public string Description { get; set; }
        public string Bkz { get; set; }
        public bool IsClosed { get; set; }
        public bool IsNotAdvertising { get; set; }

        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// closed and notadvertising are adjacent bools, so swapping them at a call site compiles
        /// but inverts their meaning.
        /// </summary>
        public StoreUpdateEvent(string desc, string bkz, bool closed, bool notadvertising, bool main)
        {
            Description = desc;
            IsOnMainThread = main;
            Bkz = bkz;
            IsClosed = closed;
            IsNotAdvertising = notadvertising;
        }
    }
}
