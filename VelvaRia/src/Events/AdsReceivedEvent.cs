using VelvaRia.AdvertisementApi.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    /// <summary>
    /// No constructor, so both properties keep null or false until they are set.
    /// </summary>
    public class AdsReceivedEvent : IMessage
    {
        public Advertisements AdsReceivedData { get; set; }
        public bool IsOnMainThread { get; set; }
    }
}
