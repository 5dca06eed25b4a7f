using System;
using System.Windows.Input;
using DravaVo.Base.ViewModels;
using DravaVo.Validations;
using EventBus;
using EventBus.Interfaces;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace DravaVo.Features.Account.ViewModels
{
    /// <summary>
    /// Asks the identity service to mail a password reset link to the typed address; the page is left once the
    /// request is confirmed.
    /// </summary>
    public class PasswordForgottenPageViewModel : ViewModelBase
    {
        private ISubscription<PasswordRecoverySuccessfulEvent> PasswordRecoverySub;

        public ValidatableObject<string> Email { get; } = new ValidatableObject<string>();

        public ICommand RecoverPasswordCommand => new Command(RecoverPasswordCommandAction);

        public PasswordForgottenPageViewModel()
        {
            Email.Validations.Add(new EmailRule<string> { ValidationMessage = "Keine gültige E-Mail Adresse." });
        }

        private async void RecoverPasswordCommandAction()
        {
            var tag = this + ".RecoverPasswordCommandAction";
            try
            {
                if (!Email.Validate())
                {
                    return;
                }

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsPasswordForgottenPageAlertTitle"], (string)Application.Current.Resources["ViewsPasswordForgottenPageAlertFailedMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    return;
                }

                // A repeated tap reuses the existing subscription, so only one success handler is
                // ever active. It is dropped when the success arrives.
                if (PasswordRecoverySub == null)
                {
                    PasswordRecoverySub = MessageBus.Instance.Subscribe<PasswordRecoverySuccessfulEvent>(OnPasswordRecoverySuccessful);
                }
                // The outcome is not returned here. It arrives as PasswordRecoverySuccessfulEvent.
                Gateway.Instance.Identity.RecoverPassword(Email.Value);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private void OnPasswordRecoverySuccessful(PasswordRecoverySuccessfulEvent obj)
        {
            var tag = this + ".OnPasswordRecoverySuccessful";
            // Unsubscribing first means a second success event cannot show the alert or pop the
            // page again.
            MessageBus.Instance.UnSubscribe(PasswordRecoverySub);
            PasswordRecoverySub = null;
            // The alert and the pop run on the main thread, whichever thread raises the event.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsPasswordForgottenPageAlertTitle"], (string)Application.Current.Resources["ViewsPasswordForgottenPageAlertSuccessMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    // The page is left only after the user has dismissed the alert.
                    await Shell.Current.Navigation.PopAsync();
                }
                catch (Exception e)
                {
                    Track.Exception(tag, e);
                }
            });
        }
    }
}
