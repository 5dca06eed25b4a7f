using System;
using System.Linq;
using DravaVo.Features.Account.Views;
using DravaVo.Features.CouponCenter.Views;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Tests.ShoppingList;
using VelreVel.AppBackend.Api;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Forms;
using Xunit;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.Coupons
{
    public class CouponCenterTests : IDisposable
    {
        public CouponCenterTests()
        {
            Screen.Start();
        }

        public void Dispose()
        {
            LogOut();
        }

        private static void LogOut()
        {
            if (Gateway.Instance.Identity.IsLoggedIn)
                VelvaRiaApp.Next<LogoutEvent>(Gateway.Instance.Identity.Logout);
        }

        /// <summary>A new account signs in, and the sign-in loads its app user from the backend.</summary>
        internal static void SignIn()
        {
            LogOut();
            var user = VelvaRiaApp.SignIn($"coupons{Guid.NewGuid():N}@example.org");
            Assert.True(Wait.For(() => Gateway.Instance.AppUser.Data?.AccountNumber == user.AccountNumber));
        }

        /// <summary>Opens the coupon center as the dashboard tile does and waits for this many cards.</summary>
        private static CouponListCardView[] Open(int cards)
        {
            var page = Screen.Show(new CouponCenterPage(), modal: false);
            Assert.True(Wait.For(() => Screen.All(page).OfType<CouponListCardView>().Count() == cards));
            return Screen.All(page).OfType<CouponListCardView>().ToArray();
        }

        private static long Available() => VelvaRiaApp.Next<CouponsAvailableEvent>(Gateway.Instance.CouponCenter.CheckCoupons).CouponsAvailable;

        [Fact]
        public void CouponIsShownWithItsBarcodeAndDisclaimersAndItsViewIsTracked()
        {
            SignIn();
            var cards = Open(2);
            Assert.Equal(new[] { "10 % auf Ihren Einkauf", "5fach Punkte auf Obst" }, cards.Select(c => Screen.Texts(c)[0]));
            Assert.Equal(2, Available());

            Screen.OnMain(() => ((IButtonController)Screen.All(cards[1]).OfType<Button>().Single()).SendClicked());
            Assert.True(Wait.For(() => Shell.Current.Navigation.NavigationStack.Last() is CouponDetailsPage));
            var details = (CouponDetailsPage)Shell.Current.Navigation.NavigationStack.Last();
            Assert.Contains("(91)0010002", Screen.Texts(details));
            Assert.Contains("Nur mit PAYBACK Karte.", Screen.Texts(details));
            var bars = 0;
            var barcode = details.FindByName<SKCanvasView>("barcodeView");
            barcode.PaintSurface += (s, e) =>
            {
                using (var bitmap = SKBitmap.FromImage(e.Surface.Snapshot()))
                    bars = bitmap.Pixels.Count(p => p == SKColors.Black);
            };
            Screen.OnMain(() => barcode.Layout(new Rectangle(0, 0, 360, 200)));
            Assert.True(bars > 0);
            Assert.True(Wait.For(() => Available() == 1));
        }

        [Fact]
        public void CouponLinkActivatesTheCampaignCoupon()
        {
            SignIn();
            Open(2);
            CouponApi.Instance.ActivateCoupon(Gateway.Instance.AppUser.Data.Id, "SOMMER").Wait();
            Assert.Equal(3, Available());
            Assert.Equal("Gratis Kaffee", Screen.Texts(Open(3)[2])[0]);
        }

        [Fact]
        public void GuestHasNoCouponsAndIsSentToLogin()
        {
            Gateway.Instance.AppUser.Data = null;
            Gateway.Instance.CouponCenter.Status.CouponsAvailable = 0;
            var page = Screen.Show(new CouponCenterPage(), modal: false);
            Assert.Equal(new[] { "Zurzeit sind keine Coupons für Sie verfügbar.", "Coupons aktivieren" }, Screen.Texts(page));
            // With no coupons to load, the loading indicator goes again.
            Assert.True(Wait.For(() => !Application.Current.MainPage.IsBusy));
            Screen.OnMain(() => ((IButtonController)Screen.All(page).OfType<Button>().Single()).SendClicked());
            Assert.True(Wait.For(() => Shell.Current.Navigation.NavigationStack.Last() is LoginPage));
        }
    }
}
