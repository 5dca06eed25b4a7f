using System;
using System.Windows.Input;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using EventBus;
using EventBus.Interfaces;
using Real.MELBENO.AppleSignIn;
using TortaRex;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.Identity.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace DravaVo.Features.Account.ViewModels
{
    /// <summary>
    /// Signs the user in with e-mail and password, or through a sign-in provider (Apple, Facebook), through the
    /// gateway identity, and leads on to the password recovery, the registration and the service settings. After the
    /// sign-in the login page is left; a page that was pushed on top of it (a provider registration) leaves it on its own.
    /// </summary>
    public class LoginPageViewModel : ViewModelBase
    {
        private ISubscription<UserStateChangedEvent> UserStateChangedSub;
        private ISubscription<LoginFailedEvent> LoginFailedSub;
        private ISubscription<RegistrationRequiredEvent> RegistrationRequiredSub;
        private string _email;
        private string _password;
        private bool _isProviderLogin;

        /// <summary>
        /// The route the login was opened from, e.g. "CouponCenterPage" or "PromotionPage?FeedItemId=1".
        /// </summary>
        public string PreviousPage { get; set; }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public ICommand LoginCommand => new Command(LoginCommandAction);

        /// <summary>
        /// Signs in through the provider named by the parameter ("apple", "facebook").
        /// </summary>
        public ICommand ProviderLoginCommand => new Command<string>(ProviderLoginCommandAction);

        public ICommand PasswordForgottenCommand => new Command(() => GoTo("PasswordForgottenPage"));

        public ICommand CreateAccountCommand => new Command(() => GoTo("RegistrationPage"));

        public ICommand ManageServicesCommand => new Command(() => GoTo("SettingsPage"));

        public void OnPageAppearingAction()
        {
            var tag = this + ".OnPageAppearingAction";
            try
            {
                OnPageDisappearingAction();
                UserStateChangedSub = MessageBus.Instance.Subscribe<UserStateChangedEvent>(OnUserStateChanged);
                LoginFailedSub = MessageBus.Instance.Subscribe<LoginFailedEvent>(OnLoginFailed);
                RegistrationRequiredSub = MessageBus.Instance.Subscribe<RegistrationRequiredEvent>(OnRegistrationRequired);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public void OnPageDisappearingAction()
        {
            var tag = this + ".OnPageDisappearingAction";
            try
            {
                if (UserStateChangedSub != null)
                {
                    MessageBus.Instance.UnSubscribe(UserStateChangedSub);
                    MessageBus.Instance.UnSubscribe(LoginFailedSub);
                    MessageBus.Instance.UnSubscribe(RegistrationRequiredSub);
                }
                UserStateChangedSub = null;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private async void LoginCommandAction()
        {
            var tag = this + ".LoginCommandAction";
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsLoginPageLoginErrorAlertTitle"], (string)Application.Current.Resources["ViewsLoginPageLoginErrorAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    return;
                }

                // Empty fields go to the server as they are; it refuses them like a wrong password.
                LoadingDialog.ShowDialog();
                _isProviderLogin = false;
                Gateway.Instance.Identity.Login(Email, Password);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private async void ProviderLoginCommandAction(string provider)
        {
            var tag = this + ".ProviderLoginCommandAction";
            try
            {
                var account = await ProviderSignIn.SignInAsync(provider);
                if (account == null)
                {
                    await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsLoginPageFacebookCancelTitle"], (string)Application.Current.Resources["ViewsLoginPageFacebookCancel"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    return;
                }

                // The provider's data is kept for a registration the provider account may still need.
                _isProviderLogin = true;
                Gateway.Instance.Identity.SaveProviderData(provider, account.UserId, account.Email, account.Name, account.Token);
                Gateway.Instance.Identity.Login(new SocialLoginProviders(provider), account.Token);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private async void OnLoginFailed(LoginFailedEvent obj)
        {
            var tag = this + ".OnLoginFailed";
            try
            {
                LoadingDialog.HideDialog();
                var title = _isProviderLogin ? "ViewsLoginPageFacebookRapErrorTitle" : "ViewsLoginPageLoginFailedAlertTitle";
                var message = _isProviderLogin ? "ViewsLoginPageFacebookRapErrorMessage" : "ViewsLoginPageLoginFailedAlertMessage";
                await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources[title], (string)Application.Current.Resources[message], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private async void OnUserStateChanged(UserStateChangedEvent obj)
        {
            var tag = this + ".OnUserStateChanged";
            try
            {
                if (obj == null || !obj.IsLoggedIn)
                {
                    return;
                }

                OnPageDisappearingAction();
                LoadingDialog.HideDialog();
                Password = "";
                Analytics.Instance.OnCustomEvent("login");
                Toast.MakeText((string)Application.Current.Resources["ViewsLoginPageToastLoginSuccessText"], 3);
                await Shell.Current.Navigation.PopAsync();

                // A promotion needs the signed-in user, so it opens once the login is done.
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

        private void OnRegistrationRequired(RegistrationRequiredEvent obj)
        {
            // A provider account without an account here: its registration is completed on its own page.
            GoTo($"ProviderRegistrationPage?previousPage={Uri.EscapeDataString(PreviousPage ?? "")}");
        }
    }
}
