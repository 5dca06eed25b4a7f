using Tests.Coupons;
using Tests.Push;
using Xunit;

namespace Tests.CouponPhone
{
    /// <summary>The coupon center of a signed-in user as the phone shows it (a process of its own: the started phone keeps one app user for the device, which each sign-in takes over).</summary>
    public class CouponPhoneTests
    {
        [Fact]
        public void PhoneShowsTheCouponsBarcodeReadBackFromItsCanvas()
        {
            var phone = Started.InShell();
            CouponCenterTests.SignIn();
            phone.Do("link https://www.markthaus.example/coupons/");
            var details = phone.Do("tap Barcode anzeigen");
            Assert.Contains("barcode: 910010001", details);
            Assert.DoesNotContain("(loading)", details);
        }
    }
}
