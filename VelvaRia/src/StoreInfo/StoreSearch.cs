/*
 * Runs store lookups through the shared search and info services and returns their results as
 * messages instead of return values. Each request method first attaches a handler to the service
 * event and then starts the request. The search handlers detach themselves, convert schema stores
 * into Store models and publish a StoresReceivedEvent on the MessageBus. RefreshCurrentStore
 * chains these steps: it listens for that event, asks for all stores, replaces the gateway's
 * current store with its fresh copy, saves it, and then asks for that store's details, which end
 * up in Gateway.Instance.MyStoreInfo.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EventBus;
using Real.StoreInfo;
using EventBus.Interfaces;
using VelvaRia.Events;
using VelvaRia.StoreInfo.Models;

namespace VelvaRia.StoreInfo
{
    public class StoreSearch
    {
        /// <summary>
        /// This holds the subscription so that AllStoresReceived can remove it once the reply
        /// arrives.
        /// </summary>
        private ISubscription<StoresReceivedEvent> _storesReceivedEventSub;

        private static readonly object syncRoot = new object();
        /// <summary>
        /// The cache is static, so all StoreSearch instances share one service and one
        /// SearchResultsReceived event.
        /// </summary>
        private static StoreSearchService _searchService = null;

        public static StoreSearchService SearchService
        {
            get
            {
                lock (syncRoot)
                {
                    if (_searchService == null)
                    {
                        _searchService = StoreSearchService.Instance;
                    }
                }
                return _searchService;
            }
        }

        public void GetStoresNearMe(double latitude, double longitude, int radius)
        {
            string logMsg = $"{this}.GetStoresNearMe";
            try
            {
                // Because the handler removes itself on the first event it receives, each call
                // handles one result.
                SearchService.SearchResultsReceived += OnStoreSearchResultsReceived;
                SearchService.GetStoresNearby(latitude, longitude, radius);
            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
        }

        public void GetStoresNearMe(string text, int radius)
        {
            string logMsg = $"{this}.GetStoresNearMe";
            try
            {
                SearchService.SearchResultsReceived += OnStoreSearchResultsReceived;
                SearchService.GetStoresNearby(text, radius);
            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
        }

        public void GetAllStores()
        {
            string logMsg = $"{this}.GetAllStores";
            try
            {
                SearchService.SearchResultsReceived += OnAllStoresReceived;
                SearchService.GetAllStores();
            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
        }

        public void GetStoreInformations()
        {
            string logMsg = $"{this}.GetStoreInformations";
            try
            {
                StoreInfoService.Instance.StoreInformationReceived += OnStoreInformationReceived;
                // This needs Gateway.Instance.MyStore to be set; if it is null, the exception is
                // caught and logged and no request is sent.
                StoreInfoService.Instance.GetStoreInformation(Gateway.Instance.MyStore.Bkz);
            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
        }

        public void RefreshCurrentStore()
        {
            string logMsg = $"{this}.RefreshCurrentStore";
            try
            {
                // The subscription is made before GetAllStores starts, so the event published by
                // OnAllStoresReceived reaches AllStoresReceived.
                _storesReceivedEventSub = MessageBus.Instance.Subscribe<StoresReceivedEvent>(AllStoresReceived);
                GetAllStores();

            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
        }

        public void OnStoreSearchResultsReceived(object sender, EventArgs e)
        {
            string logMsg = $"{this}.OnStoreSearchResultsReceived";
            try
            {
                // The handler is detached first, so it runs once even if the conversion below
                // throws.
                SearchService.SearchResultsReceived -= OnStoreSearchResultsReceived;
                StoreSearchService service = sender as StoreSearchService;
                // A sender of another type is ignored; the handler is already detached, so no
                // store list is published.
                if (service == null) return;

                ObservableCollection<Store> stores = new ObservableCollection<Store>();
                foreach (Real.StoreInfo.Schemas.Search.Store model in service.SearchResult.Results.Stores)
                {
                    stores.Add(new Store(model));
                }
                // Both search handlers publish the same event type, so subscribers can't tell from
                // the event which request produced it.
                MessageBus.Instance.Publish(new StoresReceivedEvent("", stores, false));
            }
            catch (Exception ex)
            {
                Track.Exception(logMsg, ex);
            }
        }

        public void OnAllStoresReceived(object sender, EventArgs e)
        {
            string logMsg = $"{this}.OnAllStoresReceived";
            try
            {
                SearchService.SearchResultsReceived -= OnAllStoresReceived;
                StoreSearchService service = sender as StoreSearchService;
                if (service == null) return;


                ObservableCollection<Store> stores = new ObservableCollection<Store>();
                foreach (Real.StoreInfo.Schemas.Search.Store model in service.SearchResult.Results.Stores)
                {
                    stores.Add(new Store(model));
                }
                MessageBus.Instance.Publish(new StoresReceivedEvent("", stores, false));
            }
            catch (Exception ex)
            {
                Track.Exception(logMsg, ex);
            }
        }

        public void OnStoreInformationReceived(object sender, EventArgs e)
        {
            string logMsg = $"{this}.OnStoreInformationReceived";
            try
            {
                StoreInfoService service = sender as StoreInfoService;
                if (service == null) return;
                // This replaces the gateway's stored information with a StoreInformation built
                // from the service's current state.
                Gateway.Instance.MyStoreInfo = new StoreInformation(service);
            }
            catch (Exception ex)
            {
                Track.Exception(logMsg, ex);
            }
        }

        private void AllStoresReceived(StoresReceivedEvent e)
        {
            string logMsg = $"{this}.AllStoresReceived";
            try
            {
                MessageBus.Instance.UnSubscribe(_storesReceivedEventSub);
                // A null or empty result leaves the current store and its saved copy unchanged.
                if (e != null && e.Stores != null && e.Stores.Any())
                {
                    // Matching uses case-sensitive string equality: for a current store with Bkz
                    // "A1", only a store with Bkz "A1" matches, not "a1". If no store matches,
                    // nothing is saved or refreshed.
                    Store updatedStore = e.Stores.Where(s => s.Bkz.Equals(Gateway.Instance.MyStore.Bkz)).FirstOrDefault();
                    if (updatedStore != null)
                    {
                        // The fresh copy is saved before it becomes current, and only then are its
                        // details requested, because GetStoreInformations reads MyStore.Bkz.
                        Gateway.Instance.Storage.SaveMyStore(updatedStore);
                        Gateway.Instance.MyStore = updatedStore;
                        GetStoreInformations();
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(logMsg, ex);
            }
        }
    }
}
