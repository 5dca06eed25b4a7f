using System;
using System.Linq;
using System.Windows.Input;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Validations;
using EventBus;
using EventBus.Interfaces;
using TortaRex;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace DravaVo.Features.Account.ViewModels
{
    /// <summary>
    /// Registers a new account with salutation ("Frau"/"Herr"), names, e-mail and password once the terms are
    /// accepted. The identity service signs the new user in; the registration and the login page are then left.
    /// </summary>
    public class RegistrationPageViewModel : ViewModelBase
    {
        private ISubscription<RegistrationCompletedEvent> RegistrationCompletedSub;
        private ISubscription<RegistrationFailedEvent> RegistrationFailedSub;
        /// <summary>
        /// This is a field because PasswordMatchRule takes it by ref, and a property cannot be
        /// passed by ref.
        /// </summary>
        private ValidatableObject<string> _password = new ValidatableObject<string>();
        private bool _isAgreementAccepted;
        private bool _isAgreementMissing;

        public ValidatableObject<string> Gender { get; } = new ValidatableObject<string>();
        public ValidatableObject<string> FirstName { get; } = new ValidatableObject<string>();
        public ValidatableObject<string> LastName { get; } = new ValidatableObject<string>();
        public ValidatableObject<string> Email { get; } = new ValidatableObject<string>();
        public ValidatableObject<string> Password => _password;
        public ValidatableObject<string> RepeatPassword { get; } = new ValidatableObject<string>();

        public bool IsAgreementAccepted
        {
            get => _isAgreementAccepted;
            set => SetProperty(ref _isAgreementAccepted, value);
        }

        /// <summary>
        /// Set when a registration was tried without accepting the terms.
        /// </summary>
        public bool IsAgreementMissing
        {
            get => _isAgreementMissing;
            set => SetProperty(ref _isAgreementMissing, value);
        }

        public ICommand RegisterCommand => new Command(RegisterCommandAction);

        /// <summary>
        /// Opens the terms ("AGB") or the privacy statement ("Datenschutz") in the web view page.
        /// </summary>
        public ICommand GoToLinkCommand => new Command<string>(async pageName =>
        {
            try
            {
                await Shell.Current.GoToAsync($"WebViewPage?pageName={pageName}");
            }
            catch (Exception e)
            {
                Track.Exception(this + ".GoToLinkCommand", e);
            }
        });

        public RegistrationPageViewModel()
        {
            Gender.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Eine Anrede angeben." });
            FirstName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Einen Vornamen angeben." });
            FirstName.Validations.Add(new OnlyCharactersRule<string> { ValidationMessage = "Es sind nur Buchstaben erlaubt." });
            LastName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Einen Nachnamen angeben." });
            LastName.Validations.Add(new OnlyCharactersRule<string> { ValidationMessage = "Es sind nur Buchstaben erlaubt." });
            Email.Validations.Add(new EmailRule<string> { ValidationMessage = "Keine gültige E-Mail Adresse." });
            Password.Validations.Add(new PasswordRule<string> { ValidationMessage = "Passwort muss mind. 8 Zeichen enthalten." });
            // RepeatPassword is compared against the same object that Password returns.
            RepeatPassword.Validations.Add(new PasswordMatchRule<string>(ref _password));
        }

        public void OnPageDisappearingAction()
        {
            if (RegistrationCompletedSub != null)
            {
                MessageBus.Instance.UnSubscribe(RegistrationCompletedSub);
                MessageBus.Instance.UnSubscribe(RegistrationFailedSub);
                RegistrationCompletedSub = null;
            }
        }

        private async void RegisterCommandAction()
        {
            var tag = this + ".RegisterCommandAction";
            try
            {
                // Every field is checked, so each wrong one is marked at once.
                var fields = new[] { Gender, FirstName, LastName, Email, Password, RepeatPassword };
                // ToList runs every Validate call. Calling All directly on the Select would stop
                // at the first false, leaving the later fields unmarked.
                var isValid = fields.Select(field => field.Validate()).ToList().All(valid => valid);
                // The agreement is flagged even when some fields have already failed.
                IsAgreementMissing = !IsAgreementAccepted;
                if (!isValid || IsAgreementMissing)
                {
                    return;
                }

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    // The login page's error texts are reused for the missing connection.
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsLoginPageLoginErrorAlertTitle"], (string)Application.Current.Resources["ViewsLoginPageLoginErrorAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    return;
                }

                // Earlier subscriptions are dropped, so a second tap cannot double the handlers.
                OnPageDisappearingAction();
                RegistrationCompletedSub = MessageBus.Instance.Subscribe<RegistrationCompletedEvent>(OnRegistrationCompleted);
                RegistrationFailedSub = MessageBus.Instance.Subscribe<RegistrationFailedEvent>(OnRegistrationFailed);
                LoadingDialog.ShowDialog();
                // Names and e-mail are trimmed, but the password is passed exactly as typed.
                // IsAgreementAccepted is always true at this point.
                Gateway.Instance.Identity.PerformRegistration(Gender.Value, FirstName.Value.Trim(), LastName.Value.Trim(), Email.Value.Trim(), Password.Value, IsAgreementAccepted);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private void OnRegistrationCompleted(RegistrationCompletedEvent obj)
        {
            var tag = this + ".OnRegistrationCompleted";
            // Both result handlers drop both subscriptions, so whichever result comes first ends
            // the wait.
            OnPageDisappearingAction();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    LoadingDialog.HideDialog();
                    Analytics.Instance.OnCustomEvent("registration");
                    Toast.MakeText((string)Application.Current.Resources["ViewsRegistrationPageToastRegistrationSuccessText"], 3);
                    // The new user is signed in: the registration and the login below it are left.
                    await Shell.Current.GoToAsync("../..");
                }
                catch (Exception e)
                {
                    Track.Exception(tag, e);
                }
            });
        }

        private void OnRegistrationFailed(RegistrationFailedEvent obj)
        {
            var tag = this + ".OnRegistrationFailed";
            // The alert reuses the provider registration's error text.
            OnPageDisappearingAction();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    LoadingDialog.HideDialog();
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsRegistrationPageTitle"], (string)Application.Current.Resources["ViewsProviderRegistrationPageErrorMessageLabelText"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                }
                catch (Exception e)
                {
                    Track.Exception(tag, e);
                }
            });
        }
    }
}
