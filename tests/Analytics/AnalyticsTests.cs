using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Xamarin.Essentials;
using Xunit;
using AppCenterAnalytics = Microsoft.AppCenter.Analytics.Analytics;

namespace Tests.Analytics
{
    public class AnalyticsTests
    {
        /// <summary>
        /// A device id per test keeps the events of other tests out of these queries.
        /// </summary>
        private readonly string _device = Guid.NewGuid().ToString();

        public AnalyticsTests()
        {
            // This is set in the constructor so it is in place before any Init below.
            Environment.SetEnvironmentVariable("ANALYTICS_BASE_URL", TestServer.Root + "/analytics");
        }

        /// <summary>The events the server holds for this test's device.</summary>
        private JsonArray Events()
        {
            using (var client = new HttpClient())
                return JsonNode.Parse(client.GetStringAsync(TestServer.Root + "/analytics/api/v1/Analytics?deviceId=" + _device).Result).AsArray();
        }

        private JsonNode Event(string name, double seconds = 10)
        {
            JsonNode found = null;
            // The test polls for up to the given seconds (10 by default); if nothing arrives, the
            // result is null and the caller's assertion fails.
            Wait.For(() => (found = Events().FirstOrDefault(e => (string)e["eventname"] == name)) != null, seconds);
            return found;
        }

        private static bool InAppCenter(string key, string value)
        {
            // The tracked events are copied before searching, so additions made meanwhile don't
            // disturb the enumeration.
            return AppCenterAnalytics.TrackedEvents.ToArray().Any(e => e.properties != null && e.properties.TryGetValue(key, out var v) && v == value);
        }

        [Fact]
        public void EventsReachServerAndAppCenter()
        {
            // With tracking consent, events go to App Center as well as the server.
            TortaRex.Analytics.Instance.Init(_device, true);
            TortaRex.Analytics.Instance.SetAppUserId("au-7");
            TortaRex.Analytics.Instance.OnStart();
            TortaRex.Analytics.Instance.OnScreenView("Home");
            TortaRex.Analytics.Instance.OnCustomEvent("coupon_view", new Dictionary<string, string> { { "coupon", _device } });

            Assert.NotNull(Event("session_start"));
            var view = Event("screen_view");
            Assert.Equal("Home", (string)view["eventproperties"]["screen_name"]);
            Assert.Equal("au-7", (string)view["appUserId"]);
            Assert.Equal("Android", (string)view["platform"]);
            Assert.NotNull(Event("coupon_view"));
            Assert.True(Wait.For(() => InAppCenter("coupon", _device)));
        }

        [Fact]
        public void WithoutTrackingConsentOnlyTheServerGetsEvents()
        {
            TortaRex.Analytics.Instance.Init(_device, false);
            TortaRex.Analytics.Instance.OnCustomEvent("consent_check", new Dictionary<string, string> { { "run", _device } });

            Assert.NotNull(Event("consent_check"));
            Assert.False(InAppCenter("run", _device));
        }

        [Fact]
        public void OfflineEventsAreDropped()
        {
            TortaRex.Analytics.Instance.Init(_device, true);
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                TortaRex.Analytics.Instance.OnScreenView("Offline-" + _device);
                // The pause gives the offline send time to be attempted before the network
                // returns.
                Thread.Sleep(500);
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
            // This event arrives once the network is back, which shows that the missing
            // screen_view was dropped, not delayed.
            TortaRex.Analytics.Instance.OnNavigateTo("Online");

            Assert.NotNull(Event("navigate_to"));
            Assert.DoesNotContain(Events(), e => (string)e["eventname"] == "screen_view");
            Assert.False(InAppCenter("screen_name", "Offline-" + _device));
        }
    }
}
