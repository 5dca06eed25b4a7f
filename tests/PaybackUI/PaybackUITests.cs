using Android.Content;
using Real.MELBENO;
using Real.MELBENO.Events;
using Real.MELBENO.Profile;
using Real.MELBENO.Schemas;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Schemas;
using Real.PAYBACK.Integration.UI.Components.WebViews;
using Real.PAYBACK.Integration.UI.ViewModels;
using Real.PAYBACK.Integration.UI.Views;
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xunit;

namespace Tests.PaybackUI
{
    /// <summary>The PAYBACK views (Real.PAYBACK.Integration.UI) as DravaVo's pages host them, against the server's PAYBACK pages.</summary>
    public class PaybackUITests
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private readonly UserManager _users;
        private readonly PaybackManager _payback;
        private readonly string _email = $"pbui{Guid.NewGuid():N}@example.org";
        private bool _closed;

        public PaybackUITests()
        {
            _ = TestServer.Root;
            try
            {
                _users = UserManager.Instance;
            }
            catch (InvalidOperationException)
            {
                UserManager.Init(ProfileMode.Live, ProfilePlatform.Android);
                _users = UserManager.Instance;
            }
            Forms.Init(new Context(), null);
            _payback = PaybackManager.Instance;
            _payback.OnLogout();
            PaybackEvents.PaybackCloseView = (s, e) => _closed = true;
        }

        private void Login()
        {
            var user = _users.User;
            _users.RequestLogin(_email, "secret1");
            Assert.True(Wait.For(() => _users.User != null && _users.User != user));
        }

        /// <summary>A new signed-in user; with a PAYBACK number, whose token status is checked on login (linked: valid).</summary>
        private void SignIn(bool number, bool linked = false)
        {
            bool registered = false;
            EventHandler<OperationCompleteEventArgs> done = (s, e) => registered = true;
            _users.OperationCompleted += done;
            _users.Register(new RossoRegisterRequestBody(_email, "secret1", true, "Pia", "Punkt", "w"));
            Assert.True(Wait.For(() => registered));
            _users.OperationCompleted -= done;
            Login();
            if (!number)
            {
                return;
            }
            _payback.ActivatePayback("4711000012");
            Assert.True(Wait.For(() => _users.User.SitePermissions.Payback));
            if (linked)
            {
                TestServer.PaybackSignIn(_payback.PaybackOAuth);
            }
            Login();
            Assert.True(Wait.For(() => linked ? _payback.Balance != null : _payback.ServiceStatus == ServiceStatusStates.tokenExpire));
        }

        /// <summary>Opens the page and submits its first form, as a tap on its button does; gives the answer page.</summary>
        private static string Submit(string url)
        {
            var action = Regex.Match(Http.GetStringAsync(url).Result, "action=\"([^\"]+)\"").Groups[1].Value;
            return Http.PostAsync(new Uri(new Uri(url), WebUtility.HtmlDecode(action)), null).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The JSON with which the page calls the function (what the Real.PAYBACK.Integration.UI.Droid bridge hands to InvokeAction).</summary>
        private static string Argument(string page, string function) => Regex.Match(page, function + @"\((.*)\);").Groups[1].Value;

        private static void Navigate(WebView web, string url)
        {
            ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url));
        }

        private static string ConsentPage(string name, string css = "")
        {
            var web = (WebView)new PaybackConsentView { CssStyle = css, ConsentName = name }.Content;
            Assert.True(Wait.For(() => web.Source is HtmlWebViewSource));
            return ((HtmlWebViewSource)web.Source).Html;
        }

        [Fact]
        public void ExpiredTokenIsRenewedThroughTheOAuthPage()
        {
            SignIn(true);
            Assert.False(new PaybackVoucherViewModel().IsPaybackActive);
            var web = (WebView)new ServicePAYBACKOAuth().Content;
            var page = ((UrlWebViewSource)web.Source).Url;
            Navigate(web, page);
            Assert.False(_closed);

            Navigate(web, TestServer.PaybackSignIn(page).Headers.Location.ToString());
            Assert.True(_closed);
            Assert.True(Wait.For(() => _payback.ServiceStatus == ServiceStatusStates.active && _payback.Balance != null));
        }

        [Fact]
        public void RegistrationCallbackClosesTheRegistration()
        {
            SignIn(false);
            var web = (PaybackHybridJBWebView)new ServicePAYBACKRegistrationPage().Content;
            web.InvokeAction(Argument(Submit(web.Uri), "onRegistrationFinished"));
            Assert.True(Wait.For(() => _closed));
            Assert.Matches("^4712[0-9]{6}$", _payback.PaybackRegistrationData.paybackNumber);
        }

        [Fact]
        public void VoucherActivationReloadsTheBalance()
        {
            SignIn(true, true);
            var model = new PaybackVoucherViewModel();
            var web = new PaybackVoucherJBWebView { BindingContext = model };
            web.SetBinding(PaybackVoucherJBWebView.UriProperty, "WebViewUrl");
            web.SetBinding(PaybackVoucherJBWebView.VoucherActivationListenerProperty, "VoucherActivationListener");
            model.WebViewSize = new Size(360, 640);
            Assert.True(Wait.For(() => web.Uri.EndsWith("&width=360&height=640")));
            bool reloaded = false;
            EventHandler<ObjectEventArgs> onBalance = (s, e) => reloaded = true;
            PaybackEvents.PaybackBalanceReceived += onBalance;
            web.InvokeAction(Argument(Submit(web.Uri), "OnVoucherActivated"));
            Assert.True(Wait.For(() => reloaded));
            PaybackEvents.PaybackBalanceReceived -= onBalance;
            Assert.Contains("Welcome e-voucher (100 points): activated", Http.GetStringAsync(web.Uri).Result);
        }

        [Fact]
        public void ECouponsPageIsSizedToTheView()
        {
            SignIn(true, true);
            var view = new PaybackECouponsView();
            view.Layout(new Rectangle(0, 0, 360, 640));
            var web = (WebView)view.Content;
            Assert.True(Wait.For(() => ((UrlWebViewSource)web.Source).Url.EndsWith("&width=360&height=640")));
            var url = ((UrlWebViewSource)web.Source).Url;
            Assert.Contains("10-fold points", Http.GetStringAsync(url).Result);
        }

        [Fact]
        public void ConsentViewShowsTheRenewedMarketingTextAndAGrantIsKept()
        {
            SignIn(true, true);
            // A service consent view on the same screen asks for its own consent meanwhile.
            var service = (WebView)new PaybackConsentView { ConsentName = "INTEGRATION_OIMIKI" }.Content;
            var html = ConsentPage("INTEGRATION_MARKETING", "p { font-size: 1.6rem; }");
            Assert.Contains("<style>p { font-size: 1.6rem; }</style>", html);
            Assert.Contains("now also by push message", html);
            Assert.True(Wait.For(() => service.Source is HtmlWebViewSource));
            Assert.Contains("my PAYBACK points balance", ((HtmlWebViewSource)service.Source).Html);

            PaybackConsents changed = null;
            EventHandler<ObjectEventArgs> onConsent = (s, e) => changed = (PaybackConsents)e.Content;
            PaybackEvents.PaybackAccountConsentsStateReceived += onConsent;
            _payback.UpdateConsents(ConsentsType.INTEGRATION_MARKETING, ActionType.grant);
            Assert.True(Wait.For(() => changed?.status == true));
            PaybackEvents.PaybackAccountConsentsStateReceived -= onConsent;
            ConsentPage("INTEGRATION_MARKETING");
            Assert.True(Wait.For(() => _payback.IsPbMarketingConsents));
        }

        [Fact]
        public void DeclinedServiceConsentShowsItsTextAndStaysOff()
        {
            SignIn(true, true);
            Assert.Contains("<head></head><body><p>I agree that my PAYBACK points balance", ConsentPage("INTEGRATION_OIMIKI"));
            Assert.True(Wait.For(() => _payback.EWEConsents == ConsentsStatus.revoked));
            Assert.False(_payback.IsPbEweConsents);
        }
    }
}
