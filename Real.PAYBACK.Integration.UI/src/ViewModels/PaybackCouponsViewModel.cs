using Sentry;
using System;
using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.ViewModels
{
    /// <summary>
    /// PaybackCouponsViewModel
    /// </summary>
    public class PaybackCouponsViewModel :BaseViewModel
    {

        #region Fields

        private PaybackManager _paybackManager = PaybackManager.Instance;
        private Size _webViewSize;
        private string _webViewUrl;

        #endregion Fields

        #region Property Accessors

        /// <summary>
        /// Sets The ECoupon center url based on WV Size<br/>
        /// WebViewSize
        /// </summary>
        public Size WebViewSize
        {
            get { return _webViewSize; }
            set
            {
                if (_webViewSize == value)
                    return;

                _webViewSize = value;
                // The URL is rebuilt only when the size actually changes; an equal size returns
                // early and does not reload the page.
                WebViewUrl = ECouponsCenter;
                OnPropertyChanged("WebViewSize");
            }
        }

        /// <summary>
        /// Gets or sets WebViewUrl
        /// </summary>
        public string WebViewUrl
        {
            get
            {
                return _webViewUrl;
            }

            set
            {
                SetProperty(ref _webViewUrl, value);
            }
        }

        /// <summary>
        /// Returns the ECouponsCenter url with the paybackManager
        /// </summary>
        public string ECouponsCenter
        {
            get
            {
                string url = "about:blank";
                try
                {
                    url = _paybackManager.ECouponsCenter;
                    // Sizes are truncated to whole numbers; a view of 360.7 by 640.2 becomes
                    // width=360 and height=640. The base URL must already contain a query, since
                    // parameters are joined with "&".
                    url = url + "&width=" + ((int)WebViewSize.Width).ToString();
                    url = url + "&height=" + ((int)WebViewSize.Height).ToString();
                    
                } catch (Exception e)
                {
                    // Any failure leaves a partly built URL, or "about:blank" if the manager
                    // itself threw.
                    SentrySdk.CaptureException(e);
                }
                return url;
            }
        }
        #endregion Property Accessors

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PaybackCouponsViewModel"/> class.
        /// Default Constructor
        /// </summary>
        public PaybackCouponsViewModel()
        {
            // Built before any size is known, so the first URL has width=0 and height=0.
            _webViewUrl = ECouponsCenter;
        }
        #endregion Constructors
    }
}
