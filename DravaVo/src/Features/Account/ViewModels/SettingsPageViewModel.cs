using System;
using System.Windows.Input;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Payback.Views;
using OneSignalSDK.Xamarin;
using Real.MELBENO.Schemas.Generated;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Schemas;
using Shiny;
using Shiny.Locations;
using TortaRex;
using VelvaRia;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace DravaVo.Features.Account.ViewModels
{
    /// <summary>
    /// The view model of the settings pages (manage services; SecurityPage and LegalPage use its subscriptions).
    /// It holds the state of the PAYBACK services, the PAYBACK marketing consent, the notifications and the
    /// geofencing, and changes them: PAYBACK through PaybackManager, notifications through the stored consent and
    /// OneSignal, geofencing through the stored consent and Shiny. The Change methods take the state from before
    /// the toggle.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        private bool _isLoggedIn;
        private User _user;
        private bool _isSwitchToggling;
        private bool _paybackSitePermission;
        private string _marketingLabelText;
        private bool _isMarketingConsentsReceived;
        private bool _isMarketingConsentsAccepted;
        private bool _isMarketingConsentToggleDisabled;
        private bool _isNotificationActive;
        private bool _isGeofenceActive;
        private bool _paybackRevokeTokenExpired;
        private bool _isSubscribed;

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set => SetProperty(ref _isLoggedIn, value);
        }

        public User User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        /// <summary>
        /// Set while a change is on its way; the switches are disabled meanwhile.
        /// </summary>
        public bool IsSwitchToggling
        {
            get => _isSwitchToggling;
            set => SetProperty(ref _isSwitchToggling, value);
        }

        public bool PaybackSitePermission
        {
            get => _paybackSitePermission;
            set => SetProperty(ref _paybackSitePermission, value);
        }

        public string MarketingLabelText
        {
            get => _marketingLabelText;
            set => SetProperty(ref _marketingLabelText, value);
        }

        public bool IsMarketingConsentsReceived
        {
            get => _isMarketingConsentsReceived;
            set => SetProperty(ref _isMarketingConsentsReceived, value);
        }

        public bool IsMarketingConsentsAccepted
        {
            get => _isMarketingConsentsAccepted;
            set => SetProperty(ref _isMarketingConsentsAccepted, value);
        }

        public bool IsMarketingConsentToggleDisabled
        {
            get => _isMarketingConsentToggleDisabled;
            set => SetProperty(ref _isMarketingConsentToggleDisabled, value);
        }

        public bool IsNotificationActive
        {
            get => _isNotificationActive;
            set => SetProperty(ref _isNotificationActive, value);
        }

        public bool IsGeofenceActive
        {
            get => _isGeofenceActive;
            set => SetProperty(ref _isGeofenceActive, value);
        }

        public bool PaybackRevokeTokenExpired
        {
            get => _paybackRevokeTokenExpired;
            set => SetProperty(ref _paybackRevokeTokenExpired, value);
        }

        /// <summary>
        /// Set while the switches are filled in, so their Toggled events are not taken for the user's.
        /// </summary>
        public bool IsInitializing { get; set; }

        public bool IsReturning { get; set; }

        /// <summary>
        /// %20 encodes the space in the pageName value.
        /// </summary>
        public ICommand PaybackMoreInfoTappedCommand => new Command(() => GoTo("WebViewPage?pageName=PAYBACK%20Services_MoreInfo"));

        public ICommand ShowMarketingConsentsTappedCommand => new Command(() => GoTo("WebViewPage?pageName=Marketing%20Einverstaendnis"));

        public ICommand OnRevokeTokenImageTappedCommand => new Command(() => GoTo("PaybackLoginPage"));

        public void OnAppearing()
        {
            var tag = this + ".OnAppearing";
            try
            {
                // IsInitializing is reset in finally, so the switches react to the user again even
                // after an exception.
                IsInitializing = true;
                SubscribeEvents();
                IsLoggedIn = Gateway.Instance.Identity.IsLoggedIn;
                User = IsLoggedIn ? Gateway.Instance.Identity.User : null;
                // Without a logged-in user, or without site permissions, PAYBACK counts as not
                // permitted.
                PaybackSitePermission = User?.SitePermissions?.Payback == true;
                // An expired token only counts when PAYBACK is permitted.
                PaybackRevokeTokenExpired = PaybackSitePermission && PaybackManager.Instance.ServiceStatus == ServiceStatusStates.tokenExpire;
                IsMarketingConsentToggleDisabled = PaybackRevokeTokenExpired;
                IsNotificationActive = Gateway.Instance.Storage.GetOneSignalConsent();
                IsGeofenceActive = Gateway.Instance.Storage.GetRadarConsent();
                SetMarketingLabelText();
                if (PaybackSitePermission && !PaybackRevokeTokenExpired)
                {
                    // The consent arrives through PaybackAccountConsentsStateReceived.
                    IsMarketingConsentsReceived = false;
                    PaybackManager.Instance.ValidateMarketingConsents();
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
            finally
            {
                IsInitializing = false;
            }
        }

        public void SubscribeEvents()
        {
            // _isSubscribed keeps each handler attached only once across repeated appearances.
            // UnsubscribeEvents clears the flag.
            if (_isSubscribed)
            {
                return;
            }
            _isSubscribed = true;
            PaybackEvents.PaybackAccountConsentsStateReceived += OnConsentsStateReceived;
            PaybackEvents.PaybackTokenExpired += OnPaybackTokenExpired;
        }

        public void UnsubscribeEvents()
        {
            _isSubscribed = false;
            PaybackEvents.PaybackAccountConsentsStateReceived -= OnConsentsStateReceived;
            PaybackEvents.PaybackTokenExpired -= OnPaybackTokenExpired;
        }

        public async void ChangePaybackServiceStatus(bool isActive)
        {
            var tag = this + ".ChangePaybackServiceStatus";
            try
            {
                // isActive is the state before the toggle, so true means the user switched PAYBACK
                // off.
                if (isActive)
                {
                    // Unlinks the PAYBACK account; PaybackManager then clears the permission on the account.
                    PaybackManager.Instance.DeactivatePayback();
                    // The local state is updated at once, without waiting for PaybackManager.
                    User.SitePermissions.Payback = false;
                    PaybackSitePermission = false;
                    PaybackRevokeTokenExpired = false;
                    Analytics.Instance.OnCustomEvent("paybackServicesDisabled");
                }
                else
                {
                    // Linking starts with the PAYBACK login or registration.
                    Analytics.Instance.OnNavigateTo("PaybackAccountBindingPage");
                    await Shell.Current.Navigation.PushModalAsync(new PaybackAccountBindingPage("SettingsPage"));
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public void ChangeMarketingConsentsStatus(bool isAccepted)
        {
            var tag = this + ".ChangeMarketingConsentsStatus";
            try
            {
                // The switch waits for the new state, which PaybackManager fetches after the change.
                IsSwitchToggling = true;
                IsMarketingConsentsReceived = false;
                // The state before the toggle decides the action: on (true) revokes the consent,
                // off (false) grants it.
                PaybackManager.Instance.UpdateConsents(ConsentsType.INTEGRATION_MARKETING, isAccepted ? ActionType.revoke : ActionType.grant);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public void ChangeNotificationActive(bool isActive)
        {
            var tag = this + ".ChangeNotificationActive";
            try
            {
                // Stored consent, OneSignal's consent and its push flag are kept alike (ServiceManager checks that).
                Gateway.Instance.Storage.SetOneSignalConsent(!isActive);
                OneSignal.Default.PrivacyConsent = !isActive;
                OneSignal.Default.PushEnabled = !isActive;
                IsNotificationActive = !isActive;
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public void ChangeGeofenceActive(bool isActive)
        {
            var tag = this + ".ChangeGeofenceActive";
            try
            {
                Gateway.Instance.Storage.SetRadarConsent(!isActive);
                IsGeofenceActive = !isActive;
                var geofenceManager = ShinyHost.Resolve<IGeofenceManager>();
                // Switching off stops every monitored region. Switching on only requests access
                // and starts no monitoring here.
                if (isActive)
                {
                    geofenceManager?.StopAllMonitoring();
                }
                else
                {
                    geofenceManager?.RequestAccess();
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private void OnConsentsStateReceived(object sender, ObjectEventArgs e)
        {
            // Only the marketing consent is taken. Other consents, or content of any other type,
            // are ignored. The shortName is compared with the enum member's name.
            if (!(e?.Content is PaybackConsents consents) || consents.shortName != ConsentsType.INTEGRATION_MARKETING.ToString())
            {
                return;
            }

            // The properties are set on the main thread, whichever thread raised the event.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The switch follows the state before it is enabled, so its Toggled event is ignored.
                IsMarketingConsentsAccepted = consents.status;
                IsMarketingConsentsReceived = true;
                IsSwitchToggling = false;
                SetMarketingLabelText();
            });
        }

        private void OnPaybackTokenExpired(object sender, ObjectEventArgs e)
        {
            PaybackRevokeTokenExpired = true;
            // An expired token disables the consent switch, as OnAppearing does.
            IsMarketingConsentToggleDisabled = true;
        }

        private void SetMarketingLabelText()
        {
            // Label 2 is shown when the consent is accepted, label 1 otherwise.
            MarketingLabelText = (string)Application.Current.Resources[IsMarketingConsentsAccepted ? "ViewsSettingsPageMarketingLabel2Text" : "ViewsSettingsPageMarketingLabel1Text"];
        }
    }
}
