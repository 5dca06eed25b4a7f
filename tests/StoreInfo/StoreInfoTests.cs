using Real.StoreInfo;
using System;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xunit;

namespace Tests.StoreInfo
{
    public class StoreInfoTests
    {
        public StoreInfoTests()
        {
            // Both the store info and the search go to the test server before any search runs.
            StoreConfig.Instance.OverrideConfig(TestServer.Root + "/storeinfo", TestServer.Root + "/storesearch");
        }

        /// <summary>Starts a search and gives the bkz list it raised, or null when no result came.</summary>
        private static string[] Search(Action<StoreSearchService> start, double seconds = 10)
        {
            // The handler is attached before the search starts, so a result raised during start is
            // not missed.
            var received = new ManualResetEventSlim();
            EventHandler<EventArgs> handler = (s, e) => received.Set();
            StoreSearchService.Instance.SearchResultsReceived += handler;
            try
            {
                start(StoreSearchService.Instance);
                // Null means no result arrived within the wait, not an empty list.
                return received.Wait(TimeSpan.FromSeconds(seconds))
                    ? StoreSearchService.Instance.SearchResult.Results.Stores.Select(s => s.Bkz).ToArray()
                    : null;
            }
            finally
            {
                // The service is a shared instance, so the handler is removed even on failure.
                StoreSearchService.Instance.SearchResultsReceived -= handler;
            }
        }

        [Fact]
        public void AllStoresAreListed()
        {
            Assert.Equal(new[] { "1001", "1002", "1003", "1004", "1005" }, Search(s => s.GetAllStores()));
            var store = StoreSearchService.Instance.SearchResult.Results.Stores[0];
            Assert.Equal("(0211) 123-45", store.PhonePrefix);
            Assert.Equal("22:00", store.OpeningDays.Mondays.End);
            Assert.Equal("1659", store.Fuels.Diesel);
        }

        [Fact]
        public void StoresNearPointAreWithinRadius()
        {
            // Radius 10 around this point holds three stores.
            Assert.Equal(new[] { "1001", "1002", "1003" }, Search(s => s.GetStoresNearby(51.2368, 6.7205, 10)));
        }

        [Fact]
        public void StoresNearPlaceAreSortedByDistance()
        {
            // Results come nearest to Ratingen first, not in number order.
            Assert.Equal(new[] { "1004", "1003", "1001", "1002" }, Search(s => s.GetStoresNearby("Ratingen", 50)));
        }

        [Fact]
        public void UnknownPlaceRaisesNothing()
        {
            // An absent result can only be shown by waiting out the timeout, so the wait is kept
            // short.
            Assert.Null(Search(s => s.GetStoresNearby("Atlantis", 50), 1.5));
        }

        [Fact]
        public void OfflineSearchRaisesNothing()
        {
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Null(Search(s => s.GetAllStores(), 1.5));
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void StoreInformationAndUnknownStore()
        {
            var service = StoreInfoService.Instance;
            int raised = 0;
            // Interlocked, because the event may be raised on another thread.
            EventHandler<EventArgs> handler = (s, e) => Interlocked.Increment(ref raised);
            service.StoreInformationReceived += handler;
            try
            {
                service.GetStoreInformation("1002");
                Assert.True(Wait.For(() => raised == 1));
                var info = service.StoreInformation;
                Assert.Equal(1002, info.Store.Bkz);
                Assert.Equal("Neuss", info.Store.City);
                Assert.Equal("1659", info.Petrolstation.Fuels[0].Value);
                Assert.Equal("food", info.Services[0].Type.Title);
                Assert.NotEmpty(info.Concessionaires);

                service.GetStoreInformation("9999");
                // An unknown store raises no event and leaves the earlier information in place.
                Assert.False(Wait.For(() => raised > 1, 1.5));
                Assert.Same(info, service.StoreInformation);
            }
            finally
            {
                service.StoreInformationReceived -= handler;
            }
        }
    }
}
