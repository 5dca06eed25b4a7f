/*
 * Shows the launch screen until startup finishes, then replaces the app's main page. The
 * constructor subscribes to MyStoreLoadedEvent and polls until no remote config check is running
 * before starting the gateway. When the store-loaded event arrives, the handler unsubscribes and
 * swaps in the shell or the permissions flow. Appearing and disappearing are reported to
 * analytics.
 */
namespace DravaVo.Features.StartPage.Views
{
    using EventBus;
    using EventBus.Interfaces;
    using DravaVo.Features.OnBoarding.Views;
    using VelvaRia;
    using VelvaRia.Events;
    using System;
    using Xamarin.Forms;
    using Analytics = TortaRex.Analytics;

    public partial class StartPage
    {
        /// <summary>
        /// Kept so OnMyStoreLoaded can remove its own subscription after the first event.
        /// </summary>
        public ISubscription<MyStoreLoadedEvent> MyStoreLoadedSub;

        public StartPage()
        {
            var tag = $"{this.ToString()}.ctor";
            try
            {
                MyStoreLoadedSub =
                    MessageBus.Instance.Subscribe<MyStoreLoadedEvent>(OnMyStoreLoaded);

                // Returning true keeps the timer alive, so it re-checks every 100 ms while a
                // config check runs; the first tick that finds none starts the gateway and returns
                // false, stopping the timer.
                Device.StartTimer(
                    TimeSpan.FromMilliseconds(100),
                () =>
                {
                    if (!ConfigService.Instance.IsCheckingRemoteConfig)
                    {
                        Gateway.Instance.Start();
                    }

                    return ConfigService.Instance.IsCheckingRemoteConfig;
                });

                InitializeComponent();
            }
            catch (Exception exception)
            {
                Track.Exception(tag, exception);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Animation.Source = "launchscreen.png";
            Analytics.Instance.OnScreenView(this.GetType().Name, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Analytics.Instance.OnNavigateFrom(this.GetType().Name, null);
        }

        public void OnMyStoreLoaded(MyStoreLoadedEvent e)
        {
            var tag = $"{this.ToString()}.OnMyStoreLoaded";
            try
            {
                // Unsubscribing first keeps later events from replacing the main page again.
                MessageBus.Instance.UnSubscribe<MyStoreLoadedEvent>(MyStoreLoadedSub);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Both stores must be present; an event carrying a store while Gateway's
                    // MyStore is still null leads to the permissions page.
                    if (e.Store != null && Gateway.Instance.MyStore != null)
                    {
                        Application.Current.MainPage = new AppShell();
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new PermissionsPage(true));
                    }
                });
            }
            catch (Exception exception)
            {
                Track.Exception(tag, exception);
            }
        }
    }
}
