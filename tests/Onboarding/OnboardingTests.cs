using System;
using System.Linq;
using DravaVo;
using DravaVo.Features.OnBoarding.Views;
using Mapsui.UI.Forms;
using StandInDevice;
using VelvaRia;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tests.Onboarding
{
    /// <summary>A new phone (no saved store) from the start: the permissions page, then the store picker.</summary>
    public class OnboardingTests
    {
        /// <summary>
        /// On Sundays the stores are expected closed; on other days they are expected open until
        /// 22:00.
        /// </summary>
        private static readonly string Hours = DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? "Heute geschlossen" : "Heute bis 22:00 Uhr geöffnet";
        private readonly Phone _phone;

        public OnboardingTests()
        {
            // xUnit runs the constructor before each test, so every test starts a new phone with
            // no saved store and no onboarding flag.
            _ = TestServer.Root;
            Preferences.Remove("currentStore");
            Gateway.Instance.Storage.LocalDrive.DeleteGeneralItem("onboarding_completed");
            _phone = Phone.Start();
            _phone.Show();
        }

        private string Allow()
        {
            _phone.Do("tap Erlauben");
            return _phone.Do("answer Immer erlauben");
        }

        private string Search(string place)
        {
            _phone.Do("tap magnifier");
            return _phone.Do("type \"Nach Ort oder PLZ suchen\" " + place);
        }

        /// <summary>
        /// Counts the map pins on the onboarding page, which must be the current page of the
        /// navigation page.
        /// </summary>
        private int Pins() => ((OnBoardingPage)((NavigationPage)_phone.App.MainPage).CurrentPage).FindByName<MapView>("MyMapView").Pins.Count;

        [Fact]
        public void AllowListsTheStoresNearTheDeviceAndNearAPlaceAndThePickedStoreIsLoaded()
        {
            var near = Allow();
            Assert.Contains("Heerdter Landstraße 120", near);
            Assert.Contains("0.08 km entfernt", near);
            Assert.Contains(Hours, near);
            Assert.DoesNotContain("Berlin", near);
            // All four stores near the device get a pin.
            Assert.Equal(4, Pins());

            var berlin = Search("Berlin");
            Assert.Contains("Invalidenstraße 50", berlin);
            // The distance is measured from the searched place, not from the device.
            Assert.Contains("0.88 km entfernt", berlin);
            Assert.DoesNotContain("Heerdter", berlin);

            // Cleared so the wait below proves that picking the store loads all three again.
            Gateway.Instance.MyStoreInfo = null;
            Gateway.Instance.CurrentCatalog = null;
            Gateway.Instance.CurrentOfferAdvertisements = null;
            // The store on Heerdter Landstraße is tapped from the Neuss results, so it must be
            // listed there too.
            _phone.Do("type \"Nach Ort oder PLZ suchen\" Neuss");
            var dashboard = _phone.Do("tap Heerdter Landstraße 120");
            Assert.IsType<AppShell>(_phone.App.MainPage);
            // The saved store holds the id as a quoted string.
            Assert.Contains("\"1001\"", Preferences.Get("currentStore", null));
            Assert.True(Wait.For(() => Gateway.Instance.MyStoreInfo != null && Gateway.Instance.CurrentCatalog != null && Gateway.Instance.CurrentOfferAdvertisements != null));
            Assert.Contains("Neu in Heerdt", dashboard);
            _phone.Do("answer Nur notwendige Daten");
        }

        [Fact]
        public void WithoutLocationPermissionTheStoresNearTheDefaultPointAreListed()
        {
            var position = StandIn.Position;
            // The Berlin position is ignored without permission, so the stores near the default
            // point are listed instead.
            StandIn.Position = new Location(52.52, 13.405);
            Environment.SetEnvironmentVariable("DEVICE_PERMISSIONS", "denied");
            try
            {
                // Push is refused too, so the location is not asked.
                var list = _phone.Do("tap Erlauben");
                Assert.Contains("Standort benötigt", list);
                Assert.Contains("Heerdter Landstraße 120", list);
                Assert.DoesNotContain("Invalidenstraße", list);
            }
            finally
            {
                // Each activity the phones of this test run started shows the alert.
                foreach (var popup in PopupManager.Open.Where(p => p.Title == "Standort benötigt"))
                    popup.Answer("Schließen");
                Environment.SetEnvironmentVariable("DEVICE_PERMISSIONS", null);
                StandIn.Position = position;
            }
        }

        [Fact]
        public void AnUnknownPlaceOrNoNetworkLeavesTheList()
        {
            Allow();
            // An unknown place leaves the previous list in place.
            Assert.Contains("Heerdter Landstraße 120", Search("Atlantis"));
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                // Offline, a search for a known place also leaves the list unchanged.
                Assert.Contains("Heerdter Landstraße 120", _phone.Do("type \"Nach Ort oder PLZ suchen\" Berlin"));
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }
    }
}
