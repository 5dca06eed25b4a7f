using System;
using System.Windows.Input;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Validations;
using EventBus;
using EventBus.Interfaces;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace DravaVo.Features.Account.ViewModels
{
    /// <summary>
    /// Completes the registration of a sign-in provider's account: the names and the e-mail the provider did not
    /// hand over are asked for, the terms must be accepted; then the identity service registers and signs in the
    /// provider account. Colours and headers mark the fields that are missing or wrong.
    /// </summary>
    public class ProviderRegistrationPageViewModel : ViewModelBase
    {
        private ISubscription<UserStateChangedEvent> UserStateChangedSub;
        private ISubscription<LoginFailedEvent> LoginFailedSub;
        private ISubscription<UserValidationFailedEvent> UserValidationFailedSub;
        private bool _isFirstNameRequired;
        private bool _isFamilyNameRequired;
        private bool _isEmailRequired;
        private string _firstName;
        private string _familyName;
        private string _emailEntry;
        private bool _isToggleTrue;
        private bool _isRegisterError;
        private bool _firstNameFailed;
        private bool _familyNameFailed;
        private bool _emailFailed;
        private bool _emailExists;
        private bool _agreementFailed;
        private string _providerToken;

        public string PreviousPage { get; set; }

        public bool IsFirstNameRequired
        {
            get => _isFirstNameRequired;
            set => SetProperty(ref _isFirstNameRequired, value);
        }

        public bool IsFamilyNameRequired
        {
            get => _isFamilyNameRequired;
            set => SetProperty(ref _isFamilyNameRequired, value);
        }

        public bool IsEmailRequired
        {
            get => _isEmailRequired;
            set => SetProperty(ref _isEmailRequired, value);
        }

        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        public string FamilyName
        {
            get => _familyName;
            set => SetProperty(ref _familyName, value);
        }

        public string EmailEntry
        {
            get => _emailEntry;
            set => SetProperty(ref _emailEntry, value);
        }

        public bool IsToggleTrue
        {
            get => _isToggleTrue;
            set => SetProperty(ref _isToggleTrue, value);
        }

        public bool IsRegisterError
        {
            get => _isRegisterError;
            set => SetProperty(ref _isRegisterError, value);
        }

        // Headers and colours follow the marks; MarkFields refreshes them all at once.
        public string FirstNameHeader => Text(_firstNameFailed ? "ViewsProviderRegistrationPageFirstNameHeaderFailed" : "ViewsProviderRegistrationPageFirstNameHeader");
        public string FamilyNameHeader => Text(_familyNameFailed ? "ViewsProviderRegistrationPageFamilyNameHeaderFailed" : "ViewsProviderRegistrationPageFamilyNameHeader");
        /// <summary>
        /// The header for an existing address takes precedence over the one for an invalid address.
        /// The colours below mark either case.
        /// </summary>
        public string EmailHeader => Text(_emailExists ? "ViewsProviderRegistrationPageEmailHeaderExist" : _emailFailed ? "ViewsProviderRegistrationPageEmailHeaderFailed" : "ViewsProviderRegistrationPageEmailHeader");
        public Color FirstNameFrameColor => FrameColor(_firstNameFailed);
        public Color FirstNameLabelColor => LabelColor(_firstNameFailed);
        public Color FamilyNameFrameColor => FrameColor(_familyNameFailed);
        public Color FamilyNameLabelColor => LabelColor(_familyNameFailed);
        public Color EmailAdressFrameColor => FrameColor(_emailFailed || _emailExists);
        public Color EmailAdressLabelColor => LabelColor(_emailFailed || _emailExists);
        public Color AgreementLabelRow1Color => LabelColor(_agreementFailed);
        /// <summary>
        /// These labels are never marked and always show the normal label colour.
        /// </summary>
        public Color AgreementLabelRow3Color => LabelColor(false);
        public Color AdditionalInfoLabelColor => LabelColor(false);

        public ICommand RegisterCommand => new Command(RegisterCommandAction);

        /// <summary>
        /// "1" opens the terms, "2" the privacy statement in the web view page.
        /// </summary>
        public ICommand GoToLink => new Command<string>(async link =>
        {
            try
            {
                // Any value other than "1", including null, opens the privacy statement.
                await Shell.Current.GoToAsync($"WebViewPage?pageName={(link == "1" ? "AGB" : "Datenschutz")}");
            }
            catch (Exception e)
            {
                Track.Exception(this + ".GoToLink", e);
            }
        });

        public void OnPageAppearingAction()
        {
            var tag = this + ".OnPageAppearingAction";
            try
            {
                // Subscriptions from an earlier appearance are dropped first, so the handlers
                // never run twice.
                OnPageDisappearingAction();
                UserStateChangedSub = MessageBus.Instance.Subscribe<UserStateChangedEvent>(OnUserStateChanged);
                LoginFailedSub = MessageBus.Instance.Subscribe<LoginFailedEvent>(OnLoginFailed);
                UserValidationFailedSub = MessageBus.Instance.Subscribe<UserValidationFailedEvent>(OnUserValidationFailed);

                // Only what the provider did not hand over is asked for; typed values stay while the page comes back
                // (e.g. from the terms).
                var provider = Gateway.Instance.Identity.SocialLoginProvider;
                // The same token as last time, null included, keeps the current entries and marks.
                if (provider?.Token == _providerToken)
                {
                    return;
                }
                _providerToken = provider?.Token;
                // Split(' ', 2) keeps everything after the first space as the family name. "Anna
                // Maria Berg" gives "Anna" and "Maria Berg". An empty name gives one empty entry,
                // so names[0] always exists.
                var names = (provider?.FullName ?? "").Trim().Split(' ', 2);
                FirstName = names[0];
                FamilyName = names.Length > 1 ? names[1] : "";
                EmailEntry = provider?.Email ?? "";
                // A field counts as required only when the provider left it empty.
                IsFirstNameRequired = string.IsNullOrWhiteSpace(FirstName);
                IsFamilyNameRequired = string.IsNullOrWhiteSpace(FamilyName);
                IsEmailRequired = string.IsNullOrWhiteSpace(EmailEntry);
                IsRegisterError = false;
                // A new provider account starts without any marked fields.
                MarkFields(false, false, false, false, false);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public void OnPageDisappearingAction()
        {
            // The three subscriptions are always made together, so checking one of them stands for
            // all three.
            if (UserStateChangedSub != null)
            {
                MessageBus.Instance.UnSubscribe(UserStateChangedSub);
                MessageBus.Instance.UnSubscribe(LoginFailedSub);
                MessageBus.Instance.UnSubscribe(UserValidationFailedSub);
                UserStateChangedSub = null;
            }
        }

        private void RegisterCommandAction()
        {
            var tag = this + ".RegisterCommandAction";
            try
            {
                // All marks are set before returning, so each wrong field shows at once. A
                // previous "already exists" mark is cleared here too. The e-mail is checked even
                // when the provider supplied it.
                MarkFields(string.IsNullOrWhiteSpace(FirstName), string.IsNullOrWhiteSpace(FamilyName),
                    !new EmailRule<string>().Check(EmailEntry), false, !IsToggleTrue);
                if (_firstNameFailed || _familyNameFailed || _emailFailed || _agreementFailed)
                {
                    return;
                }

                var provider = Gateway.Instance.Identity.SocialLoginProvider;
                // The names are trimmed and joined with one space: "Anna " and " Berg" become
                // "Anna Berg".
                Gateway.Instance.Identity.SaveProviderData(provider.Provider, provider.UserId, EmailEntry.Trim(), $"{FirstName.Trim()} {FamilyName.Trim()}", provider.Token);
                // This flag is cleared before each attempt; OnLoginFailed sets it again.
                IsRegisterError = false;
                // The dialog is hidden by OnLoginFailed or OnUserStateChanged.
                LoadingDialog.ShowDialog();
                Gateway.Instance.Identity.ProviderRegister();
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private void OnUserValidationFailed(UserValidationFailedEvent obj)
        {
            // An e-mail that already has an account (409) is marked at the e-mail field, which is then shown.
            if (obj?.Description?.Contains("409") == true)
            {
                IsEmailRequired = true;
                // MarkFields clears all the other marks, so only the e-mail stays marked.
                MarkFields(false, false, false, true, false);
            }
        }

        private void OnLoginFailed(LoginFailedEvent obj)
        {
            LoadingDialog.HideDialog();
            IsRegisterError = true;
        }

        private async void OnUserStateChanged(UserStateChangedEvent obj)
        {
            var tag = this + ".OnUserStateChanged";
            try
            {
                // Events reporting a logout are ignored.
                if (obj == null || !obj.IsLoggedIn)
                {
                    return;
                }

                // Unsubscribing first means a later login event cannot navigate again.
                OnPageDisappearingAction();
                LoadingDialog.HideDialog();
                Toast.MakeText(Text("ViewsProviderRegistrationPageToastRegistrationSuccessText"), 3);
                // The registration and the login below it are left.
                await Shell.Current.GoToAsync("../..");
                // After registering, only a promotion page is returned to; every other origin ends
                // two levels up.
                if (PreviousPage?.StartsWith("PromotionPage") == true)
                {
                    await Shell.Current.GoToAsync(PreviousPage);
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private void MarkFields(bool firstName, bool familyName, bool email, bool emailExists, bool agreement)
        {
            _firstNameFailed = firstName;
            _familyNameFailed = familyName;
            _emailFailed = email;
            _emailExists = emailExists;
            _agreementFailed = agreement;
            // An empty property name tells bindings that every property changed, so all computed
            // headers and colours refresh.
            RaisePropertyChanged(string.Empty);
        }

        private static string Text(string key)
        {
            // A missing key gives an empty text instead of throwing.
            return Application.Current.Resources.TryGetValue(key, out var text) ? (string)text : "";
        }

        private static Color FrameColor(bool failed)
        {
            // Unlike Text, this reads the key through the indexer, with no fallback.
            return (Color)Application.Current.Resources[failed ? "ErrorColor" : "GrayLightColor"];
        }

        private static Color LabelColor(bool failed)
        {
            return failed ? (Color)Application.Current.Resources["ErrorColor"] : Color.FromHex("#454545");
        }
    }
}
