/*
 * Keeps a cache of store update states, open, closed or not advertising, fetched through StoresApi
 * and shared as a lazily created singleton. LoadUpdates asks for all stores and GetUpdateForStore
 * asks for one. While any request is pending, a single RequestComplete handler stays attached,
 * counted under the shared lock. An all-stores reply replaces the cache and publishes a
 * StoreUpdateEvent for the gateway's own store. A single-store reply patches the matching cached
 * entry and publishes an event for that store. StoreWithoutOffers and StoreIsClosed answer from
 * the cache and return false when they find nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventBus;
using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelreVel.AppBackend.Model;
using VelvaRia.Events;

namespace VelvaRia.StoreInfo
{
    public class StoreUpdateService
    {
        private static StoreUpdateService _instance;
        private static object _syncroot = new object();
        private List<StoreInfoModel> _stores;
        /// <summary>
        /// This counts requests still waiting for a reply. For two calls, the count goes 0→1, which
        /// attaches the handler, then 1→2. The replies take it 2→1, then 1→0, which detaches it, so
        /// each reply is handled once.
        /// </summary>
        private int _pendingRequests;

        public static StoreUpdateService Instance
        {
            get
            {
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new StoreUpdateService();
                    }
                    
                }
                return _instance;
            }
        }

        /// <summary>
        /// This is true only after an all-stores reply has stored a non-empty list.
        /// </summary>
        public bool HasUpdates => _stores != null && _stores.Any();
        
        private StoreUpdateService()
        {
            _stores = new List<StoreInfoModel>();
        }

        /// <summary>
        /// This method requests all stores with their update states and publishes an update event for the own store.
        /// </summary>
        public void LoadUpdates()
        {
            string logMsg = $"{this}.LoadUpdates";
            try
            {
                // The handler is attached once and stays attached until every pending request
                // has received its reply.
                lock (_syncroot)
                {
                    // The post-increment tests the old value, so only the request that starts from
                    // zero attaches the handler.
                    if (_pendingRequests++ == 0) ApiEvents.Instance.Stores.RequestComplete += OnStoresApiRequestComplete;
                }
                StoresApi.Instance.GetAllStores();
            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
        }

        public void GetUpdateForStore(string bkz)
        {
            string logMsg = $"{this}.GetUpdateForStore";
            try
            {
                lock (_syncroot)
                {
                    if (_pendingRequests++ == 0) ApiEvents.Instance.Stores.RequestComplete += OnStoresApiRequestComplete;
                }
                StoresApi.Instance.GetStore(bkz);
            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
        }

        public bool StoreWithoutOffers(string bkz)
        {
            string logMsg = $"{this}.StoreWithoutOffers";
            try
            {
                // A bkz that is unknown or not yet loaded returns false, the same as a store that
                // advertises, so callers cannot tell the two apart.
                IEnumerable<StoreInfoModel> store = _stores.Where(s => s.StoreId.Equals(bkz));
                if (store != null && store.Any())
				{
                    return store.First().IsNotAdvertising;
                }
            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
            return false;
        }
        public bool StoreIsClosed(string bkz)
        {
            string logMsg = $"{this}.StoreIsClosed";
            try
            {
                IEnumerable<StoreInfoModel> store = _stores.Where(s => s.StoreId.Equals(bkz));
                if (store != null && store.Any())
                {
                    return store.First().IsClosed;
                }
            }
            catch (Exception e)
            {
                Track.Exception(logMsg, e);
            }
            return false;
        }

        /*
         fires after receiving the stores with their update states.
         for all stores it keeps the list and publishes an update event for the own store,
         for a single store it updates the cached entry and publishes an update event for that store.
         */
        private void OnStoresApiRequestComplete(object sender, StoreEventArgs e)
        {
            string logMsg = $"{this}.OnStoresApiRequestComplete";
            try
            {
                lock (_syncroot)
                {
                    // The guard keeps the count from going below zero when a reply arrives without
                    // a counted request.
                    if (_pendingRequests > 0 && --_pendingRequests == 0) ApiEvents.Instance.Stores.RequestComplete -= OnStoresApiRequestComplete;
                }
                // "all" is matched without regard to case; a failed or empty all-stores reply
                // keeps the previous cache.
                if (e.Bkz.ToLower().Equals("all") && e.IsSucess && e.Items.Any() && Gateway.Instance.MyStore != null)
                {
                    // The cache is replaced as a whole; later single-store replies patch entries
                    // in this list.
                    _stores = e.Items;
                    IEnumerable<StoreInfoModel> myStore = _stores.Where(s => s.StoreId.Equals(Gateway.Instance.MyStore.Bkz));
                    if (myStore != null && myStore.Any())
					{
                        MessageBus.Instance.Publish(new StoreUpdateEvent(
                            "All stores updated.",
                            myStore.First().StoreId,
                            myStore.First().IsClosed,
                            myStore.First().IsNotAdvertising,
                            false
                        ));
                    }
                }
                else if (e.IsSucess && e.Items.Any())
                {
                    // Only the first item of a single-store reply is used.
                    var store = e.Items.First();
                    var matchingStore = _stores.Where(s => s.StoreId.Equals(store.StoreId));
                    // A store missing from the cache is neither added nor announced, so single
                    // updates that arrive before any all-stores reply are dropped.
                    if (matchingStore != null && matchingStore.Any())
                    {
                        var match = matchingStore.First();
                        var index = _stores.IndexOf(match);
                        // The fields are written onto the cached object in place, so earlier
                        // references to that entry see the new values.
                        if (match.IsClosed != store.IsClosed) _stores[index].IsClosed = store.IsClosed;
                        if (match.IsNotAdvertising != store.IsNotAdvertising) _stores[index].IsNotAdvertising = store.IsNotAdvertising;
                        if (!match.AdsCutOffDate.Equals(store.AdsCutOffDate)) _stores[index].AdsCutOffDate = store.AdsCutOffDate;
                        // The event is published even when no field changed.
                        MessageBus.Instance.Publish(new StoreUpdateEvent("Update recieved", store.StoreId, store.IsClosed, store.IsNotAdvertising, false));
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
