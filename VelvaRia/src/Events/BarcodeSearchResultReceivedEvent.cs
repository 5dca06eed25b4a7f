using System.Net;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class BarcodeSearchResultReceivedEvent : IMessage
    {
        /// <summary>
        /// Pairs the HTTP status with the result object; this type does not fix what the object
        /// holds.
        /// </summary>
        public (HttpStatusCode, object) Result { get; set; }
        public bool IsOnMainThread { get; set; }

        public BarcodeSearchResultReceivedEvent((HttpStatusCode, object) result, bool main)
        {
            Result = result;
            IsOnMainThread = main;
        }
    }
}
