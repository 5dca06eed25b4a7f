using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using DravaVo;
using DravaVo.Features.BarcodeScanner.Views;
using OneSignalSDK.Xamarin;
using StandInDevice;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.Push
{
    /// <summary>
    /// The phone with the app in its shell; a phone without a store goes through onboarding (push consent, store).
    /// Dialogs left open (the tracking question) are answered with their last choice, unless told not to.
    /// </summary>
    internal static class Started
    {
        public static Phone InShell(bool answerDialogs = true)
        {
            // The value is discarded; the read happens only so that whatever the getter sets up
            // exists before the phone starts.
            _ = TestServer.Root;
            var phone = Phone.Start();
            phone.Show();
            // Only a phone without a saved store lands outside the shell. The steps run in order:
            // push consent, then the location answer, then the store.
            if (!(phone.App.MainPage is AppShell))
            {
                phone.Do("tap Erlauben");
                phone.Do("answer Immer erlauben");
                phone.Do("tap Heerdter Landstraße 120");
            }
            Assert.IsType<AppShell>(phone.App.MainPage);
            // Each pass answers the newest popup with its last button. The loop ends only once
            // answering removes popups from PopupManager.Open.
            while (answerDialogs && PopupManager.Open.Any())
            {
                PopupManager.Open.Last().Answer(PopupManager.Open.Last().Buttons.Last());
            }
            return phone;
        }

        /// <summary>
        /// The cast holds only after InShell has asserted that MainPage is an AppShell.
        /// </summary>
        public static string Location(Phone phone) => ((Shell)phone.App.MainPage).CurrentState.Location.ToString();
    }

    public class PushTests
    {
        [Fact]
        public void PushPlayerIdIsLinkedToTheAppUserOnTheBackend()
        {
            Started.InShell();
            var player = OneSignal.Default.PushSubscriptionState.userId;
            // The player id reaches the app user some time after start, so it is polled rather
            // than read once.
            Assert.True(Wait.For(() => Gateway.Instance.AppUser.Data?.OneSignalPlayerId == player));
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", System.Convert.ToBase64String(Encoding.UTF8.GetBytes("YOUR_API_KEY")));
                var url = TestServer.Root + "/backend/users/" + Gateway.Instance.AppUser.Data.Id;
                // The backend copy is polled too, because it can lag behind the app's own user
                // data.
                Assert.True(Wait.For(() => (string)JsonNode.Parse(http.GetStringAsync(url).Result)["OneSignalPlayerId"] == player));
            }
        }

        [Fact]
        public void DeepLinksOpenTheirPagesAndACouponLinkActivatesItsCampaign()
        {
            var phone = Started.InShell();
            foreach (var (link, location) in new[]
            {
                ("https://www.markthaus.example/markt/wochenprospekte/?pageNumber=3", "//WeeklyOffersPage"),
                ("real://offers/102", "//WeeklyOffersPage"),
                ("https://www.markthaus.example/markt/whatsapp-bk?bkz=1001&utm_campaign=hz-whatsapp", "//WeeklyOffersPage"),
                ("https://www.markthaus.example/markt/", "//DashboardPage"),
                ("https://www.markthaus.example/coupons/", "//DashboardPage/CouponCenterPage"),
                ("real://language", "//DashboardPage/LangSwitcherPage"),
                ("real://settings", "//DashboardPage/SettingsPage"),
                ("https://www.markthaus.example/payback/einkaufsgutscheine/", "//PaybackOverviewPage"),
            })
            {
                var screen = phone.Do("link " + link);
                Assert.Equal(location, Started.Location(phone));
                // Only this link has its page content checked; the others are checked by location
                // alone.
                if (link == "real://offers/102")
                {
                    Assert.Contains("Getränke", screen);
                }
            }

            // The coupon link is followed only after the app user is loaded. The campaign shows up
            // in the coupons fetched afterwards.
            Assert.True(Wait.For(() => Gateway.Instance.AppUser.Data != null));
            phone.Do("link https://www.markthaus.example/coupons/?c=SOMMER");
            var coupons = VelvaRiaApp.Next<CouponsReceivedEvent>(Gateway.Instance.CouponCenter.GetCoupons);
            Assert.Contains(coupons.Coupons, c => c.Title == "Gratis Kaffee");

            phone.Do("link https://www.markthaus.example/markt/suche/");
            Assert.IsType<BarcodeScannerPage>(phone.App.MainPage.Navigation.ModalStack.Last());
            // Closes the modal scanner so the phone is left without it.
            phone.Do("back");
        }

        [Fact]
        public void UnknownDeepLinkLeavesTheScreenAsItIs()
        {
            var phone = Started.InShell();
            phone.Do("link https://www.markthaus.example/payback/");
            phone.Do("link https://www.markthaus.example/unbekannt/");
            phone.Do("link real://unbekannt");
            // Both unknown links come after the payback link, so the location must still be the
            // payback page.
            Assert.Equal("//PaybackOverviewPage", Started.Location(phone));
        }
    }
}
