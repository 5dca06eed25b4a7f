using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class CouponsAvailableEvent : IMessage
    {
        /// <summary>
        /// A long, matching CouponsAvailableResponse.CouponsAvailable.
        /// </summary>
        public long CouponsAvailable { get; set; }
        public bool IsMyFamily { get; set; }
        public bool IsOnMainThread { get; set; }

        public CouponsAvailableEvent(long couponsAvailable, bool isMyFamily, bool main)
        {
            CouponsAvailable = couponsAvailable;
            IsMyFamily = isMyFamily;
            IsOnMainThread = main;
        }
    }
}
