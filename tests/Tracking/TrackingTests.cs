using System.Linq;
using System.Net.Http;
using Tests.Push;
using VelvaRia.Storage;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AppCenterAnalytics = Microsoft.AppCenter.Analytics.Analytics;

namespace Tests.Tracking
{
    public class TrackingTests
    {
        [Fact]
        public void DecliningTrackingKeepsAppCenterOffWhileScreenViewsAndCustomEventsReachTheAnalyticsEndpoint()
        {
            // Resetting the state makes the tracking question appear again on this start.
            StorageService.Instance.ResetTrackingState();
            // Dialogs are left open so that the tracking question can be answered by hand.
            var phone = Started.InShell(false);
            Assert.True(Wait.For(() => PopupManager.Open.Any(p => p.Title.StartsWith("Dürfen wir die Nutzung der App auswerten"))));
            phone.Do("answer Nur notwendige Daten");
            // The state reads true after the "only necessary data" answer too.
            Assert.True(StorageService.Instance.GetTrackingState());
            // Baseline, so that only App Center events added by the links below count.
            var appCenter = AppCenterAnalytics.TrackedEvents.Count;

            phone.Do("link https://www.markthaus.example/payback/");
            phone.Do("link https://www.markthaus.example/coupons/?c=SOMMER");
            using (var http = new HttpClient())
            {
                Assert.True(Wait.For(() =>
                {
                    var events = http.GetStringAsync(TestServer.Root + "/analytics/api/v1/Analytics").Result;
                    return events.Contains("\"PaybackOverviewPage\"") && events.Contains("\"CouponCenterUniversalLinkActivation\"");
                }));
            }
            Assert.False(AppCenterAnalytics.Enabled);
            Assert.Equal(appCenter, AppCenterAnalytics.TrackedEvents.Count);
        }
    }
}
