/*
 * Passes each web view URL to the bound ServicePbOAuthViewModel's CheckIsCallbackUrl so it can
 * detect the login callback. On iOS the check runs after navigation through WebViewNavigated, and
 * on every other platform it runs through Navigating, before the page loads.
 */
using Real.PAYBACK.Integration.UI.ViewModels;
using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.Views
{
    /// <summary>
    /// Initializes the Payback Login View
    /// </summary>
    public partial class ServicePAYBACKOAuth : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServicePAYBACKOAuth"/> class.
        /// Default constructor
        /// </summary>
        public ServicePAYBACKOAuth()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == "iOS")
            {
                _webview.WebViewNavigated += (sender, e) =>
                {
                    // BindingContext is read when the event fires, so a context set after
                    // construction is used; with no context the URL is skipped.
                    if(this.BindingContext !=null) {
                         (this.BindingContext as ServicePbOAuthViewModel).CheckIsCallbackUrl(e.Url);
                    }
                };
            }
            else
            {
                _webview.Navigating += (sender, e) =>
                {
                    if(this.BindingContext !=null) {
                         (this.BindingContext as ServicePbOAuthViewModel).CheckIsCallbackUrl(e.Url);
                    }
                };
            }
        }
    }
}
