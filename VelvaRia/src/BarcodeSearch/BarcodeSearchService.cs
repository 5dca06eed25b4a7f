using System;
using EventBus;
using VelvaRia.Events;

namespace VelvaRia.BarcodeSearch
{
    /// <summary>
    /// Looks a scanned code up and publishes the outcome as BarcodeSearchResultReceivedEvent.
    /// </summary>
    public class BarcodeSearchService
    {
        private static BarcodeSearchService _instance = null;
        private static readonly object syncRoot = new object();

        public static BarcodeSearchService Instance
        {
            get
            {
                // Taking the lock on every read keeps two threads from creating two instances.
                lock (syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new BarcodeSearchService();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// async void cannot be awaited; the outcome comes as an event, and a failure publishes
        /// nothing.
        /// </summary>
        public async void SearchBarcodeProduct(string ean)
        {
            string tag = $"{this}.SearchBarcodeProduct";
            try
            {
                // Uses a new component for each search.
                var result = await new BarcodeSearchComponent().RequestBarcodeProducts(ean);
                // false leaves the event's IsOnMainThread flag unset.
                MessageBus.Instance.Publish(new BarcodeSearchResultReceivedEvent(result, false));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
