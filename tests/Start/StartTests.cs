using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using DravaVo;
using DravaVo.Features.Dashboard.Views;
using DravaVo.Features.OnBoarding.Views;
using DravaVo.Features.StartPage.Views;
using DravaVo.Features.StoreDetail.Views;
using DravaVo.Features.WeeklyOffers.Views;
using DravaVo.Styles;
using StandInDevice;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Tests.Start
{
    /// <summary>The app started as stubs/Device starts it (MainApplication, MainActivity), against the server.</summary>
    public class StartTests
    {
        public StartTests()
        {
            _ = TestServer.Root;
        }

        /// <summary>Taps the text of a translation key as the app shows it now.</summary>
        private static string Tap(Phone phone, string key) => phone.Do("tap " + (phone.App.Resources.TryGetValue(key, out var text) ? text : key));

        /// <summary>Starts the phone; without a saved store it goes through onboarding to the shell.</summary>
        private static Phone StartInShell(string store = "Heerdter Landstraße 120", string place = null)
        {
            var phone = Phone.Start();
            phone.Show();
            if (!(phone.App.MainPage is AppShell))
            {
                Tap(phone, "ViewsPermissionsPagePermissionsAllowButtonText");
                Tap(phone, "ViewsPermissionsPageActionSheetLocationAlwaysOptionAlways");
                if (place != null)
                {
                    phone.Do("tap magnifier");
                    phone.Do("type \"Nach Ort oder PLZ suchen\" " + place);
                }
                phone.Do("tap " + store);
            }
            for (var look = 0; look < 2; look++, phone.Show())
                while (PopupManager.Open.Any())
                    PopupManager.Open.Last().Answer(PopupManager.Open.Last().Buttons.Last());
            Assert.IsType<AppShell>(phone.App.MainPage);
            return phone;
        }

        private static Page Shown(Phone phone) => ((IShellSectionController)((Shell)phone.App.MainPage).CurrentItem.CurrentItem).PresentedPage;

        [Fact]
        public void LaunchOpensOnboardingWithoutAStoreAndTheShellWithOne()
        {
            Preferences.Remove("currentStore");
            var phone = Phone.Start();
            // The phone looks at the screen at once, as it does on its start, so the splash appears before it is left.
            phone.Now();
            Assert.IsType<StartPage>(phone.App.MainPage);
            phone.Show();
            Assert.IsType<PermissionsPage>(((NavigationPage)phone.App.MainPage).CurrentPage);
            using (var client = new HttpClient())
                Assert.True(Wait.For(() => client.GetStringAsync(TestServer.Root + "/analytics/api/v1/Analytics").Result.Contains("\"StartPage\"")));

            StartInShell();
            var again = Phone.Start();
            again.Show();
            Assert.IsType<DashboardPage>(Shown(again));
        }

        [Fact]
        public void WithTheServerUnreachableTheAppStillLeavesTheSplash()
        {
            var proxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9") { BypassProxyOnLocal = false };
            try
            {
                var phone = Phone.Start();
                phone.Show();
                Assert.IsNotType<StartPage>(phone.App.MainPage);
            }
            finally
            {
                HttpClient.DefaultProxy = proxy;
            }
        }

        [Fact]
        public void FlyoutOpensItsPagesTheStoreAndTheJobsLink()
        {
            var phone = StartInShell();
            var menu = phone.Do("tap Menu");
            Assert.Contains("App Ver. " + AppInfo.VersionString, menu);

            Tap(phone, "AppShellFlyoutMenuItemOffers");
            Assert.IsType<WeeklyOffersPage>(Shown(phone));
            phone.Do("tap Menu");
            var store = Tap(phone, "ViewsFlyoutStoreInfoViewStoreInfoTitleLabel");
            Assert.True(phone.App.MainPage.Navigation.ModalStack.LastOrDefault() is StoreDetailPage, store);
            phone.Do("back");
            phone.Do("tap Menu");
            Assert.Contains("browser: https://jobs.shop.example/", Tap(phone, "AppShellFlyoutMenuItemJobs"));
        }

        /// <summary>A start whose store states come after the saved store is loaded (the process runs on from
        /// an earlier start) shows no offers entry for a store without offers.</summary>
        [Fact]
        public void StoreWithoutOffersHasNoOffersEntry()
        {
            Preferences.Remove("currentStore");
            try
            {
                StartInShell("Invalidenstraße 50", "Berlin");
                var again = Phone.Start();
                again.Show();
                Assert.DoesNotContain((string)again.App.Resources["AppShellFlyoutMenuItemOffers"], again.Do("tap Menu").Split(Environment.NewLine));
                again.Do("back");
                // An update of another store, which has offers, leaves the entry hidden.
                Assert.Equal("1001", Tests.VelvaRia.App.Next<StoreUpdateEvent>(() => Gateway.Instance.StoreUpdate.GetUpdateForStore("1001")).Bkz);
                Assert.DoesNotContain((string)again.App.Resources["AppShellFlyoutMenuItemOffers"], again.Do("tap Menu").Split(Environment.NewLine));
            }
            finally
            {
                Preferences.Remove("currentStore");
            }
        }

        [Fact]
        public void ThemeFollowsTheSystemSetting()
        {
            var phone = StartInShell();
            try
            {
                phone.Do("theme dark");
                Assert.IsType<DarkTheme>(phone.App.Resources);
                phone.Do("theme light");
                Assert.IsType<LightTheme>(phone.App.Resources);
            }
            finally
            {
                AppInfo.RequestedTheme = AppTheme.Light;
            }
        }
    }
}
