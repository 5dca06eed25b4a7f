using System;
using Tests.Push;
using VelvaRia;
using VelvaRia.Events;
using Xunit;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.PaybackPhone
{
    /// <summary>PAYBACK on the phone, in a process of its own: the phone starts the app once, as Android does.</summary>
    public class PaybackPhoneTests
    {
        [Fact]
        public void GuestSignsInFirstLinksAMemberOnTheOAuthPageSeesItsPointsAndOpensThePaybackApp()
        {
            // Started.InShell returns the phone that was started once for this process.
            var phone = Started.InShell();
            var email = $"pbphone{Guid.NewGuid():N}@example.org";
            VelvaRiaApp.SignIn(email);
            // The account is created and then signed out, so the phone flow begins as a guest and
            // signs in with the same address.
            VelvaRiaApp.Next<LogoutEvent>(Gateway.Instance.Identity.Logout);
            phone.Do("link https://www.markthaus.example/payback/");
            Assert.Contains("== Anmelden ==", phone.Do("tap PAYBACK Konto verbinden"));
            phone.Do("type EmailEntry " + email);
            phone.Do("type PasswordEntry secret1");
            Assert.Contains("[PAYBACK Konto verbinden oder registrieren]", phone.Do("tap Anmelden"));

            phone.Do("tap PAYBACK Konto verbinden oder registrieren");
            phone.Do("tap PAYBACK Konto verbinden");
            phone.Do("type \"PAYBACK number\" 4711000012");
            // The first attempt types the number only and is expected to be refused; the number is
            // typed again with the password.
            Assert.Contains("Wrong PAYBACK number or password.", phone.Do("tap Sign in"));
            phone.Do("type \"PAYBACK number\" 4711000012");
            phone.Do("type Password punkte12");
            Assert.Contains("Punkte1250", phone.Do("tap Sign in"));
            // The pattern accepts both "details?id" and "details/?id".
            Assert.Matches("system: open: market://details/?\\?id=de\\.payback\\.client\\.android", phone.Do("tap PAYBACK App öffnen"));
            Assert.Contains("Welcome e-voucher", phone.Do("tap Einkaufsgutscheine"));
        }
    }
}
