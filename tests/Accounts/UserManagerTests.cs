using Real.MELBENO;
using Real.MELBENO.Events;
using Real.MELBENO.Profile;
using Real.MELBENO.Schemas;
using Real.MELBENO.Schemas.Generated;
using StubServer;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;

namespace Tests.Accounts
{
    public class UserManagerTests
    {
        private readonly UserManager _m;
        private readonly string _email = $"user{Guid.NewGuid():N}@example.org";

        public UserManagerTests()
        {
            _ = TestServer.Root;
            try
            {
                _m = UserManager.Instance;
            }
            catch (InvalidOperationException)
            {
                // The app calls Init once; PaybackManager keeps the instance it was created with.
                UserManager.Init(ProfileMode.Live, ProfilePlatform.Android);
                _m = UserManager.Instance;
            }
            _m.Token = null;
        }

        /// <summary>Makes a request and gives the first event it raised on the handler field.</summary>
        private static T Await<T>(ref EventHandler<T> handler, Func<string> request) where T : EventArgs
        {
            T result = null;
            EventHandler<T> received = (s, e) => result = e;
            handler += received;
            request();
            Assert.True(Wait.For(() => result != null), "no event");
            handler -= received;
            return result;
        }

        private int Register(string password = "secret1")
        {
            return Await(ref _m.OperationCompleted, () => _m.Register(new RossoRegisterRequestBody(_email, password, true, "Max", "Muster", "m"))).StatusCode;
        }

        /// <summary>Signs in afresh and gives the new token, or null when refused.</summary>
        private RossoToken Login(string password = "secret1")
        {
            _m.Token = null;
            var done = false;
            EventHandler<LoginCompleteEventArgs> ok = (s, e) => done = true;
            EventHandler<OperationCompleteEventArgs> failed = (s, e) => done = true;
            _m.LoginComplete += ok;
            _m.OperationCompleted += failed;
            _m.RequestLogin(_email, password);
            Assert.True(Wait.For(() => done));
            _m.LoginComplete -= ok;
            _m.OperationCompleted -= failed;
            return _m.Token;
        }

        private bool EmailChangePending()
        {
            var status = Task.Run(_m.GetEmailChangeStatus);
            Assert.True(status.Wait(10000));
            return status.Result;
        }

        [Fact]
        public void RegisterLoginChangeRefreshAddressesDelete()
        {
            Assert.Equal(200, Register());
            var token = Login();
            Assert.True(token.Expires > DateTime.Now.AddMinutes(59));
            Assert.Equal(200, Await(ref _m.OperationCompleted, _m.GetUser).StatusCode);
            Assert.Equal(("Max", UserGender.M), (_m.User.GivenName, _m.User.Gender));
            Assert.NotNull(_m.User.AccountNumber);

            Assert.Equal(200, Await(ref _m.UpdateCompleted, () => _m.ChangeGivenName("Moritz")).StatusCode);
            Assert.Equal(200, Await(ref _m.UpdateCompleted, () => _m.ChangeGender(true)).StatusCode);
            Assert.Equal(("Moritz", UserGender.W), (_m.User.GivenName, _m.User.Gender));

            Await(ref _m.TokenRefreshed, _m.RefreshToken);
            Assert.NotEqual(token.AccessToken, _m.Token.AccessToken);

            var added = (Address)((DataReceivedEventArgs)Await(ref _m.OperationCompleted, () => _m.AddAddress(new Address { StreetName = "Königsallee", Town = "Düsseldorf" }))).Content;
            added.Town = "Neuss";
            Assert.Equal("Neuss", ((Address)((DataReceivedEventArgs)Await(ref _m.OperationCompleted, () => _m.UpdateAddress(added))).Content).Town);
            Await(ref _m.OperationCompleted, _m.GetAddresses);
            Assert.Equal(added.Uuid, Assert.Single(_m.Addresses).Uuid);
            Assert.Equal(204, Await(ref _m.OperationCompleted, () => _m.DeleteAddress(added.Uuid)).StatusCode);
            Assert.Equal(404, Await(ref _m.OperationCompleted, () => _m.DeleteAddress(added.Uuid)).StatusCode);

            Assert.Equal(204, Await(ref _m.OperationCompleted, () => _m.DeleteUser("test")).StatusCode);
            Assert.Null(_m.Token);
            Assert.Null(Login());
        }

        [Fact]
        public void WrongPasswordAndTakenEmailAreRefused()
        {
            Register();
            Assert.Equal(409, Register());
            Assert.Equal(401, Await(ref _m.OperationCompleted, () => _m.RequestLogin(_email, "wrong")).StatusCode);
            Assert.Null(_m.Token);
        }

        [Fact]
        public void ChangedPasswordAndEmailChangeJob()
        {
            Register();
            Login();
            Await(ref _m.UpdateCompleted, () => _m.ChangePassword("secret2"));
            Assert.NotNull(Login("secret2"));
            Assert.False(EmailChangePending());
            Assert.Equal(200, Await(ref _m.UpdateCompleted, () => _m.ChangeEmail("new" + _email)).StatusCode);
            Assert.True(EmailChangePending());
            Assert.Equal(400, Await(ref _m.UpdateCompleted, () => _m.UpdateUserProperty("/gender", "x")).StatusCode);
        }

        [Fact]
        public void ExpiredTokenIsRefusedUntilRefreshed()
        {
            Register();
            AccountsRoutes.TokenSeconds = 1;
            try
            {
                Login();
            }
            finally
            {
                AccountsRoutes.TokenSeconds = 3600;
            }
            Thread.Sleep(1500);
            Assert.Equal(401, Await(ref _m.OperationCompleted, _m.GetUser).StatusCode);
            Await(ref _m.TokenRefreshed, _m.RefreshToken);
            Assert.Equal(200, Await(ref _m.OperationCompleted, _m.GetUser).StatusCode);
        }

        [Fact]
        public void UnknownProviderAccountRegistersThenSignsIn()
        {
            var registrationRequired = false;
            _m.RegistrationRequired += (s, e) => registrationRequired = true;
            _m.RequestProviderLogin("facebook", _email);
            Assert.True(Wait.For(() => registrationRequired));
            Assert.Equal(201, Await(ref _m.OperationCompleted, () => _m.RequestProviderRegister("facebook", _email, _email, "Eva", "Apfel")).StatusCode);
            Await(ref _m.LoginComplete, () => _m.RequestProviderLogin("facebook", _email));
            Assert.True(_m.Token.Expires > DateTime.Now.AddMinutes(59));
            Assert.Equal(409, Await(ref _m.OperationCompleted, () => _m.RequestProviderRegister("facebook", _email, _email, "Eva", "Apfel")).StatusCode);
        }

        [Fact]
        public void PasswordRecoveryMailsTheTokenLink()
        {
            Assert.Equal(404, Await(ref _m.OperationCompleted, () => _m.PasswordRecovery(_email)).StatusCode);
            Register();
            Assert.Equal(200, Await(ref _m.OperationCompleted, () => _m.PasswordRecovery(_email)).StatusCode);
            var mail = AccountsRoutes.Mails.FindLast(x => x.Email == _email);
            Assert.Matches("^http://localhost:5080/accounts/v1/users/referrer/5d19e826cd810e70d0e2e911\\?token=[0-9a-f]{48}$", mail.Link);
        }

        [Fact]
        public void OfflineRequestsFailWith521()
        {
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Equal(521, Await(ref _m.OperationCompleted, () => _m.RequestLogin(_email, "secret1")).StatusCode);
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void AddressRecordsKeepThePhoneNumberAsWritten()
        {
            var json = "{\"id\": 1, \"addressAddition\": \"\", \"address_validated\": true, \"birthday\": \"1980-05-01T00:00:00\", \"company\": \"\", " +
                "\"country\": \"DE\", \"familyName\": \"Muster\", \"fax\": \"\", \"gender\": \"m\", \"givenName\": \"Max\", \"mobile\": \"\", " +
                "\"phone\": \"+49 0211 12345\", \"postalCode\": \"40549\", \"streetName\": \"Heerdter Landstraße\", \"streetNumber\": \"120\", " +
                "\"title\": \"\", \"town\": \"Düsseldorf\"}";
            foreach (var record in new object[] { Anonymous4.FromJson(json), Anonymous5.FromJson(json) })
            {
                Assert.Contains("\"phone\":\"+49 0211 12345\"", Newtonsoft.Json.JsonConvert.SerializeObject(record));
                System.ComponentModel.DataAnnotations.Validator.ValidateObject(record, new System.ComponentModel.DataAnnotations.ValidationContext(record), true);
            }
        }
    }
}
