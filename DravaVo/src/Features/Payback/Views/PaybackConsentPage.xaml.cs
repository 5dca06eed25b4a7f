/*
 * Shows a consent web view with back and forward buttons, and listens to its navigation events
 * only while the page is on screen, attaching the handlers when it appears and removing them when
 * it disappears.
 */
using Real.PAYBACK.Integration.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravaVo.Base.Views;

namespace DravaVo.Features.Payback.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaybackConsentPage : BaseContentPage
    {
        public PaybackConsentPage()
        {
            InitializeComponent();
        }

        void SubscribeEvents()
        {
            // Detaching first means repeated appearances never attach a handler twice, since
            // removing a handler that is not attached has no effect.
            UnsubscribeEvents();
            ConsentWebView.Navigated += OnConsentWebViewNavigated;
            ConsentWebView.Navigating += OnConsentWebViewNavigating;
        }

        void UnsubscribeEvents()
        {
            ConsentWebView.Navigated -= OnConsentWebViewNavigated;
            ConsentWebView.Navigating -= OnConsentWebViewNavigating;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SubscribeEvents();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Paired with SubscribeEvents in OnAppearing, so the handlers are only attached while
            // the page is visible.
            UnsubscribeEvents();
        }

        public void BrowserBackIconTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // With no back history, the tap falls back to GoBackToRoot.
            if (ConsentWebView.CanGoBack)
                ConsentWebView.GoBack();
            else
                ConsentWebView.GoBackToRoot();
        }

        public void BrowserForwardIconTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // With no forward history, the tap does nothing.
            if (ConsentWebView.CanGoForward)
                ConsentWebView.GoForward();
        }

        void OnConsentWebViewNavigated(object sender, WebNavigatedEventArgs e)
        {

        }

        void OnConsentWebViewNavigating(object sender, WebNavigatingEventArgs e)
        {

        }

    }
}
