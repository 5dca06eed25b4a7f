using EventBus;
using EventBus.Interfaces;
using Real.MELBENO;
using Real.MELBENO.Profile;
using Real.MELBENO.Schemas.Generated;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelvaRia;
using VelvaRia.BarcodeSearch;
using VelvaRia.BarcodeSearch.Models;
using VelvaRia.Events;
using VelvaRia.ShoppingList;
using VelvaRia.ShoppingList.Models;
using VelvaRia.StoreInfo.Models;
using Xamarin.Essentials;
using Xunit;

namespace Tests.VelvaRia
{
    /// <summary>
    /// The app's start, once: API keys, accounts, remote config, a saved store, then Gateway.Start.
    /// </summary>
    internal static class App
    {
        public static MyStoreLoadedEvent StoreLoaded;

        private static readonly Lazy<bool> _started = new Lazy<bool>(() =>
        {
            _ = TestServer.Root;
            foreach (var setup in new Action<string>[] { AppConfigApi.Setup, FeedApi.Setup, AppUserApi.Setup, AdsApi.Setup, VersionApi.Setup, StoresApi.Setup, CouponApi.Setup, OffersApi.Setup })
                setup("YOUR_API_KEY");
            try
            {
                _ = UserManager.Instance;
            }
            catch (InvalidOperationException)
            {
                UserManager.Init(ProfileMode.Live, ProfilePlatform.Android);
            }
            Environment.SetEnvironmentVariable("GTIN_BASE_URL", TestServer.Root + "/gtin/");
            Gateway.Instance.CurrentCulture = new CultureInfo("de-DE");
            RemoteConfig();
            Gateway.Instance.Storage.SaveMyStore(new Store { Bkz = "1001" });
            StoreLoaded = Next<MyStoreLoadedEvent>(Gateway.Instance.Start);
            return true;
        });

        public static void Start() => _ = _started.Value;

        public static void RemoteConfig()
        {
            ConfigService.Instance.GetRemoteConfig();
            Assert.True(Wait.For(() => !ConfigService.Instance.IsCheckingRemoteConfig));
        }

        /// <summary>Runs the action and gives the first T published after it, null if none.</summary>
        public static T Next<T>(Action action, double seconds = 10) where T : class, IMessage
        {
            T received = null;
            var sub = MessageBus.Instance.Subscribe<T>(m => received ??= m);
            try
            {
                action();
                Wait.For(() => received != null, seconds);
            }
            finally
            {
                MessageBus.Instance.UnSubscribe(sub);
            }
            return received;
        }

        /// <summary>Registers a new account through the app, which then signs in and loads the user.</summary>
        public static User SignIn(string email)
        {
            var data = Next<DataReceivedEvent>(() => Gateway.Instance.Identity.PerformRegistration("Herr", "Max", "Muster", email, "secret1", true));
            Assert.True(Gateway.Instance.Identity.IsLoggedIn);
            return data.User;
        }
    }

    public class GatewayTests
    {
        private readonly string _email = $"app{Guid.NewGuid():N}@example.org";

        public GatewayTests()
        {
            App.Start();
        }

        private static (HttpStatusCode, object) Lookup(string ean) =>
            App.Next<BarcodeSearchResultReceivedEvent>(() => Gateway.Instance.BarcodeSearch.SearchBarcodeProduct(ean)).Result;

        [Fact]
        public void RemoteConfigPointsThePartsAtTheServer()
        {
            Assert.Equal(TestServer.Root + "/products/", BarcodeSearchComponent.BaseAaasUrl);
            Assert.Equal(TestServer.Root + "/storesearch", Real.StoreInfo.StoreConfig.Instance.SearchBaseUrl);
            Assert.Equal(TestServer.Root + "/catalog", QualaLia.CatalogConfig.Instance.CatalogBaseUrl);
        }

        [Fact]
        public void RemoteConfigOfAnUnknownAppEndsAndChangesNothing()
        {
            Environment.SetEnvironmentVariable("APP_PACKAGE", "com.other.app");
            BarcodeSearchComponent.BaseAaasUrl = "http://localhost:1/";
            try
            {
                App.RemoteConfig();
                Assert.Equal("http://localhost:1/", BarcodeSearchComponent.BaseAaasUrl);
            }
            finally
            {
                Environment.SetEnvironmentVariable("APP_PACKAGE", null);
                App.RemoteConfig();
            }
        }

        [Fact]
        public void StartRestoresTheSavedStore()
        {
            Assert.Equal("1001", App.StoreLoaded.Store.Bkz);
        }

        [Fact]
        public void SavingAStoreLoadsLeafletInfoFeedAndAds()
        {
            FeedEventArgs feed = null;
            EventHandler<FeedEventArgs> onFeed = (s, e) => feed = e.Bkz == "1002" ? e : feed;
            ApiEvents.Instance.Feed.RequestComplete += onFeed;
            Gateway.Instance.MyStoreInfo = null;
            Gateway.Instance.CurrentOfferAdvertisements = Gateway.Instance.CurrentPaybackAdvertisements = null;
            App.Next<CurrentCatalogDownloadedEvent>(() => Gateway.Instance.Storage.SaveMyStore(new Store { Bkz = "1002" }));
            Assert.True(Wait.For(() => feed != null && Gateway.Instance.MyStoreInfo != null && Gateway.Instance.CurrentPaybackAdvertisements != null));
            ApiEvents.Instance.Feed.RequestComplete -= onFeed;

            Assert.Equal("1002", Gateway.Instance.CurrentCatalog.Bkz);
            Assert.NotEmpty(Gateway.Instance.CurrentCatalog.Pages);
            Assert.NotEmpty(Gateway.Instance.MyStoreInfo.Services);
            Assert.NotEmpty(feed.Items);
            Assert.All(Gateway.Instance.CurrentOfferAdvertisements.Items, a => Assert.Equal("offers", a.Position));
            Assert.Equal("payback", Assert.Single(Gateway.Instance.CurrentPaybackAdvertisements.Items).Position);
        }

        [Fact]
        public void StoresNearAPointComeNearestFirst()
        {
            var stores = App.Next<StoresReceivedEvent>(() => Gateway.Instance.Store.GetStoresNearMe(51.2368, 6.7205, 5)).Stores;
            Assert.Equal(new[] { "1001", "1002", "1003" }, stores.Select(s => s.Bkz));
        }

        [Fact]
        public void StoresNearAPlaceName()
        {
            var stores = App.Next<StoresReceivedEvent>(() => Gateway.Instance.Store.GetStoresNearMe("Ratingen", 5)).Stores;
            Assert.Equal("1004", Assert.Single(stores).Bkz);
        }

        [Fact]
        public void OfferCategoriesAndACategorysProducts()
        {
            Gateway.Instance.WeeklyOffers.DownloadAllOfferCategories().Wait();
            var categories = Gateway.Instance.AllOffersCategories;
            Assert.Contains(categories, c => c.Type == "food");
            Assert.Contains(categories, c => c.Type == "nonfood");
            var products = Gateway.Instance.WeeklyOffers.DownloadSingleCategoryProducts(categories[0].Id).Result;
            Assert.NotEmpty(products);
            Assert.All(products, p => Assert.Equal(categories[0].Id, p.Kategorie));
        }

        [Fact]
        public void UnknownCategoryHasNoProducts()
        {
            Assert.Null(Gateway.Instance.WeeklyOffers.DownloadSingleCategoryProducts("999999").Result);
        }

        [Fact]
        public void ShoppingListsAreKeptAcrossARestart()
        {
            Gateway.Instance.ShoppingList = null;
            var lists = Gateway.Instance.ShoppingList;
            lists.Start();
            lists.LoadShoppingListCollection();
            var list = new ShoppingListModel(_email, new ObservableCollection<ShoppingListEntry>(), new ObservableCollection<ShoppingListEntry>());
            lists.ShoppingListCollection.Add(list);
            list.Entries.Add(new ShoppingListEntry("Milch"));
            lists.SaveShoppingListCollection(this, EventArgs.Empty);

            Gateway.Instance.ShoppingList = null;
            var loaded = App.Next<ShoppingListCollectionLoadedEvent>(Gateway.Instance.ShoppingList.LoadShoppingListCollection).ShoppingListCollection;
            Assert.Equal("Milch", Assert.Single(loaded.Single(l => l.Name == _email).Entries).Text);
        }

        [Fact]
        public void BarcodeFoundAtTheRetailer()
        {
            var (code, result) = Lookup("4001234500041");
            Assert.Equal(HttpStatusCode.OK, code);
            var product = Assert.Single(Assert.IsType<AaaSResultJSON>(result).Products);
            Assert.Equal(("Kaffee Crema", "9.99"), (product.Titel, product.Preis));
        }

        [Fact]
        public void BarcodeNotAtTheRetailerIsFoundInTheGtinDatabase()
        {
            var (code, result) = Lookup("4001234500034");
            Assert.Equal(HttpStatusCode.OK, code);
            var product = Assert.IsType<GTINResultJSON>(result);
            Assert.Equal(("Müsli Nuss-Mix", "Kornfeld", "Österreich"), (product.Name, product.Vendor, product.Origin));
        }

        [Fact]
        public void UnknownBarcodeFindsNothing()
        {
            Assert.Equal((HttpStatusCode.BadRequest, null), Lookup("4009999999999"));
        }

        [Fact]
        public void OfflineBarcodeFindsNothing()
        {
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Equal((HttpStatusCode.BadRequest, null), Lookup("4001234500041"));
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void CouponsOfASignedInUser()
        {
            var user = App.SignIn(_email);
            Assert.True(Wait.For(() => Gateway.Instance.AppUser.Data?.AccountNumber == user.AccountNumber));

            var received = App.Next<CouponsReceivedEvent>(Gateway.Instance.CouponCenter.GetCoupons);
            Assert.True(received.IsSuccess);
            Assert.Equal(new[] { "c1", "c2" }, received.Coupons.Select(c => c.Id).OrderBy(id => id));
            Assert.All(received.Coupons, c => Assert.Equal(user.AccountNumber, c.AccountNumber));
            Gateway.Instance.Identity.Logout();
        }

        [Fact]
        public void AccountLookupTakesOnlyItsOwnReply()
        {
            var user = App.SignIn(_email);
            Assert.True(Wait.For(() => Gateway.Instance.AppUser.Data?.AccountNumber == user.AccountNumber));
            Gateway.Instance.AppUser.Data = null;
            try
            {
                Gateway.Instance.AppUser.GetViaRossoAccountNumber(user.AccountNumber);
                // A push-id lookup meanwhile finds the app offline.
                StandIn.NetworkAccess = NetworkAccess.None;
                AppUserApi.Instance.RequestUser(VelreVel.AppBackend.Model.RequestType.ONE_SIGNAL, Guid.NewGuid().ToString("N")).Wait();
                StandIn.NetworkAccess = NetworkAccess.Internet;
                Assert.True(Wait.For(() => Gateway.Instance.AppUser.Data?.AccountNumber == user.AccountNumber));
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
                Gateway.Instance.Identity.Logout();
            }
        }

        [Fact]
        public void LoginUserDataUpdateAndLogout()
        {
            App.SignIn(_email);
            App.Next<LogoutEvent>(Gateway.Instance.Identity.Logout);

            var identity = Gateway.Instance.Identity;
            var user = App.Next<DataReceivedEvent>(() => identity.Login(_email.ToUpper(), "secret1")).User;
            Assert.Equal(("Max", UserGender.M), (user.GivenName, user.Gender));
            Assert.Contains(UserManager.Instance.Token.AccessToken, SecureStorage.GetAsync("access").Result);

            Assert.NotNull(App.Next<UpdateUserCompletedEvent>(() => identity.UpdateUser("1", "Erika", "Muster")));
            user = App.Next<DataReceivedEvent>(identity.RequestUserData).User;
            Assert.Equal(("Erika", UserGender.W), (user.GivenName, user.Gender));

            Assert.NotNull(App.Next<LogoutEvent>(identity.Logout));
            Assert.False(identity.IsLoggedIn);
            Assert.Null(SecureStorage.GetAsync("access").Result);
            Assert.Null(SecureStorage.GetAsync("user").Result);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            App.SignIn(_email);
            Gateway.Instance.Identity.Logout();
            Assert.NotNull(App.Next<LoginFailedEvent>(() => Gateway.Instance.Identity.Login(_email, "wrong")));
            Assert.False(Gateway.Instance.Identity.IsLoggedIn);
        }

        [Fact]
        public void NewerBuildOnTheServerIsAnUpdate()
        {
            Environment.SetEnvironmentVariable("APP_BUILD", "0");
            try
            {
                var update = App.Next<UpdateAvailableEvent>(Gateway.Instance.VersionDetails.Start);
                Assert.Equal("1.0.0", update.VersionInfo.VersionNumber);
            }
            finally
            {
                Environment.SetEnvironmentVariable("APP_BUILD", null);
            }
        }

        [Fact]
        public void SameBuildIsNoUpdate()
        {
            Assert.Null(App.Next<UpdateAvailableEvent>(Gateway.Instance.VersionDetails.Start, 2));
        }
    }
}
