using System;
using System.Linq;
using DravaVo.Features.Account.ViewModels;
using DravaVo.Features.Account.Views;
using DravaVo.Features.OnBoarding.Views;
using DravaVo.Features.Payback.Views;
using OneSignalSDK.Xamarin;
using Real.MELBENO;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Schemas;
using Tests.ShoppingList;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Forms;
using Xunit;
using static Tests.Account.AccountTests;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.Account
{
    /// <summary>Manage services: the settings page for guests, in the onboarding and for a PAYBACK user.</summary>
    public class SettingsTests
    {
        public SettingsTests()
        {
            // xUnit builds a new instance of the class for every test, so this start-up runs
            // before each one.
            AccountTests.Start();
        }

        /// <summary>
        /// Flipping with ^= true inverts whatever state the switch has, so two calls in a row bring
        /// it back. The change goes through Screen.OnMain like the other UI actions here.
        /// </summary>
        private static void Toggle(Page page, string name) => Screen.OnMain(() => page.FindByName<Switch>(name).IsToggled ^= true);

        /// <summary>A signed-in PAYBACK user, linked (else the link is found expired at the login); with the permission of the Digitale Treue-Aktion if asked.</summary>
        private static void PaybackUser(bool digitaleTreue, bool linked = true)
        {
            // A fresh address per call keeps the sign-in from meeting an account left by an
            // earlier test or run.
            VelvaRiaApp.SignIn($"settings{Guid.NewGuid():N}@example.org");
            // The manager is a shared instance. Logging it out first keeps PAYBACK state from
            // another test out of this one.
            PaybackManager.Instance.OnLogout();
            PaybackManager.Instance.ActivatePayback("4711000012");
            // Activation is confirmed only once the user data shows the PAYBACK site permission.
            Assert.True(Wait.For(() => UserManager.Instance.User.SitePermissions.Payback));
            if (linked)
            {
                TestServer.PaybackSignIn(PaybackManager.Instance.PaybackOAuth);
            }
            else
            {
                // Without the PAYBACK sign-in, this login finds the link expired and the status
                // turns to tokenExpire.
                UserManager.Instance.RequestLogin(UserManager.Instance.User.Email, "secret1");
                Assert.True(Wait.For(() => PaybackManager.Instance.ServiceStatus == ServiceStatusStates.tokenExpire));
            }
            UserManager.Instance.UpdateUserProperty("/sitePermissions/digitaleTreue", digitaleTreue);
            // The test polls fresh user data until the server returns the new permission, so the
            // settings page opened next reads it.
            Assert.True(Wait.For(() => VelvaRiaApp.Next<DataReceivedEvent>(Gateway.Instance.Identity.RequestUserData).User.SitePermissions.DigitaleTreue == digitaleTreue));
        }

        [Fact]
        public void GuestSwitchesNotificationsAndGeofencingAndTheOnboardingGoesOn()
        {
            // Built this way, the page carries a "Weiter" toolbar item, which is checked at the
            // end.
            var page = new SettingsPage(true);
            Screen.Show(page, false);
            var vm = (SettingsPageViewModel)page.BindingContext;
            Assert.False(vm.IsLoggedIn || vm.PaybackSitePermission);
            // The starting states are recorded, so the test holds whatever consent an earlier test
            // stored.
            var notifications = vm.IsNotificationActive;
            var geofencing = vm.IsGeofenceActive;

            Toggle(page, "NotificationSwitch");
            Toggle(page, "GeofenceSwitch");
            Assert.Equal(!notifications, Gateway.Instance.Storage.GetOneSignalConsent());
            // Notifications count as on only when both the privacy consent and push are enabled.
            Assert.Equal(!notifications, OneSignal.Default.PrivacyConsent && OneSignal.Default.PushEnabled);
            Assert.Equal(!geofencing, Gateway.Instance.Storage.GetRadarConsent());
            // Toggling back restores the stored consents as they were found.
            Toggle(page, "NotificationSwitch");
            Toggle(page, "GeofenceSwitch");
            Assert.Equal(notifications, Gateway.Instance.Storage.GetOneSignalConsent());
            Assert.Equal(geofencing, Gateway.Instance.Storage.GetRadarConsent());

            Assert.Equal("Weiter", page.ToolbarItems[0].Text);
            // Activating through IMenuItemController runs the item as a tap would.
            Screen.OnMain(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
            Current<OnBoardingPage>();
        }

        [Fact]
        public void MarketingConsentIsGrantedAndRevokedAfterThePrompt()
        {
            PaybackUser(false);
            var page = Open<SettingsPage>("SettingsPage");
            var vm = (SettingsPageViewModel)page.BindingContext;
            // Consents arrive asynchronously, so the test waits for them before toggling.
            Assert.True(Wait.For(() => vm.IsMarketingConsentsReceived) && !vm.IsMarketingConsentsAccepted);

            Toggle(page, "MarketingConsentsSwitch");
            Assert.True(Wait.For(() => vm.IsMarketingConsentsAccepted && vm.IsMarketingConsentsReceived));
            Assert.Equal("Einwilligung ansehen", vm.MarketingLabelText);
            // Revoking needs a confirmation; granting did not.
            Toggle(page, "MarketingConsentsSwitch");
            Screen.Answer("Einverständnis widerrufen", "Widerrufen");
            Assert.True(Wait.For(() => !vm.IsMarketingConsentsAccepted && vm.IsMarketingConsentsReceived));

            Tap(page, "Mehr erfahren");
            Assert.Equal("Marketing Einverständnis", Current<WebViewPage>().Title);
        }

        [Fact]
        public void ExpiredPaybackLinkDisablesTheConsentAndLeadsToThePaybackLogin()
        {
            PaybackUser(false, false);
            var vm = (SettingsPageViewModel)Open<SettingsPage>("SettingsPage").BindingContext;
            // With an expired link, the consents are not fetched and their toggle is disabled.
            Assert.True(vm.PaybackRevokeTokenExpired && vm.IsMarketingConsentToggleDisabled && !vm.IsMarketingConsentsReceived);
            Screen.OnMain(() => vm.OnRevokeTokenImageTappedCommand.Execute(null));
            Current<PaybackLoginPage>();
        }

        [Fact]
        public void PaybackServicesStayOnDuringTheDigitaleTreueAndAreSwitchedOffAfterThePrompt()
        {
            PaybackUser(true);
            var page = Open<SettingsPage>("SettingsPage");
            var paybackSwitch = page.FindByName<Switch>("PaybackSwitch");
            Assert.True(paybackSwitch.IsToggled);
            Toggle(page, "PaybackSwitch");
            // During the Digitale Treue the prompt only informs, and the switch turns itself back
            // on.
            Screen.Answer("PAYBACK Services", "OK");
            Assert.True(Wait.For(() => paybackSwitch.IsToggled));

            UserManager.Instance.UpdateUserProperty("/sitePermissions/digitaleTreue", false);
            Assert.True(Wait.For(() => !VelvaRiaApp.Next<DataReceivedEvent>(Gateway.Instance.Identity.RequestUserData).User.SitePermissions.DigitaleTreue));
            // The page is reopened so it reads the permission as changed above.
            page = Open<SettingsPage>("SettingsPage");
            paybackSwitch = page.FindByName<Switch>("PaybackSwitch");
            Toggle(page, "PaybackSwitch");
            Screen.Answer("PAYBACK Services deaktivieren?", "Abbrechen");
            Assert.True(Wait.For(() => paybackSwitch.IsToggled));
            Toggle(page, "PaybackSwitch");
            Screen.Answer("PAYBACK Services deaktivieren?", "Deaktivieren");
            Assert.True(Wait.For(() => !VelvaRiaApp.Next<DataReceivedEvent>(Gateway.Instance.Identity.RequestUserData).User.SitePermissions.Payback));
            Assert.False(((SettingsPageViewModel)page.BindingContext).PaybackSitePermission);
            // With the permission off, toggling the switch opens the account binding page modally.
            Toggle(page, "PaybackSwitch");
            Assert.True(Wait.For(() => Shell.Current.Navigation.ModalStack.LastOrDefault() is PaybackAccountBindingPage));
        }
    }
}
