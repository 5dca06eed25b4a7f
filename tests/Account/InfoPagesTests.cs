using System;
using System.Collections.Generic;
using System.Linq;
using DravaVo.Features.Account.Views;
using DravaVo.Features.Alerts.Views;
using DravaVo.Features.Language.Views;
using Plugin.StoreReview;
using Tests.App;
using Tests.ShoppingList;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.VersionAppInfo;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static Tests.Account.AccountTests;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.Account
{
    /// <summary>The language picker, customer service and legal pages and the update page.</summary>
    public class InfoPagesTests : IDisposable
    {
        private readonly List<string> _requests = new List<string>();

        public InfoPagesTests()
        {
            AccountTests.Start();
            // StandIn.RequestShown is static; Dispose removes this handler so later tests add
            // nothing to this instance's list.
            StandIn.RequestShown += OnRequest;
        }

        public void Dispose()
        {
            StandIn.RequestShown -= OnRequest;
            // Undoes this class's global changes, APP_BUILD and the language, since other tests
            // tap German texts.
            Environment.SetEnvironmentVariable("APP_BUILD", null);
            AppSetup.SwitchTo("de", "ViewsLangSwitcherPageTitle", "Sprache");
        }

        private void OnRequest(object sender, string request) => _requests.Add(request);

        [Fact]
        public void PickedLanguageChangesTheTextsAndIsKept()
        {
            var page = Open<LangSwitcherPage>("LangSwitcherPage");
            Assert.True(page.FindByName<Label>("GermanSelectedIcon").IsVisible);
            Tap(page, "English");
            Assert.True(Wait.For(() => AppSetup.Text("ViewsLangSwitcherPageTitle") == "Language" && Shell.Current.Navigation.NavigationStack.Count == 1));
            Assert.True(page.FindByName<Label>("EnglishSelectedIcon").IsVisible && !page.FindByName<Label>("GermanSelectedIcon").IsVisible);
            // The choice is kept by storing "en" on the local drive.
            Assert.Equal("en", Gateway.Instance.Storage.LocalDrive.LoadGeneralItem("language"));
        }

        [Fact]
        public void CustomerServiceMailsAndCallsOrCopiesTheNumberInAnyLanguage()
        {
            AppSetup.SwitchTo("en", "ViewsLangSwitcherPageTitle", "Language");
            var page = (CustomerServicePage)Open<CustomerServicePage>("CustomerServicePage");
            var mail = Screen.All(page).OfType<Frame>().First(f => f.AutomationId == "CustomerServiceButton");
            Screen.OnMain(() => page.OnMailButtonTapped(mail, EventArgs.Empty));
            // The app runs in English, but the mail subject is expected in German.
            Assert.True(Wait.For(() => _requests.Contains("mail to info@customerservice.example: Kontakt aus der App")));

            Screen.OnMain(() => page.OnCallButtonTapped(null, EventArgs.Empty));
            // The option shows the number as 0800 -000 00 00; dialling and copying must use the
            // digits only, 08000000000.
            Screen.Answer("", "0800 -000 00 00 call");
            Assert.True(Wait.For(() => _requests.Contains("dial: 08000000000")));
            Screen.OnMain(() => page.OnCallButtonTapped(null, EventArgs.Empty));
            Screen.Answer("", "Copy number");
            Assert.True(Wait.For(() => Clipboard.Text == "08000000000"));
        }

        [Fact]
        public void LegalDocumentsOpenInTheWebViewPage()
        {
            var page = (LegalPage)Open<LegalPage>("LegalPage");
            foreach (var (frame, title, url) in new[] { ("AGBFrame", "Nutzungsbedingungen", "terms"), ("DatenschutzFrame", "Datenschutz", "privacy"), ("ImpressumFrame", "Impressum", "imprint") })
            {
                Screen.OnMain(() => page.OnButtonTapped(page.FindByName<Frame>(frame), EventArgs.Empty));
                var web = Current<WebViewPage>();
                Assert.Equal(title, web.Title);
                Assert.Equal(TestServer.Root + "/legal/" + url, ((UrlWebViewSource)web.FindByName<WebView>("webView").Source).Url);
                // Back to LegalPage before the next frame, so each document opens from it.
                Screen.OnMain(() => Shell.Current.GoToAsync(".."));
                Current<LegalPage>();
            }
            Screen.OnMain(() => page.TranslatedWithDeepL_Tapped(null, EventArgs.Empty));
            Assert.Contains("browser: https://www.deepl.com/", _requests);
        }

        [Fact]
        public void NewerBuildOnTheServerIsAnnouncedAndItsPageLeadsToTheStore()
        {
            VelvaRiaApp.Start();
            // With the app's own build no update event is expected within the wait; APP_BUILD 0
            // then makes the server's build the newer one.
            Assert.Null(VelvaRiaApp.Next<UpdateAvailableEvent>(VersioningService.Instance.Start, 2));
            Environment.SetEnvironmentVariable("APP_BUILD", "0");
            Assert.NotNull(VelvaRiaApp.Next<UpdateAvailableEvent>(VersioningService.Instance.Start));

            var page = Screen.Show(new MandatoryUpdatePage());
            Assert.Equal("v. 1.0.0", page.FindByName<Label>("VersionLabel").Text);
            Assert.Equal("Coupons und PAYBACK.", page.FindByName<Label>("UpdateDescriptionLabel").Text);
            Tap(page, "Jetzt aktualisieren");
            Assert.Contains("OpenStoreListing com.wfp2.realapp", CrossStoreReview.Current.Requests);
        }
    }
}
