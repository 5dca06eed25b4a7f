using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.Components.WebViews
{
    /// <summary>
    /// Web view of the PAYBACK login page; a finished navigation is also raised as WebViewNavigated
    /// </summary>
    public class PaybackWebView : WebView
    {
        public event System.EventHandler<WebNavigatedEventArgs> WebViewNavigated;

        public PaybackWebView()
        {
            Navigated += (sender, e) => WebViewNavigated?.Invoke(this, e);
        }
    }
}
