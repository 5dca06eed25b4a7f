/*
 * Code-behind for a Xamarin.Forms account overview page that drives its view model through the
 * page lifecycle and turns taps into Shell navigation. On appearing, an AccountPageViewModel
 * binding context subscribes to events, loads user data, checks connectivity and logs a screen
 * view. On disappearing, it unsubscribes and logs leaving the screen. Each tap handler logs the
 * target route, then navigates to it.
 */
using DravaVo.Features.Account.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravaVo.Base.Views;
using VelvaRia;
using System;

namespace DravaVo.Features.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountOverviewPage : BaseContentPage
    {
        public AccountOverviewPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With any other binding context, including null, the page skips the view model calls
            // and the analytics logging.
            if (BindingContext is AccountPageViewModel viewModel)
            {
                // This subscription is paired with the unsubscription in OnDisappearing, so
                // repeated visits do not pile up duplicate handlers.
                viewModel.SubscribeEvents();
                viewModel.GetRossoUserData();
                viewModel.CheckInternetConnectivity();
                TortaRex.Analytics.Instance.OnScreenView(GetType().Name);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is AccountPageViewModel viewModel)
            {
                // Must mirror SubscribeEvents; removing it leaves the view model reacting to
                // events while the page is hidden.
                viewModel.UnSubscribeEvents();
                TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name);
            }
        }

        /// <summary>
        /// As async void, an exception from GoToAsync would have no caller to observe it, so the
        /// catch records it under a tag made from the page's string form plus the handler name.
        /// </summary>
        public async void OnMyAccountTapped(object sender, EventArgs e)
        {
            string TAG = this + ".OnMyAccountTapped";
            try
            {
                TortaRex.Analytics.Instance.OnNavigateTo("AccountPage");
                // The route string must be registered with Shell, or GoToAsync throws and the
                // catch below records the error.
                await Shell.Current.GoToAsync("AccountPage");
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public async void OnSecurityTapped(object sender, EventArgs e)
        {
            string TAG = this + ".OnSecurityTapped";
            try
            {
                TortaRex.Analytics.Instance.OnNavigateTo("SecurityPage");
                await Shell.Current.GoToAsync("SecurityPage");
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public async void OnServiceweltenTapped(object sender, EventArgs e)
        {
            string TAG = this + ".OnServiceweltenTapped";
            try
            {
                // This handler logs and navigates to the "SettingsPage" route.
                TortaRex.Analytics.Instance.OnNavigateTo("SettingsPage");
                await Shell.Current.GoToAsync("SettingsPage");
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public async void OnCustomerServiceTapped(object sender, EventArgs e)
        {
            string TAG = this + ".OnCustomerServiceTapped";
            try
            {
                TortaRex.Analytics.Instance.OnNavigateTo("CustomerServicePage");
                await Shell.Current.GoToAsync("CustomerServicePage");
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public async void OnLegalTapped(object sender, EventArgs e)
        {
            string TAG = this + ".OnLegalTapped";
            try
            {
                TortaRex.Analytics.Instance.OnNavigateTo("LegalPage");
                await Shell.Current.GoToAsync("LegalPage");
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }
    }
}
