using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using DravaVo.Base.Hybrid;
using DravaVo.Features.Advertisements.Views;
using DravaVo.Features.Dashboard.ViewModels;
using DravaVo.Features.Dashboard.Views;
using DravaVo.Features.Payback.ViewModels;
using DravaVo.Features.Payback.Views;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.UI.Components.WebViews;
using Real.PAYBACK.Integration.UI.Views;
using StubServer;
using Tests.ShoppingList;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.PaybackScreens
{
    /// <summary>The PAYBACK screens of the app (DravaVo) in a shell with the PAYBACK overview, as AppShell has it.</summary>
    public class PaybackScreenTests
    {
        /// <summary>
        /// Redirects are not followed, so a POST's own answer page is read, and the sign-in's 302
        /// can be asserted as it is sent.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private readonly PaybackManager _payback;

        public PaybackScreenTests()
        {
            var shell = Screen.Start();
            // Shell changes are made on the main thread. The overview is shell content under its
            // route; the other pages are registered under their type names for navigation.
            Screen.OnMain(() => shell.Items.Add(new ShellContent { Route = "PaybackOverviewPage", Content = new PaybackOverviewPage() }));
            foreach (var page in new[] { typeof(PaybackLoginPage), typeof(PaybackRegistrationPage), typeof(PaybackECouponsPage), typeof(PaybackVoucherPage), typeof(PaybackConsentPage) })
            {
                Routing.RegisterRoute(page.Name, page);
            }
            _payback = PaybackManager.Instance;
            _payback.OnLogout();
        }

        /// <summary>A new signed-in user; with a PAYBACK member linked on the OAuth page (linked: valid, else the server has expired the link).</summary>
        internal static void SignIn(bool number, bool linked = false)
        {
            var payback = PaybackManager.Instance;
            // Identity is shared by all tests, so a user left from an earlier test is logged out
            // first.
            if (Gateway.Instance.Identity.IsLoggedIn)
            {
                Gateway.Instance.Identity.Logout();
            }
            VelvaRiaApp.SignIn($"pb007{Guid.NewGuid():N}@example.org");
            if (!number)
            {
                return;
            }
            // LinkSeconds 0 makes the server issue a link that is already expired. It is reset to
            // 3600 at once so later sign-ins get valid links.
            PaybackRoutes.LinkSeconds = linked ? 3600 : 0;
            Assert.Equal(HttpStatusCode.Redirect, TestServer.PaybackSignIn(payback.PaybackOAuth).StatusCode);
            PaybackRoutes.LinkSeconds = 3600;
            // User data is requested again so SitePermissions reflect the new link.
            Assert.True(VelvaRiaApp.Next<DataReceivedEvent>(Gateway.Instance.Identity.RequestUserData).User.SitePermissions.Payback);
            if (linked)
            {
                // No new login follows, so the token status is checked explicitly.
                payback.VerifyPbTokenStatus();
                Assert.True(Wait.For(() => payback.Balance != null));
            }
        }

        private static T Current<T>() where T : Page
        {
            Assert.True(Wait.For(() => Shell.Current.CurrentPage is T), $"{Shell.Current.CurrentPage} shown");
            return (T)Shell.Current.CurrentPage;
        }

        private static PaybackOverviewPageViewModel Overview()
        {
            // The "//" route navigates to the overview as a shell root rather than pushing it.
            Screen.OnMain(() => Shell.Current.GoToAsync("//PaybackOverviewPage"));
            return (PaybackOverviewPageViewModel)Current<PaybackOverviewPage>().BindingContext;
        }

        /// <summary>Submits the page's first form as a tap on its button does; gives the JSON the answer page calls the function with.</summary>
        private static string Submit(string url, string function)
        {
            // The action is HTML-decoded because the attribute may hold entities such as &amp;. It
            // is resolved against the page URL since it may be relative.
            var action = Regex.Match(Http.GetStringAsync(url).Result, "action=\"([^\"]+)\"").Groups[1].Value;
            var page = Http.PostAsync(new Uri(new Uri(url), WebUtility.HtmlDecode(action)), null).Result.Content.ReadAsStringAsync().Result;
            // The greedy group runs to the last ");" on the line. No match gives an empty string.
            return Regex.Match(page, function + @"\((.*)\);").Groups[1].Value;
        }

        [Fact]
        public void LinkExpiredAfterARestartIsShownAndRenewedThroughTheOAuthPage()
        {
            SignIn(true);
            // Only PaybackManager is reset; the app user stays signed in.
            _payback.OnLogout(); // as after a restart: the link's status is not known yet
            var vm = Overview();
            // With an expired link, the overview shows neither the active state nor the sign-up
            // offer.
            Assert.True(Wait.For(() => vm.IsTokenExpired && !vm.IsActive && !vm.IsSignUpVisible));

            Screen.OnMain(() => vm.RenewCommand.Execute(null));
            var web = (WebView)((ServicePAYBACKOAuth)Current<PaybackLoginPage>().FrameContent).Content;
            var redirect = TestServer.PaybackSignIn(((UrlWebViewSource)web.Source).Url).Headers.Location.ToString();
            // The redirect is handed to the WebView as a navigation, as the platform view would
            // report it; the OAuth page reacts to that URL.
            Screen.OnMain(() => ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, redirect)));

            // The overview's view model is read again after returning, and is not assumed to be
            // the one read before.
            vm = (PaybackOverviewPageViewModel)Current<PaybackOverviewPage>().BindingContext;
            Assert.True(Wait.For(() => vm.IsActive && vm.Points == "1250"));
            var points = Shell.Current.CurrentPage.FindByName<PaybackPointsView>("PointsView").FindByName<Label>("PaybackPointsLabel");
            Assert.True(Wait.For(() => points.FormattedText.ToString().EndsWith("1250")));
        }

        [Fact]
        public void EVoucherActivationReloadsTheBalanceAndECouponsShowTheirPage()
        {
            SignIn(true, true);
            var vm = Overview();
            Screen.OnMain(() => vm.ECouponsCommand.Execute(null));
            var coupons = (WebView)((PaybackECouponsView)Current<PaybackECouponsPage>().FrameContent).Content;
            Assert.Contains("10-fold points", Http.GetStringAsync(((UrlWebViewSource)coupons.Source).Url).Result);

            Screen.OnMain(() => vm.EVouchersCommand.Execute(null));
            var web = Current<PaybackVoucherPage>().FindByName<PaybackVoucherJBWebView>("VoucherWebView");
            bool reloaded = false;
            EventHandler<ObjectEventArgs> onBalance = (s, e) => reloaded = true;
            PaybackEvents.PaybackBalanceReceived += onBalance;
            web.InvokeAction(Submit(web.Uri, "OnVoucherActivated"));
            Assert.True(Wait.For(() => reloaded));
            PaybackEvents.PaybackBalanceReceived -= onBalance;
        }

        [Fact]
        public void NotGrantedConsentShowsItsTextAndAcceptGrantsIt()
        {
            SignIn(true, true);
            var vm = Overview();
            Screen.OnMain(() => vm.ConsentsCommand.Execute(null));
            var page = Current<PaybackConsentPage>();
            var consent = (PaybackConsentViewModel)page.BindingContext;
            Assert.Equal("PAYBACK Services", page.Title);
            var web = (WebView)page.FindByName<PaybackConsentView>("ConsentWebView").Content;
            Assert.True(Wait.For(() => consent.IsButtonVisible && web.Source is HtmlWebViewSource));
            Assert.Contains("I agree that my PAYBACK points balance", ((HtmlWebViewSource)web.Source).Html);

            Screen.OnMain(() => consent.AcceptConsentCommand.Execute(null));
            Assert.True(Wait.For(() => !consent.IsButtonVisible));
        }

        [Fact]
        public void UserWithoutPaybackRegistersAndIsSentToTheLogin()
        {
            SignIn(false);
            var vm = Overview();
            Assert.True(vm.IsSignUpVisible && !vm.IsActive && !vm.IsTokenExpired);

            Screen.OnMain(() => vm.SignUpCommand.Execute(null));
            // The account binding page is shown modally, so it is looked for on the modal stack,
            // not as the current shell page.
            Assert.True(Wait.For(() => Shell.Current.Navigation.ModalStack.LastOrDefault() is PaybackAccountBindingPage));
            var binding = (PaybackAccountBindingPage)Shell.Current.Navigation.ModalStack.Last();
            Screen.OnMain(() => ((IButtonController)binding.FindByName<Button>("PaybackRegisterButton")).SendClicked());
            var web = (PaybackHybridJBWebView)((ServicePAYBACKRegistrationPage)Current<PaybackRegistrationPage>().FrameContent).Content;
            web.InvokeAction(Submit(web.Uri, "onRegistrationFinished"));
            Current<PaybackLoginPage>();
            // A number from the registration is expected to be "4712" followed by six digits.
            Assert.Matches("^4712[0-9]{6}$", _payback.PaybackRegistrationData.paybackNumber);
        }

        [Fact]
        public void OfflineOverviewWarnsThatThePointsCannotBeLoaded()
        {
            SignIn(true, true);
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                var vm = Overview();
                Assert.True(vm.IsOffline && vm.IsActive);
                Assert.Contains("Keine Internetverbindung: Dein Punktestand kann gerade nicht geladen werden.", Screen.Texts(Shell.Current.CurrentPage));
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void PaybackAdTileOpensTheWebGameForTheSignedInCustomer()
        {
            // PromotionPage is a route only this test needs.
            Routing.RegisterRoute("PromotionPage", typeof(PromotionPage));
            SignIn(false);
            Assert.True(Wait.For(() => Gateway.Instance.CurrentPaybackAdvertisements != null));
            var vm = Overview();
            Assert.True(Wait.For(() => vm.Ads?.Count == 1));
            AdvertisementView tile = null;
            Screen.OnMain(() => tile = Screen.All(Shell.Current.CurrentPage).OfType<AdvertisementView>().Single());
            var title = tile.FindByName<Label>("TitleLabel");
            Assert.Equal(("Punkte sammeln", "PaybackRegular"), (title.Text, title.FontFamily));
            Screen.OnMain(() => ((TapGestureRecognizer)tile.GestureRecognizers[0]).SendTapped(tile));
            var promotion = Current<PromotionPage>();
            var model = Assert.IsType<PromotionPageViewModel>(promotion.BindingContext);
            Assert.True(Wait.For(() => model.WebViewURL != null));
            Assert.StartsWith(TestServer.Root + "/backend/promotions/a2?token=", model.WebViewURL);
            Assert.True(model.IsIntroVisible && !model.IsPlayoutVisible);

            Assert.Contains("Take part", Http.GetStringAsync(model.WebViewURL).Result);
            // Taking part is accepted once; a second POST to the same URL answers 409 Conflict.
            Assert.Equal(HttpStatusCode.OK, Http.PostAsync(model.WebViewURL, null).Result.StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, Http.PostAsync(model.WebViewURL, null).Result.StatusCode);

            var web = Screen.All(promotion).OfType<HybridView>().Single();
            // A successful navigation to the promotion URL switches the model from intro to
            // playout.
            Screen.OnMain(() => ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, model.WebViewURL, WebNavigationResult.Success)));
            Assert.True(model.IsPlayoutVisible && !model.IsIntroVisible);
        }
    }
}
