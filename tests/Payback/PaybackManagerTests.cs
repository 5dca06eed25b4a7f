using Real.MELBENO;
using Real.MELBENO.Events;
using Real.MELBENO.Profile;
using Real.MELBENO.Schemas;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Components;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Schemas;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xunit;

namespace Tests.Payback
{
    public class PaybackManagerTests
    {
        /// <summary>
        /// ActivatePayback uses this number, and the card structure reports it back as the PAYBACK
        /// part of the main card and, behind a fixed prefix, as its full number. Changing it
        /// changes those expectations too.
        /// </summary>
        private const string Number = "4711000012";
        private readonly UserManager _users;
        private readonly PaybackManager _payback;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test registers an account of its own
        /// under a fresh address.
        /// </summary>
        private readonly string _email = $"pb{Guid.NewGuid():N}@example.org";

        public PaybackManagerTests()
        {
            // The value is discarded. Only its first access matters, and it happens before
            // UserManager is first used.
            _ = TestServer.Root;
            // UserManager.Instance throws InvalidOperationException until Init has run. The first
            // test in the process initialises it, and later tests reuse that instance.
            try
            {
                _users = UserManager.Instance;
            }
            catch (InvalidOperationException)
            {
                UserManager.Init(ProfileMode.Live, ProfilePlatform.Android);
                _users = UserManager.Instance;
            }
            _payback = PaybackManager.Instance;
            // PaybackManager is a singleton shared by every test, so each test starts it from the
            // logged-out state.
            _payback.OnLogout();
        }

        /// <summary>Signs in through UserManager (which makes PaybackManager check the PAYBACK link) and waits for the user.</summary>
        private void Login()
        {
            var user = _users.User;
            _users.RequestLogin(_email, "secret1");
            // The check compares against the previous user object because SignIn logs in twice.
            // Waiting only for non-null would pass at once on the second call.
            Assert.True(Wait.For(() => _users.User != null && _users.User != user));
        }

        /// <summary>A new signed-in user whose account carries the PAYBACK number; linked: the OAuth page was passed too.</summary>
        private void SignIn(bool linked)
        {
            bool registered = false;
            EventHandler<OperationCompleteEventArgs> done = (s, e) => registered = true;
            // The handler is subscribed before Register so the completion cannot be missed. It is
            // removed afterwards so later tests on the shared manager do not flip this flag.
            _users.OperationCompleted += done;
            _users.Register(new RossoRegisterRequestBody(_email, "secret1", true, "Pia", "Punkt", "w"));
            Assert.True(Wait.For(() => registered));
            _users.OperationCompleted -= done;
            Login();
            _payback.ActivatePayback(Number);
            Assert.True(Wait.For(() => _users.User.SitePermissions.Payback));
            if (linked)
            {
                var answer = TestServer.PaybackSignIn(_payback.PaybackOAuth);
                Assert.Equal(_payback.OAuthRedirectURL, answer.Headers.Location.ToString());
            }
            // The link is checked on login, so a second login is what makes the manager see the
            // activation and the OAuth link.
            Login();
            // Without a link nothing is awaited, because Balance stays null.
            Assert.True(!linked || Wait.For(() => _payback.Balance != null));
        }

        /// <summary>Runs the call and gives the content of the first event raised on the handler field.</summary>
        private static T Await<T>(ref EventHandler<ObjectEventArgs> handler, Action call) where T : class
        {
            T content = null;
            // An event whose content is not a T leaves content null, so waiting goes on.
            EventHandler<ObjectEventArgs> received = (s, e) => content = e.Content as T;
            handler += received;
            call();
            Assert.True(Wait.For(() => content != null), "no event");
            handler -= received;
            return content;
        }

        [Fact]
        public void LinkedUserGetsBalanceAndCardStructure()
        {
            SignIn(true);
            // Total is available plus blocked: 1250 + 80 = 1330.
            Assert.Equal(("1330", "1250", "80"), (_payback.Balance.TotalPointsAmount, _payback.Balance.AvailablePointsAmount, _payback.Balance.BlockedPointsAmount));
            Assert.Equal(ServiceStatusStates.active, _payback.ServiceStatus);
            Assert.Equal("http://localhost:5080/payback/evoucher?token=" + _users.Token.AccessToken, _payback.EVoucherCenter);

            var cards = Await<List<PaybackAccountStructure>>(ref PaybackEvents.PaybackAccountStructureReceived, _payback.LoadPaybackStructure);
            Assert.Equal(2, cards.Count);
            Assert.True(cards[0].mainCard);
            // The full card number is the PAYBACK number with "308342" in front; "2" is the check
            // digit the card reports.
            Assert.Equal(("308342" + Number, Number, "2"), (cards[0].number, cards[0].numberParts.paybackNumber, cards[0].numberParts.luhnNumber));
            Assert.True(cards[1].blocked);
        }

        [Fact]
        public void ConsentsAreReadGrantedAndRevoked()
        {
            SignIn(true);
            var consent = Await<PaybackConsents>(ref PaybackEvents.PaybackAccountConsentsStateReceived, () => _payback.GetConsents(ConsentsType.INTEGRATION_MARKETING));
            Assert.Equal(("Marketing consent", false), (consent.displayName, consent.status));
            Assert.True(Wait.For(() => _payback.MarketingConsents == ConsentsStatus.revoked));

            Assert.True(Await<PaybackConsents>(ref PaybackEvents.PaybackAccountConsentsStateReceived, () => _payback.UpdateConsents(ConsentsType.INTEGRATION_MARKETING, ActionType.grant)).status);
            // The status is read again so that MarketingConsents follows the grant; the update's
            // own event is not relied on for it.
            _payback.GetConsents(ConsentsType.INTEGRATION_MARKETING);
            Assert.True(Wait.For(() => _payback.MarketingConsents == ConsentsStatus.grant));
            Assert.True(_payback.IsPbMarketingConsents);

            Assert.False(Await<PaybackConsents>(ref PaybackEvents.PaybackAccountConsentsStateReceived, () => _payback.UpdateConsents(ConsentsType.INTEGRATION_MARKETING, ActionType.revoke)).status);
        }

        [Fact]
        public void CacheDeleteReloadsBalanceAndUnlinkEndsIt()
        {
            SignIn(true);
            Assert.NotNull(Await<PaybackAccountBalance>(ref PaybackEvents.PaybackBalanceReceived, _payback.DeletePbCache));

            _payback.DeactivatePayback();
            // Unlinking clears both the site permission and the stored number.
            Assert.True(Wait.For(() => !_users.User.SitePermissions.Payback && _users.User.PaybackNumber == null));
            Assert.False(_payback.IsPbUser);
            _payback.VerifyUser();
            Assert.True(Wait.For(() => _payback.Balance == null));

            // The number can be linked again.
            _payback.ActivatePayback(Number);
            Assert.True(Wait.For(() => _users.User.SitePermissions.Payback));
        }

        [Fact]
        public void UserWithoutPaybackLinkHasExpiredToken()
        {
            bool expired = false;
            EventHandler<ObjectEventArgs> onExpired = (s, e) => expired = true;
            // The handler is subscribed before SignIn because the event fires during its login.
            PaybackEvents.PaybackTokenExpired += onExpired;
            SignIn(false);
            Assert.True(Wait.For(() => expired));
            PaybackEvents.PaybackTokenExpired -= onExpired;
            Assert.Equal(ServiceStatusStates.tokenExpire, _payback.ServiceStatus);
            Assert.Equal("", _payback.EVoucherCenter);
        }

        [Fact]
        public void UnauthorisedAnswerRefreshesTheAccountToken()
        {
            SignIn(true);
            var refresh = _users.Token.RefreshToken;
            // The access token is replaced by one the server does not know, and the refresh token
            // is kept so the refresh can succeed.
            _users.Token = new RossoToken("unknown", refresh, "4102444800");
            _payback.VerifyUser();
            // A new refresh token is the sign that the refresh took place.
            Assert.True(Wait.For(() => _users.Token.RefreshToken != refresh));
            Assert.NotEqual("unknown", _users.Token.AccessToken);
            Assert.True(Wait.For(() => _payback.Balance == null));

            // A consents update answered 401 refreshes the token too.
            refresh = _users.Token.RefreshToken;
            _users.Token = new RossoToken("unknown", refresh, "4102444800");
            _payback.UpdateConsents(ConsentsType.INTEGRATION_MARKETING, ActionType.grant);
            Assert.True(Wait.For(() => _users.Token.RefreshToken != refresh));
        }

        [Fact]
        public void OfflineDropsTheBalance()
        {
            SignIn(true);
            // NetworkAccess is static, so the finally block restores it even when an assert fails.
            // Otherwise later tests would run offline.
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                _payback.VerifyUser();
                Assert.True(Wait.For(() => _payback.Balance == null));
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void TeaserShowsTheActiveMediaOfALocation()
        {
            var marketing = new MarketingComponent { BaseUrl = TestServer.Root + "/payback/teaser" };
            var teaser = Await<PaybackTeaserData>(ref PaybackEvents.PaybackTeaserReceived, () => marketing.GetTeaser(MarketingComponent.AllarenEnvironment.Production, 1));
            // Only one media item of location 1 is expected to be active.
            Assert.Equal(11, Assert.Single(teaser.Media).MediaId);
        }
    }
}
