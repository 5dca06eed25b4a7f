using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Account.Views;
using DravaVo.Features.Payback.Views;
using DravaVo.Features.WeeklyOffers.ViewModels;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Schemas;
using Real.PAYBACK.Integration.UI.Services;
using TortaRex;
using VelreVel.AppBackend.Model;
using VelvaRia;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravaVo.Features.Payback.ViewModels
{
    /// <summary>
    /// The PAYBACK overview: sign-up for a user without a linked PAYBACK account, renewal of an expired link, and
    /// for a linked account the points balance with the entries to e-coupons, e-vouchers, consents and the PAYBACK app;
    /// the ads of the PAYBACK position, tapped as on the offers page.
    /// </summary>
    public class PaybackOverviewPageViewModel : ViewModelBase
    {
        private string _points;
        private bool _isActive;
        private bool _isTokenExpired;
        private bool _isSignUpVisible;
        private bool _isOffline;
        private IList<AdvertisementModel> _ads;

        public string Points
        {
            get => _points;
            set => SetProperty(ref _points, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        public bool IsTokenExpired
        {
            get => _isTokenExpired;
            set => SetProperty(ref _isTokenExpired, value);
        }

        public bool IsSignUpVisible
        {
            get => _isSignUpVisible;
            set => SetProperty(ref _isSignUpVisible, value);
        }

        public bool IsOffline
        {
            get => _isOffline;
            set => SetProperty(ref _isOffline, value);
        }

        public IList<AdvertisementModel> Ads
        {
            get => _ads;
            set => SetProperty(ref _ads, value);
        }

        /// <summary>
        /// Ad taps use the offers page's handler, so both pages act alike on an ad.
        /// </summary>
        public ICommand AdTappedCommand { get; } = new Command<AdvertisementModel>(WeeklyOffersPageViewModel.OnAdsItemTappedAction);
        public ICommand SignUpCommand { get; }
        public ICommand RenewCommand { get; }
        public ICommand ECouponsCommand { get; }
        public ICommand EVouchersCommand { get; }
        public ICommand ConsentsCommand { get; }
        public ICommand PaybackAppCommand { get; }

        public PaybackOverviewPageViewModel()
        {
            // A guest signs in first; the login page goes back to this page then.
            SignUpCommand = new Command(async () => await (Gateway.Instance.Identity.IsLoggedIn
                ? Navigate("PaybackAccountBindingPage", () => Shell.Current.Navigation.PushModalAsync(new PaybackAccountBindingPage("PaybackOverviewPage")))
                : Navigate("LoginPage", () => Shell.Current.Navigation.PushAsync(new LoginPage("PaybackOverviewPage")))));
            // Each entry tracks its target before navigating, through Navigate.
            RenewCommand = new Command(async () => await Navigate("PaybackLoginPage", () => Shell.Current.GoToAsync("PaybackLoginPage")));
            ECouponsCommand = new Command(async () => await Navigate("PaybackECouponsPage", () => Shell.Current.GoToAsync("PaybackECouponsPage")));
            EVouchersCommand = new Command(async () => await Navigate("PaybackVoucherPage", () => Shell.Current.GoToAsync("PaybackVoucherPage")));
            // The consents entry always opens INTEGRATION_OIMIKI. The enum name is the query value
            // PaybackConsentViewModel parses back.
            ConsentsCommand = new Command(async () => await Navigate("PaybackConsentPage", () => Shell.Current.GoToAsync("PaybackConsentPage?consent=" + ConsentsType.INTEGRATION_OIMIKI)));
            // If no platform registers IPaybackApp, the call throws and the error is only logged.
            PaybackAppCommand = new Command(OnPaybackApp);
        }

        public void SubscribeEvents()
        {
            // Detaching first keeps one handler per event, even when SubscribeEvents runs twice
            // without UnsubscribeEvents.
            UnsubscribeEvents();
            PaybackEvents.PaybackBalanceReceived += OnPaybackChanged;
            PaybackEvents.PaybackTokenExpired += OnPaybackChanged;
        }

        public void UnsubscribeEvents()
        {
            PaybackEvents.PaybackBalanceReceived -= OnPaybackChanged;
            PaybackEvents.PaybackTokenExpired -= OnPaybackChanged;
        }

        /// <summary>
        /// Shows the state the PAYBACK manager holds; online, a PAYBACK user's link is checked again (it may have
        /// expired since), and a valid link loads the balance.
        /// </summary>
        public void OnAppearing()
        {
            var tag = $"{this}.OnAppearing";
            try
            {
                // Refresh runs first because it sets IsOffline, which the check below reads.
                Refresh();
                if (PaybackManager.Instance.IsPbUser && !IsOffline)
                {
                    // The page updates from this check only through the events attached in
                    // SubscribeEvents.
                    PaybackManager.Instance.VerifyPbTokenStatus();
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void Refresh()
        {
            var manager = PaybackManager.Instance;
            // Anything short of full Internet access (none, local, constrained, unknown) counts as
            // offline.
            IsOffline = Connectivity.NetworkAccess != NetworkAccess.Internet;
            // Sign-up shows only for non-users. Expired and active both need a user and differ by
            // status, so at most one of the three shows; any other status shows none.
            IsSignUpVisible = !manager.IsPbUser;
            IsTokenExpired = manager.IsPbUser && manager.ServiceStatus == ServiceStatusStates.tokenExpire;
            IsActive = manager.IsPbUser && manager.ServiceStatus == ServiceStatusStates.active;
            // Null while no balance is loaded.
            Points = manager.Balance?.AvailablePointsAmount;
            // Null when no PAYBACK advertisements are loaded.
            Ads = Gateway.Instance.CurrentPaybackAdvertisements?.Items;
        }

        private void OnPaybackChanged(object sender, ObjectEventArgs e)
        {
            // The events may be raised off the UI thread, so the bound properties are set on the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                var tag = $"{this}.OnPaybackChanged";
                try
                {
                    Refresh();
                }
                catch (Exception ex)
                {
                    Track.Exception(tag, ex);
                }
            });
        }

        /// <summary>
        /// The commands run this from async lambdas. The try keeps a failed navigation from leaving
        /// the command; the failure is logged and not rethrown.
        /// </summary>
        private async Task Navigate(string page, Func<Task> navigation)
        {
            var tag = $"{this}.Navigate";
            try
            {
                Analytics.Instance.OnNavigateTo(page);
                await navigation();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnPaybackApp()
        {
            var tag = $"{this}.OnPaybackApp";
            try
            {
                Analytics.Instance.OnNavigateTo("PaybackApp");
                DependencyService.Get<IPaybackApp>().NavigateToApp();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
