using System;
using Real.PAYBACK.Integration.Events;
using RenbeTro.BaseApi.Logging;

namespace Real.PAYBACK.Integration.UI.ViewModels
{
    /// <summary>
    /// ServicePbOAuthViewModel: the PAYBACK login page, closed when it goes back to the app's redirect url
    /// </summary>
    public class ServicePbOAuthViewModel : BaseViewModel
    {
        private PaybackManager _paybackManager = PaybackManager.Instance;

        /// <summary>
        /// The url of the PAYBACK login page
        /// </summary>
        public string OAuthURL
        {
            get
            {
                return _paybackManager.PaybackOAuth;
            }
        }

        /// <summary>
        /// Reaching the redirect url ends the login: the token status is checked again and the view is closed
        /// </summary>
        /// <param name="url">the url the web view goes to</param>
        public void CheckIsCallbackUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || !url.StartsWith(_paybackManager.OAuthRedirectURL, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            Log.WriteEntry(string.Format("{0}", this), "CheckIsCallbackUrl: redirect reached");
            _paybackManager.VerifyPbTokenStatus();
            PaybackEvents.RaisePaybackCloseView(this, new ObjectEventArgs(null));
        }
    }
}
