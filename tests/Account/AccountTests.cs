using System;
using System.Linq;
using DravaVo.Features.Account.ViewModels;
using DravaVo.Features.Account.Views;
using DravaVo.Features.Language.Views;
using DravaVo.Features.Payback.Views;
using Real.MELBENO;
using Real.MELBENO.Schemas.Generated;
using StubServer;
using Tests.ShoppingList;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.Account
{
    /// <summary>The account screens in a shell with AppShell's routes, against the accounts server.</summary>
    public class AccountTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from Start(): routes
        /// registered and signed out.
        /// </summary>
        public AccountTests()
        {
            Start();
        }

        /// <summary>The shell of the screens (Screen), the account routes as AppShell registers them, signed out.</summary>
        internal static void Start()
        {
            Screen.Start();
            foreach (var page in new[] { typeof(LoginPage), typeof(RegistrationPage), typeof(PasswordForgottenPage), typeof(ProviderRegistrationPage),
                typeof(AccountOverviewPage), typeof(AccountPage), typeof(SecurityPage), typeof(ChangePasswordPage), typeof(ChangeEmailPage),
                typeof(SettingsPage), typeof(WebViewPage), typeof(CustomerServicePage), typeof(LegalPage), typeof(LangSwitcherPage), typeof(PaybackLoginPage) })
            {
                // Each route is registered under the page type's name, so a route string such as
                // "LoginPage" must match the class name exactly.
                Routing.RegisterRoute(page.Name, page);
            }
            // Identity lives on the shared Gateway.Instance and outlasts a test, so a session left
            // by an earlier test is ended here.
            if (Gateway.Instance.Identity.IsLoggedIn)
            {
                Gateway.Instance.Identity.Logout();
            }
        }

        /// <summary>
        /// Waits until the shell shows a T; on timeout the assertion message names the page
        /// actually shown.
        /// </summary>
        internal static T Current<T>() where T : Page
        {
            Assert.True(Wait.For(() => Shell.Current.CurrentPage is T), $"{Shell.Current.CurrentPage} shown");
            return (T)Shell.Current.CurrentPage;
        }

        internal static T Open<T>(string route) where T : Page
        {
            // Navigation runs on the main thread; Current then waits for the page rather than
            // relying on the navigation having finished.
            Screen.OnMain(() => Shell.Current.GoToAsync(route));
            return Current<T>();
        }

        /// <summary>Taps the button with this text, or the nearest tappable view holding the text.</summary>
        internal static void Tap(Page page, string text)
        {
            // Matches the exact text only, taking the first in Screen.All's order; First throws
            // InvalidOperationException when nothing matches.
            var element = Screen.All(page).First(e => (e as Button)?.Text == text || (e as Label)?.Text == text);
            Screen.OnMain(() =>
            {
                if (element is Button button)
                {
                    ((IButtonController)button).SendClicked();
                    return;
                }
                var view = (View)element;
                // A label is tapped through the nearest ancestor that has gesture recognizers; its
                // first recognizer must be a TapGestureRecognizer or the cast throws.
                while (!view.GestureRecognizers.Any())
                {
                    view = (View)view.Parent;
                }
                ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);
            });
        }

        internal static void Type(Page page, string name, string text) => Screen.Type(page.FindByName<Entry>(name), text);

        private static string SignIn()
        {
            // A fresh address per call keeps tests apart on the accounts server; the N format
            // gives the Guid as 32 hex digits without hyphens.
            var email = $"account{Guid.NewGuid():N}@example.org";
            VelvaRiaApp.SignIn(email);
            return email;
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAndWorksOnlyOnline()
        {
            var email = SignIn();
            // SignIn only creates the account here; the login page needs a signed-out identity.
            Gateway.Instance.Identity.Logout();
            var page = Open<LoginPage>("LoginPage");
            Type(page, "EmailEntry", email);
            Type(page, "PasswordEntry", "wrong-one");
            Tap(page, "Anmelden");
            Screen.Answer("Anmeldung fehlgeschlagen", "OK");
            Assert.False(Gateway.Instance.Identity.IsLoggedIn);

            // Network is restored in finally so a failed assertion does not leave later tests
            // offline.
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Type(page, "PasswordEntry", "secret1");
                Tap(page, "Anmelden");
                Screen.Answer("Keine Verbindung", "OK");
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
            // The same typed password, now online; the test expects it to sign in, so only the
            // missing network refused it before.
            Tap(page, "Anmelden");
            Assert.True(Wait.For(() => Gateway.Instance.Identity.IsLoggedIn && !(Shell.Current.CurrentPage is LoginPage)));
        }

        [Fact]
        public void RegistrationChecksTheFormThenSignsTheNewUserIn()
        {
            Open<LoginPage>("LoginPage");
            Tap(Shell.Current.CurrentPage, "Konto erstellen");
            var page = Current<RegistrationPage>();
            var vm = (RegistrationPageViewModel)page.BindingContext;
            var email = $"new{Guid.NewGuid():N}@example.org";
            // First attempt: no gender picked, agreement off and an address the form must reject;
            // the names are expected to pass.
            Type(page, "FirstNameEntry", "Anna");
            Type(page, "LastNameEntry", "Roth");
            Type(page, "EmailEntry", "anna@example");
            Type(page, "PasswordEntry", "geheim123");
            Type(page, "RepeatPasswordEntry", "geheim123");
            Tap(page, "Registrieren");
            Assert.False(vm.Gender.IsValid || vm.Email.IsValid);
            Assert.True(vm.IsAgreementMissing && vm.FirstName.IsValid);

            // Index 0 of the gender picker is expected to map to UserGender.W, as the last assert
            // checks.
            Screen.OnMain(() => page.FindByName<Picker>("GenderPicker").SelectedIndex = 0);
            Type(page, "EmailEntry", email);
            Screen.OnMain(() => page.FindByName<Switch>("AgreementSwitch").IsToggled = true);
            Tap(page, "Registrieren");
            // A stack of one page means the registration pages were left for the root.
            Assert.True(Wait.For(() => Gateway.Instance.Identity.IsLoggedIn && Shell.Current.Navigation.NavigationStack.Count == 1));
            Assert.True(Wait.For(() => UserManager.Instance.User?.Email == email));
            Assert.Equal(UserGender.W, UserManager.Instance.User.Gender);
        }

        [Fact]
        public void RegistrationWithATakenEmailIsRefused()
        {
            var email = SignIn();
            Gateway.Instance.Identity.Logout();
            var page = Open<RegistrationPage>("RegistrationPage");
            var vm = (RegistrationPageViewModel)page.BindingContext;
            // Fields are set through the view model on the main thread, since only the server's
            // refusal of the taken address is tested.
            Screen.OnMain(() =>
            {
                vm.Gender.Value = "Herr";
                vm.FirstName.Value = "Max";
                vm.LastName.Value = "Muster";
                vm.Email.Value = email;
                vm.Password.Value = vm.RepeatPassword.Value = "geheim123";
                vm.IsAgreementAccepted = true;
            });
            Tap(page, "Registrieren");
            Screen.Answer("Registrierung", "OK");
            Assert.False(Gateway.Instance.Identity.IsLoggedIn);
        }

        [Fact]
        public void PasswordForgottenMailsALinkToAValidAddress()
        {
            var email = SignIn();
            Gateway.Instance.Identity.Logout();
            Open<LoginPage>("LoginPage");
            Tap(Shell.Current.CurrentPage, "Passwort vergessen?");
            var page = Current<PasswordForgottenPage>();
            Type(page, "EmailEntry", "no address");
            Tap(page, "Link anfordern");
            Assert.False(((PasswordForgottenPageViewModel)page.BindingContext).Email.IsValid);

            // An address without an account gets no link and no "sent" message.
            Type(page, "EmailEntry", "nobody" + email);
            Assert.Null(VelvaRiaApp.Next<PasswordRecoverySuccessfulEvent>(() => Tap(page, "Link anfordern"), 3));

            Type(page, "EmailEntry", email);
            // Both the offline failure and the success end in a dialog titled "Passwort
            // vergessen"; the return to LoginPage and the mail record tell success apart.
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Tap(page, "Link anfordern");
                Screen.Answer("Passwort vergessen", "OK");
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
            Tap(page, "Link anfordern");
            Screen.Answer("Passwort vergessen", "OK");
            Current<LoginPage>();
            // AccountsRoutes.Mails records what the stub accounts server mailed.
            Assert.Contains(AccountsRoutes.Mails, m => m.Email == email);
        }

        [Fact]
        public void ProviderAccountIsRegisteredWithTheMissingNamesAndSignedIn()
        {
            var login = Open<LoginPage>("LoginPage");
            Tap(login, "Mit Apple anmelden");
            // Answering the provider prompt with Cancel aborts the sign-in.
            Screen.Answer("apple", "Cancel");
            Screen.Answer("Anmeldung abgebrochen", "OK");
            var email = $"p{Guid.NewGuid():N}@example.org";
            Tap(login, "Mit Apple anmelden");
            // An email, then an empty name: the app must ask for both names but not for the email.
            Screen.Answer("apple", email);
            Screen.Answer("apple", "");
            var page = Current<ProviderRegistrationPage>();
            var vm = (ProviderRegistrationPageViewModel)page.BindingContext;
            Assert.True(Wait.For(() => vm.IsFirstNameRequired && vm.IsFamilyNameRequired && !vm.IsEmailRequired));

            Tap(page, "Registrieren");
            Assert.Equal("Bitte gib deinen Vornamen ein.", vm.FirstNameHeader);
            Assert.Equal(Color.FromHex("#BA0C2F"), page.FindByName<Label>("AgreementLabel").TextColor);

            Type(page, "FirstNameEntry", "Pia");
            Type(page, "FamilyNameEntry", "Punkt");
            // The agreement is switched on through the view model rather than a control.
            Screen.OnMain(() => vm.IsToggleTrue = true);
            Tap(page, "Registrieren");
            Assert.True(Wait.For(() => Gateway.Instance.Identity.IsLoggedIn && Shell.Current.Navigation.NavigationStack.Count == 1));
            Assert.True(Wait.For(() => UserManager.Instance.User?.GivenName == "Pia" && UserManager.Instance.User.FamilyName == "Punkt"));

            // The provider account is known now: it signs straight in.
            Gateway.Instance.Identity.Logout();
            // Second sign-in with the same email and a name: no registration page is expected.
            Tap(Open<LoginPage>("LoginPage"), "Mit Apple anmelden");
            Screen.Answer("apple", email);
            Screen.Answer("apple", "Pia Punkt");
            Assert.True(Wait.For(() => Gateway.Instance.Identity.IsLoggedIn && !(Shell.Current.CurrentPage is LoginPage)));
        }

        [Fact]
        public void OverviewShowsTheUserAndTheNamesAndGenderAreChanged()
        {
            var email = SignIn();
            var overview = Open<AccountOverviewPage>("AccountOverviewPage");
            Assert.True(Wait.For(() => Screen.Texts(overview).Contains(email)));
            // The test expects SignIn's account to be Max Muster, Herr; the label holds the name
            // in spans, so they are joined before comparing.
            Assert.Equal("Max Muster", string.Concat(overview.FindByName<Label>("FirstLastNameLabel").FormattedText.Spans.Select(s => s.Text)));

            // The handler is invoked directly with a null sender.
            Screen.OnMain(() => ((AccountOverviewPage)overview).OnMyAccountTapped(null, EventArgs.Empty));
            var page = Current<AccountPage>();
            var picker = page.FindByName<Picker>("GenderPicker");
            Assert.True(Wait.For(() => page.FindByName<Entry>("FirstNameEntry").Text == "Max"));
            Assert.Equal("Herr", picker.SelectedItem);

            Screen.OnMain(() => picker.SelectedItem = "Frau");
            Type(page, "FirstNameEntry", "Maxi");
            Type(page, "LastNameEntry", "Muster-Rot");
            Tap(page, "Änderungen speichern");
            // RequestUserData fetches the user again inside Wait.For, so the check retries until
            // the server returns the changed names and gender.
            Assert.True(Wait.For(() => VelvaRiaApp.Next<DataReceivedEvent>(Gateway.Instance.Identity.RequestUserData).User is var user
                && (user.GivenName, user.FamilyName, user.Gender) == ("Maxi", "Muster-Rot", UserGender.W)));
        }

        [Fact]
        public void PasswordIsChangedAfterItsRulesHold()
        {
            var email = SignIn();
            Open<AccountOverviewPage>("AccountOverviewPage");
            Tap(Shell.Current.CurrentPage, "Sicherheit");
            Tap(Current<SecurityPage>(), "Passwort ändern");
            var page = Current<ChangePasswordPage>();
            var vm = (AccountPageViewModel)page.BindingContext;
            Type(page, "PasswordEntry", "kurz");
            Assert.False(vm.Password.IsValid);

            Type(page, "PasswordEntry", "neues-geheim");
            Type(page, "RepeatPasswordEntry", "neues-geheim");
            Screen.OnMain(() => vm.SubmitPasswordChangesCommand.Execute(null));
            Screen.Answer("Passwort ändern", "OK");
            // Signing in again with the new password proves the server took the change.
            Gateway.Instance.Identity.Logout();
            Gateway.Instance.Identity.Login(email, "neues-geheim");
            Assert.True(Wait.For(() => Gateway.Instance.Identity.IsLoggedIn));
        }

        [Fact]
        public void EmailChangeIsRequestedForTheTypedAddressOnly()
        {
            var email = SignIn();
            Open<AccountOverviewPage>("AccountOverviewPage");
            Tap(Shell.Current.CurrentPage, "Sicherheit");
            Tap(Current<SecurityPage>(), "E-Mail-Adresse");
            var page = Current<ChangeEmailPage>();
            var vm = (AccountPageViewModel)page.BindingContext;
            // The two fields differ only in letter case; the test expects no email change to be
            // requested.
            Type(page, "EmailEntry", email.ToUpperInvariant());
            Type(page, "RepeatEmailEntry", email);
            Screen.OnMain(() => vm.SubmitEmailChangesCommand.Execute(null));
            Screen.Answer("E-Mail-Adresse ändern", "OK");
            Assert.False(UserManager.Instance.GetEmailChangeStatus());

            Type(page, "EmailEntry", "neu-" + email);
            Type(page, "RepeatEmailEntry", "neu-" + email);
            Screen.OnMain(() => vm.SubmitEmailChangesCommand.Execute(null));
            Screen.Answer("E-Mail-Adresse ändern", "OK");
            Assert.True(Wait.For(() => UserManager.Instance.GetEmailChangeStatus()));
        }

        [Fact]
        public void DeletedAccountIsSignedOutAndGone()
        {
            var email = SignIn();
            var page = Open<AccountPage>("AccountPage");
            Tap(page, "Konto löschen");
            Screen.Answer("Konto löschen", "Löschen");
            Screen.Answer("Dein Konto wurde gelöscht.", "OK");
            Assert.True(Wait.For(() => !Gateway.Instance.Identity.IsLoggedIn));
            // Login with the old credentials must now raise LoginFailedEvent.
            Assert.NotNull(VelvaRiaApp.Next<LoginFailedEvent>(() => Gateway.Instance.Identity.Login(email, "secret1")));
        }

        [Fact]
        public void LogoutSignsOutForTheNextStartAndOfflineDisablesTheOverview()
        {
            SignIn();
            var page = Open<AccountOverviewPage>("AccountOverviewPage");
            var vm = (AccountPageViewModel)page.BindingContext;
            // Offline must switch IsOnline off; the network is back before the logout below.
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.True(Wait.For(() => !vm.IsOnline));
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
            Tap(page, "Abmelden");
            Assert.True(Wait.For(() => !Gateway.Instance.Identity.IsLoggedIn && Shell.Current.Navigation.NavigationStack.Count == 1));
            // No access token is left in SecureStorage, so the next start is signed out.
            Assert.Null(SecureStorage.GetAsync("access").Result);
        }
    }
}
