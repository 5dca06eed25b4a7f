using QualaLia;
using QualaLia.Models;
using QualaLia.Schemas.Offers.Categories;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;

namespace Tests.Catalog
{
    public class CatalogTests
    {
        public CatalogTests()
        {
            // xUnit builds a new instance for each test, so every test points both services at the
            // test server again.
            CatalogConfig.Instance.OverrideConfig(TestServer.Root + "/offers", TestServer.Root + "/catalog");
        }

        /// <summary>Starts a leaflet request and tells whether StoreCatalogReceived was raised.</summary>
        private static bool LoadLeaflet(Action<StoreCatalogService> start, double seconds = 10)
        {
            // The handler is attached before start runs, so an event raised synchronously inside
            // start is not missed.
            var received = new ManualResetEventSlim();
            EventHandler<EventArgs> handler = (s, e) => received.Set();
            StoreCatalogService.Instance.StoreCatalogReceived += handler;
            try
            {
                start(StoreCatalogService.Instance);
                // A timeout returns false rather than throwing, so callers can assert that no
                // catalog arrived.
                return received.Wait(TimeSpan.FromSeconds(seconds));
            }
            finally
            {
                // Removed in finally so handlers never pile up on the shared singleton, even when
                // start throws.
                StoreCatalogService.Instance.StoreCatalogReceived -= handler;
            }
        }

        [Fact]
        public void CurrentLeafletCoversToday()
        {
            Assert.True(LoadLeaflet(s => s.GetStoreCatalog("1003")));
            var flyer = StoreCatalogService.Instance.Catalog.Flyers.Single();
            Assert.Equal("1003", flyer.Bkz);
            // The flyer week is the ISO 8601 week number of today.
            Assert.Equal(ISOWeek.GetWeekOfYear(DateTime.Today), flyer.Week);
            Assert.InRange(DateTime.Now, flyer.ValidFromDate, flyer.ValidUntilDate);
        }

        [Fact]
        public void LeafletForWeekAndUnknownStore()
        {
            Assert.True(LoadLeaflet(s => s.GetStoreCatalogForWeek("1001", 2025, 1)));
            // ISO week 1 of 2025 is the week holding the first Thursday, 2 January, so it starts
            // on Monday 30 December 2024.
            Assert.Equal(new DateTime(2024, 12, 30), StoreCatalogService.Instance.Catalog.Flyers[0].ValidFromDate);
            Assert.Equal(1, StoreCatalogService.Instance.Catalog.Infos[0].Week);

            // An unknown store raises no event; the short 1.5-second timeout keeps that negative
            // check quick.
            Assert.False(LoadLeaflet(s => s.GetStoreCatalog("9999"), 1.5));
        }

        [Fact]
        public void CatalogDataHasPagesWithTheirOffers()
        {
            var ready = new ManualResetEventSlim();
            // VelvaRia raises the same event for its own copy of the catalog, without page offers: wait for QualaLia's.
            EventHandler<EventArgs> handler = (s, e) => { if (s == CatalogService.Instance) ready.Set(); };
            CatalogService.Instance.CatalogDataReady += handler;
            try
            {
                CatalogService.Instance.LoadCatalogData("1001");
                Assert.True(ready.Wait(TimeSpan.FromSeconds(20)));
            }
            finally
            {
                CatalogService.Instance.CatalogDataReady -= handler;
            }
            var flyer = CatalogService.Instance.Catalogs.Single(c => c.Kind == CatalogType.StoreCatalog);
            Assert.Equal(4, flyer.Pages.Count);
            // Index 1 is the second page of the flyer.
            Assert.Equal("https://localhost:5080/catalog/images/hz_1.png", flyer.Pages[1].ImageUrl);
            Assert.Equal(new[] { "5003", "5004" }, flyer.Pages[1].Products.Select(p => p.Id));
            var special = CatalogService.Instance.Catalogs.Single(c => c.Kind == CatalogType.SpecialCatalog);
            Assert.Equal(2, special.Pages.Count);
            // A page without offers yields an empty product list rather than null.
            Assert.Empty(special.Pages[0].Products);
        }

        [Fact]
        public async Task OffersOfCategoryAndUnknownCategory()
        {
            var offers = await OffersService.Instance.GetOffersForCategory("201", "VR1", "1001");
            Assert.Equal(new[] { "5006", "5007" }, offers.Result.Angebote.Select(o => o.Id));
            // An unknown category gives null, not an empty result.
            Assert.Null(await OffersService.Instance.GetOffersForCategory("999", "VR1", "1001"));
        }

        [Fact]
        public async Task CategoriesByType()
        {
            var food = await OffersService.Instance.GetOfferCategoires(OfferCategoryType.Food, "1001");
            Assert.Equal(new[] { "101", "102", "103" }, food.Result.Kategorien.Select(c => c.Id));
            var nonFood = await OffersService.Instance.GetOfferCategoires(OfferCategoryType.NonFood, "1001");
            // The counts stay in the server's order and are not sorted.
            Assert.Equal(new[] { "2", "1" }, nonFood.Result.Kategorien.Select(c => c.CountOffers));
        }

        [Fact]
        public async Task OfflineOffersAreNull()
        {
            // The network state is static and shared, so it is restored in finally.
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Null(await OffersService.Instance.GetOffersForPage("1001", 1));
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }
    }
}
