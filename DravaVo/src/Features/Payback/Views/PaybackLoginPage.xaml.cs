/*
 * Hosts the PAYBACK login page and reacts to the integration's static events while the page is
 * visible. While shown, it listens for two static `PaybackEvents` and switches the Android
 * soft-input mode to Resize; when hidden, it restores Pan. The close-view event starts the rest:
 * it subscribes to a bus `DataReceivedEvent`, requests user data off the UI thread, logs analytics
 * and shows a toast. When the data arrives, the page drops that subscription, verifies the user
 * and navigates to the overview route. Each handler catches and tracks its own exceptions instead
 * of rethrowing.
 */
using System;
using System.Threading.Tasks;
using EventBus;
using EventBus.Interfaces;
using TortaRex;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Events;
using DravaVo.Base;
using DravaVo.Base.Views;
using DravaVo.Resources;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace DravaVo.Features.Payback.Views {
    public partial class PaybackLoginPage : BaseContentPage {
        private string PreviousPage { get; set; }
        /// <summary>
        /// Set in OnPaybackCloseView and removed in OnUserDataReceived, so only the first data
        /// event after a close-view is handled.
        /// </summary>
        private ISubscription<DataReceivedEvent> UserDataReceivedSub { get; set; }

        public PaybackLoginPage() : this("") { }
        public PaybackLoginPage(string previousPage = "") {
            PreviousPage = previousPage;
            InitializeComponent();
        }

        protected override void OnAppearing() {
            var tag = $"{this}.OnAppearing";
            try {
                // Paired with UnsubscribeEvents in OnDisappearing, so handlers run only while the
                // page is visible and do not pile up across repeated appearances.
                SubscribeEvents();
                // With Resize, the window shrinks above the keyboard instead of being panned.
                Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(
                    WindowSoftInputModeAdjust.Resize);
                Analytics.Instance.OnScreenView(GetType().Name);
            } catch (Exception e) {
                Track.Exception(tag, e);
            }
        }

        protected override void OnDisappearing() {
            var tag = $"{this}.OnDisappearing";
            try {
                UnsubscribeEvents();
                Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(
                    WindowSoftInputModeAdjust.Pan);
                Analytics.Instance.OnNavigateFrom(GetType().Name);
            } catch (Exception e) {
                Track.Exception(tag, e);
            }
        }

        private void SubscribeEvents() {
            PaybackEvents.PaybackShowError += OnPaybackShowError;
            PaybackEvents.PaybackCloseView += OnPaybackCloseView;
        }

        private void UnsubscribeEvents() {
            PaybackEvents.PaybackShowError -= OnPaybackShowError;
            PaybackEvents.PaybackCloseView -= OnPaybackCloseView;
        }

        private void OnPaybackShowError(object sender, EventArgs e) { }

        private async void OnPaybackCloseView(object sender, EventArgs e) {
            var tag = $"{this}.OnPaybackCloseView";
            try {
                // Subscribing before the request means a fast response cannot arrive before a
                // listener exists.
                UserDataReceivedSub = MessageBus.Instance.Subscribe<DataReceivedEvent>(OnUserDataReceived);
                // The await resumes after the request call returns, not when the data event
                // arrives.
                await Task.Run(() => { Gateway.Instance.Identity.RequestUserData(); });
                Analytics.Instance.OnCustomEvent(CustomEvents.PaybackServiceActivated);
                DravaVo.Base.Toast.MakeText(Application.Current.Resources[
                    "ViewsPaybackLoginPageToastLoginSuccessText"] as string, 3);
            } catch (Exception exception) {
                Track.Exception(tag, exception);
            }
        }

        private async void OnUserDataReceived(DataReceivedEvent obj) {
            var tag = $"{this}.OnUserDataReceived";
            try {
                // Removing the subscription first keeps later data events from verifying the user
                // and navigating a second time.
                MessageBus.Instance.UnSubscribe(UserDataReceivedSub);
                PaybackManager.Instance.VerifyUser();
                
                Analytics.Instance.OnNavigateTo("PaybackOverviewPage");
                // The leading "//" makes this an absolute Shell route, which replaces the
                // navigation stack rather than pushing onto it.
                await Shell.Current.GoToAsync("//PaybackOverviewPage");
            } catch (Exception e) {
                Track.Exception(tag, e);
            }
        }
    }
}
