using QualaLia.Schemas.Offers.Categories;
using StubServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelreVel.AppBackend.Model;
using Xamarin.Essentials;
using Xunit;

namespace Tests.AppBackend
{
    public class AppBackendTests
    {
        private const string Key = "YOUR_API_KEY";
        private static ApiEvents Events => ApiEvents.Instance;

        public AppBackendTests()
        {
            // The value is discarded; only the getter's effect is wanted before the first call.
            _ = TestServer.Root;
            // Every API but NoticeApi is set up here. NoticeNeedsSetupAndIsPerPlatform expects
            // that one to throw until it is set up.
            AppConfigApi.Setup(Key);
            AppUserApi.Setup(Key);
            CouponApi.Setup(Key);
            FeedApi.Setup(Key);
            AdsApi.Setup(Key);
            GeofenceApi.Setup(Key);
            StoresApi.Setup(Key);
            OffersApi.Setup(Key);
            VersionApi.Setup(Key);
            PushApi.Setup(Key);
        }

        /// <summary>Runs the call and returns the events it raised.</summary>
        private static async Task<List<T>> Raised<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, Func<Task> call)
        {
            var raised = new List<T>();
            EventHandler<T> handler = (s, e) => raised.Add(e);
            // Only events raised before the call's task completes are counted. Callers use
            // Single(), so they expect exactly one.
            add(handler);
            try
            {
                await call();
            }
            finally
            {
                // The handler is removed in finally, so a failing call does not leave it
                // subscribed to the shared events.
                remove(handler);
            }
            return raised;
        }

        private static Task<List<AppUserEventArgs>> UserRequest(Func<Task> call) =>
            Raised<AppUserEventArgs>(h => Events.AppUser.RequestComplete += h, h => Events.AppUser.RequestComplete -= h, call);

        private static async Task<AppUser> NewUser(string accountNumber)
        {
            // Id "1" is only a placeholder; the server assigns its own id.
            var created = await UserRequest(() => AppUserApi.Instance.CreateUser(new AppUser { Id = "1", AccountNumber = accountNumber }));
            return created.Single().User;
        }

        private static async Task<CouponDetailsEventArgs> Coupons(string userId) =>
            (await Raised<CouponDetailsEventArgs>(h => Events.Coupon.RequestComplete += h, h => Events.Coupon.RequestComplete -= h,
                () => CouponApi.Instance.GetCoupons(userId, "en"))).Single();

        private static async Task<long> CouponCount(string userId) =>
            (await Raised<CouponsAvailableEventArgs>(h => Events.Coupon.AvailableRequestComplete += h, h => Events.Coupon.AvailableRequestComplete -= h,
                () => CouponApi.Instance.HasCoupons(userId))).Single().Current.CouponsAvailable;

        [Fact]
        public async Task ConfigPointsAtThisServerForKnownAppsOnly()
        {
            var config = await AppConfigApi.Instance.GetConfig("com.shop.app", "Android");
            Assert.Equal(TestServer.Root + "/accounts/platform/{0}", config.RossoBasePlatformUrl);
            Assert.Equal(TestServer.Root + "/storesearch", config.StoreSearchServiceBaseUrl);
            // An unknown app id gets no config.
            Assert.Null(await AppConfigApi.Instance.GetConfig("com.other.app", "Android"));
        }

        [Fact]
        public async Task WrongKeyIsRefused()
        {
            // Setup is shared, so the finally block restores the right key for the other tests.
            AppConfigApi.Setup("WRONG_KEY");
            try
            {
                Assert.Null(await AppConfigApi.Instance.GetConfig("com.shop.app", "Android"));
            }
            finally
            {
                AppConfigApi.Setup(Key);
            }
        }

        [Fact]
        public async Task PushPlayerWithoutProfileGetsOneThatIsUpdatedAndFound()
        {
            var player = Guid.NewGuid().ToString("N");
            var missing = (await UserRequest(() => AppUserApi.Instance.RequestUser(RequestType.ONE_SIGNAL, player))).Single();
            // An unknown player counts as success, with no user.
            Assert.True(missing.IsSuccess);
            Assert.Null(missing.User);

            var created = await UserRequest(() => AppUserApi.Instance.CreateUser(new AppUser { Id = "1", OneSignalPlayerId = player }));
            var user = created.Single().User;
            Assert.NotEqual("1", user.Id);
            // After creation, UserData holds the new user's player id.
            Assert.Equal(player, AppUserApi.Instance.UserData.OneSignalPlayerId);

            user.AccountNumber = "AC-" + player;
            user.IsMyFamilyEnabled = true;
            var updated = await Raised<AppUserEventArgs>(h => Events.AppUser.OperationComplete += h, h => Events.AppUser.OperationComplete -= h,
                () => AppUserApi.Instance.UpdateUser(user));
            Assert.True(updated.Single().IsSuccess);

            var byNumber = (await UserRequest(() => AppUserApi.Instance.GetUserByAccountNumber("AC-" + player))).Single().User;
            Assert.Equal(user.Id, byNumber.Id);
            Assert.True(byNumber.IsMyFamilyEnabled);
            // With ROSSO, the lookup goes by account number.
            Assert.Equal(user.Id, (await UserRequest(() => AppUserApi.Instance.RequestUser(RequestType.ROSSO, "AC-" + player))).Single().User.Id);
        }

        [Fact]
        public async Task UnknownUserAndSecondProfileFail()
        {
            var unknown = (await UserRequest(() => AppUserApi.Instance.GetUserById("nobody"))).Single();
            // Unlike an unknown player, an unknown id is a failure.
            Assert.False(unknown.IsSuccess);

            var number = Guid.NewGuid().ToString("N");
            await NewUser(number);
            // A second profile for the same account number fails on OperationComplete.
            var second = await Raised<AppUserEventArgs>(h => Events.AppUser.OperationComplete += h, h => Events.AppUser.OperationComplete -= h,
                () => AppUserApi.Instance.CreateUser(new AppUser { AccountNumber = number }));
            Assert.False(second.Single().IsSuccess);
        }

        [Fact]
        public async Task CouponsAreCountedUntilViewedAndCampaignsAddTheirs()
        {
            var user = await NewUser(Guid.NewGuid().ToString("N"));
            var coupons = await Coupons(user.Id);
            Assert.Equal(new[] { "c1", "c2" }, coupons.Coupons.Select(c => c.Id));
            Assert.Equal("10 % off your purchase", coupons.Coupons[0].Title);
            Assert.Equal(CouponType.Category, coupons.Coupons[1].CouponType);
            // Both coupons start unviewed, so the count is 2.
            Assert.Equal(2, await CouponCount(user.Id));

            await CouponApi.Instance.SendCouponViewEvent(user.Id, "c1");
            // Viewing c1 leaves c2, so the count is 1.
            Assert.Equal(1, await CouponCount(user.Id));

            await CouponApi.Instance.ActivateCoupon(user.Id, "SOMMER");
            Assert.Contains("c3", (await Coupons(user.Id)).Coupons.Select(c => c.Id));
            // The campaign adds c3. With c2 and c3 unviewed, the count is back to 2.
            Assert.Equal(2, await CouponCount(user.Id));
        }

        [Fact]
        public async Task GuestHasNoCouponsAndUnknownUserFails()
        {
            // A null user is a guest: success, with an empty list.
            var guest = await Coupons(null);
            Assert.True(guest.IsSuccess);
            Assert.Empty(guest.Coupons);
            Assert.Equal("BadRequest - FAILED", (await Coupons("nobody")).Message);
        }

        [Fact]
        public async Task FeedIsPerStoreAndDateRange()
        {
            Task<List<FeedEventArgs>> Feed(Func<Task> call) =>
                Raised<FeedEventArgs>(h => Events.Feed.RequestComplete += h, h => Events.Feed.RequestComplete -= h, call);

            // The feed covers today through 7 days ahead in English.
            var heerdt = (await Feed(() => FeedApi.Instance.GetFeedTranslated("1001", DateTime.Today, DateTime.Today.AddDays(7), "en"))).Single();
            Assert.Equal(new[] { "Welcome", "New in Heerdt" }, heerdt.Items.Select(f => f.FeedItemTitle));
            Assert.Equal(FeedItemLayoutVariant.Overlay, heerdt.Items[1].ItemLayout);
            Assert.Equal(TeaserFont.SignPainter, heerdt.Items[1].FeedItemTitleFont);

            // A fixed 2020 range holds exactly one item.
            var neuss2020 = (await Feed(() => FeedApi.Instance.GetFeed("1002", new DateTime(2020, 1, 10), new DateTime(2020, 1, 20)))).Single();
            Assert.Equal("Neujahr 2020", neuss2020.Items.Single().FeedItemTitle);
            // An unknown store fails instead of returning an empty feed.
            Assert.False((await Feed(() => FeedApi.Instance.GetFeed("9999", DateTime.Today, DateTime.Today))).Single().IsSuccess);
        }

        [Fact]
        public async Task AdsArePerPositionAndStore()
        {
            var ads = (await Raised<AdEventArgs>(h => Events.Advertisements.RequestComplete += h, h => Events.Advertisements.RequestComplete -= h,
                () => AdsApi.Instance.GetAdsForPosition("1002", "offers", "en", "com.shop.app"))).Single();
            // Only a1 and a3 match this position and store.
            Assert.Equal(new[] { "a1", "a3" }, ads.Items.Select(a => a.Id));
            Assert.Equal("Barbecue season", ads.Items[0].Title);
            Assert.Equal(FeedItemType.DeepLink, ads.Items[0].FeedItemType);
            Assert.Equal(FeedItemLayoutVariant.Default, ads.Items[1].Layout);
        }

        [Fact]
        public async Task GeofencesAreListedAndEventsOfKnownUsersKept()
        {
            var geofences = (await GeofenceApi.Instance.GetGeofences()).ToList();
            Assert.Equal(51.2372, geofences.Single(g => g.Id == "g1001").Position.Latitude);
            // A radius of 0.3 km is expected.
            Assert.Equal(0.3, geofences[0].Radius.TotalKilometers);

            var user = await NewUser(Guid.NewGuid().ToString("N"));
            // Events of unknown users are not kept; the assertions below check both sides.
            GeofenceApi.Instance.SendGeofenceEvent("nobody", "g1001", GeofenceState.Entered);
            GeofenceApi.Instance.SendGeofenceEvent(user.Id, "g1002", GeofenceState.Exited);
            // Sending is not awaited, so the test waits for the server to record it.
            Assert.True(Wait.For(() => AppBackendRoutes.GeofenceEvents.Any(e => (string)e["appUserId"] == user.Id)));
            var kept = AppBackendRoutes.GeofenceEvents.Last();
            Assert.Equal("Exited", (string)kept["state"]);
            Assert.DoesNotContain(AppBackendRoutes.GeofenceEvents, e => (string)e["appUserId"] == "nobody");
        }

        [Fact]
        public async Task StoreStatesFollowClosingAndAdsCutOff()
        {
            var all = (await Raised<StoreEventArgs>(h => Events.Stores.RequestComplete += h, h => Events.Stores.RequestComplete -= h,
                () => StoresApi.Instance.GetAllStores())).Single();
            // Five stores in all; 1004 is closed and 1005 does not advertise.
            Assert.Equal(5, all.Items.Count);
            Assert.True(all.Items.Single(s => s.StoreId == "1004").IsClosed);
            Assert.True(all.Items.Single(s => s.StoreId == "1005").IsNotAdvertising);
            Assert.False(all.Items.Single(s => s.StoreId == "1001").IsNotAdvertising);

            var unknown = (await Raised<StoreEventArgs>(h => Events.Stores.RequestComplete += h, h => Events.Stores.RequestComplete -= h,
                () => StoresApi.Instance.GetStore("9999"))).Single();
            // The member is spelled IsSucess on this type.
            Assert.False(unknown.IsSucess);
        }

        [Fact]
        public async Task OffersByPageAndCategoryAndCategoriesByKind()
        {
            var page = await OffersApi.Instance.GetOffers("1001", 1, "de");
            Assert.Equal(new[] { "5001", "5002" }, page.Result.Angebote.Select(o => o.Id));
            Assert.Equal("Bananen im Angebot", page.Result.Angebote[0].TextIntro);

            var food = await OffersApi.Instance.GetCategories(OfferCategoryType.Food, "1001", "de");
            Assert.Equal(new[] { "101", "102", "103" }, food.Result.Kategorien.Select(c => c.id));
            // count_offers is a string here, "2".
            Assert.Equal("2", food.Result.Kategorien[0].count_offers);
            var nonFood = await OffersApi.Instance.GetCategories(OfferCategoryType.NonFood, "1001", "de");
            Assert.Equal(new[] { "201", "202" }, nonFood.Result.Kategorien.Select(c => c.id));

            Assert.Equal(new[] { "5006", "5007" }, (await OffersApi.Instance.GetOffersByCategory("201", "1001", "de")).Result.Angebote.Select(o => o.Id));
            // A store without ads (1005) also has no offers, giving an empty list.
            Assert.Empty((await OffersApi.Instance.GetOffers("1005", 1, "de")).Result.Angebote);
            // An unknown category reports "failed" in Stat.
            Assert.Equal("failed", (await OffersApi.Instance.GetOffersByCategory("999", "1001", "de")).Stat);
        }

        [Fact]
        public async Task VersionsLatestFirstAndDeviceInfoKept()
        {
            var latest = (await Raised<VersionReceivedEventArgs>(h => Events.Version.LatestVersionReceived += h, h => Events.Version.LatestVersionReceived -= h,
                () => VersionApi.Instance.GetLatestVersion("com.shop.app", "Android"))).Single().VersionInfo;
            Assert.Equal("1", latest.BuildNumber);
            // The latest version is build "1" and is not mandatory.
            Assert.False(latest.Mandatory.Value);

            var all = await Raised<VersionListReceivedEventArgs>(h => Events.Version.VersionListReceived += h, h => Events.Version.VersionListReceived -= h,
                () => VersionApi.Instance.GetVersions());
            Assert.Equal(3, all.Single().Versions.Count);
            var first = await Raised<VersionReceivedEventArgs>(h => Events.Version.RequestedVersionReceived += h, h => Events.Version.RequestedVersionReceived -= h,
                () => VersionApi.Instance.GetVersion("v1"));
            // "v1" is the oldest of the three versions, 0.9.0.
            Assert.Equal("0.9.0", first.Single().VersionInfo.VersionNumber);

            var model = Guid.NewGuid().ToString("N");
            VersionApi.Instance.SendDeviceInfo(new DeviceData { AppId = "com.shop.app", Platform = "Android", Model = model });
            // Device info is sent without awaiting, so the test waits until the server has it.
            Assert.True(Wait.For(() => AppBackendRoutes.Devices.Any(d => (string)d["model"] == model)));
        }

        [Fact]
        public async Task PushUsersAreKeptAndPushesReachKnownPlayers()
        {
            Task<List<PushUserReceivedEventArgs>> Get(string id) => Raised<PushUserReceivedEventArgs>(h => Events.Push.PushUserReceived += h,
                h => Events.Push.PushUserReceived -= h, () => PushApi.Instance.GetPushUser(id));
            var id = Guid.NewGuid().ToString("N");
            await PushApi.Instance.AddPushUser(new RegisteredPushUser { Id = id, PlayerId = "p-" + id });
            // The update replaces the player id from "p-" to "q-".
            await PushApi.Instance.UpdatePushUser(id, new RegisteredPushUser { PlayerId = "q-" + id, AppUserId = "u1" });
            Assert.Equal("q-" + id, (await Get(id)).Single().PushUser.PlayerId);

            // Only known players receive the push; "unknown" gets none.
            await PushApi.Instance.SendViaOneSignal(new OneSignalUserNotificationModel { OneSignalAppId = "app", TemplateId = "t1", PlayerIds = new List<string> { "q-" + id, "unknown" } });
            Assert.Equal("t1", (string)AppBackendRoutes.Pushes.Single(p => (string)p["playerId"] == "q-" + id)["templateId"]);
            Assert.DoesNotContain(AppBackendRoutes.Pushes, p => (string)p["playerId"] == "unknown");

            await PushApi.Instance.DeletePushUser(id, null);
            // After deletion, the lookup succeeds with a null push user.
            Assert.Null((await Get(id)).Single().PushUser);
        }

        [Fact]
        public async Task NoticeNeedsSetupAndIsPerPlatform()
        {
            // Before Setup, the call throws instead of raising an event.
            await Assert.ThrowsAsync<InvalidOperationException>(() => NoticeApi.Instance.GetNotice("com.shop.app", "Android"));
            NoticeApi.Setup(Key);
            Task<List<AppNoticeEventArgs>> Get(string platform) => Raised<AppNoticeEventArgs>(h => Events.AppNotice.RequestComplete += h,
                h => Events.AppNotice.RequestComplete -= h, () => NoticeApi.Instance.GetNotice("com.shop.app", platform));
            Assert.Equal("Wartung", (await Get("Android")).Single().Notice.Title);
            // No notice is available for iOS.
            Assert.False((await Get("iOS")).Single().IsAvailable);
        }

        [Fact]
        public async Task OfflineCallsReportOfflineWithoutRequest()
        {
            // Each API gives its offline result: null, or the offline message for coupons. The
            // finally block restores the network for other tests.
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Null(await AppConfigApi.Instance.GetConfig("com.shop.app", "Android"));
                Assert.Null(await GeofenceApi.Instance.GetGeofences());
                Assert.Equal("APP CURRENTLY OFFLINE", (await Coupons("x")).Message);
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }
    }
}
