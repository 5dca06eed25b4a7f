using StandInDevice;
using VelvaRia;
using Xamarin.Essentials;
using Xunit;

namespace Tests.Dashboard
{
    public class DashboardTests
    {
        /// <summary>A phone that has picked store 1001, started again (now the device has an app user), in the dark theme.</summary>
        [Fact]
        public void DashboardShowsTheFeedAndTheCouponTileTheFlyoutFooterLeadsToTheLanguagesAndBackAsksBeforeClosing()
        {
            // The value is thrown away; the property is read first so whatever its getter sets up
            // exists before the phone starts.
            _ = TestServer.Root;
            // Without a saved store or onboarding flag, the first start runs the full onboarding.
            Preferences.Remove("currentStore");
            Gateway.Instance.Storage.LocalDrive.DeleteGeneralItem("onboarding_completed");
            var first = Phone.Start();
            first.Show();
            first.Do("tap Erlauben");
            first.Do("answer Immer erlauben");
            first.Do("tap Heerdter Landstraße 120");
            first.Do("answer Nur notwendige Daten");

            // Set before the second start, and restored in finally because the theme is static.
            AppInfo.RequestedTheme = AppTheme.Dark;
            try
            {
                var phone = Phone.Start();
                // The coupon tile appears only after the coupons load, so it is polled for.
                Assert.True(Wait.For(() => phone.Now().Contains("Coupons ansehen")));
                var dashboard = phone.Now();
                Assert.Contains("Die Angebote der Woche sind da.", dashboard);
                Assert.Contains("Neu in Heerdt", dashboard);
                Assert.Contains("Für dich bereit: " + Gateway.Instance.CouponCenter.Status.CouponsAvailable, dashboard);
                Assert.DoesNotContain("Jetzt einlösen", dashboard);

                Assert.Contains("App Ver. " + AppInfo.VersionString, phone.Do("tap Menu"));
                Assert.Contains("Wähle die Sprache der App.", phone.Do("tap Deutsch"));
                phone.Do("back");

                // Back on the dashboard asks first: "Nein" keeps the app running, and a second
                // back with "Ja" ends it.
                Assert.Contains("Möchtest du die App schließen?", phone.Do("back"));
                phone.Do("answer Nein");
                Assert.False(phone.Finished);
                phone.Do("back");
                phone.Do("answer Ja");
                Assert.True(phone.Finished);
            }
            finally
            {
                AppInfo.RequestedTheme = AppTheme.Light;
            }
        }
    }
}
