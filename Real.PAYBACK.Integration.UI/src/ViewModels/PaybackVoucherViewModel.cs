/*
 * Builds the eVoucher center URL from the shared PaybackManager and the web view's size, and
 * exposes it for binding. Setting WebViewSize rebuilds WebViewUrl from EVoucherCenter, which
 * appends the width and height as whole numbers once the size is known. The constructor fills in
 * the URL before any size exists, so that first URL carries no size parameters. The view model is
 * also its own voucher activation listener, and it clears the PAYBACK cache when an activation
 * event arrives.
 */
using System;
using RenbeTro.BaseApi.Logging;
using Real.PAYBACK.Integration.Resources;
using Real.PAYBACK.Integration.Schemas;
using Real.PAYBACK.Integration.UI.Components.WebViews;
using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.ViewModels
{
    /// <summary>
    /// PaybackVoucher ViewModel
    /// </summary>
    public class PaybackVoucherViewModel : BaseViewModel, IPBVoucherActivation
    {
        #region Fields

        /// <summary>
        /// Shared singleton that supplies both the base URL and the service status.
        /// </summary>
        private PaybackManager _paybackManager = PaybackManager.Instance;
        private string _webViewUrl;
        private Size _webViewSize;
        #endregion Fields

        #region Property Accessors

        /// <summary>
        /// Voucher Activation Listener callback...
        /// </summary>
        public IPBVoucherActivation VoucherActivationListener
        {
            get
            {
                // Always hands out this instance, so activation callbacks land in
                // OnVoucherActivated; the setter ignores its value and only raises a change
                // notification.
                return this;
            }
            set
            {
                OnPropertyChanged("VoucherActivationListener");
            }
        }

        /// <summary>
        /// Returns eVoucherCenter Url with the <b>paybackManager</b>
        /// </summary>
        public string EVoucherCenter
        {
            get
            {
                // Fallback, returned if reading the manager's URL throws.
                string url = "about:blank";
                try
                {
                    url = _paybackManager.EVoucherCenter;
                    // Size parameters are added only when the size is not zero, so the URL built
                    // during construction has none. Example: a size of 375.6 x 600.2 appends
                    // "&width=375&height=600", because the cast truncates.
                    if (!WebViewSize.IsZero)
                    {
                        url = url + "&width=" + ((int)WebViewSize.Width).ToString();
                        url = url + "&height=" + ((int)WebViewSize.Height).ToString();
                    }
                }
                catch (Exception e)
                {
                    // After a logged failure, url keeps the last value assigned before the throw,
                    // either "about:blank" or the base URL.
                    Log.WriteEntry(e);
                }
               
                Log.WriteEntry(LogLevel.Debug, "PaybackVoucherViewModel", "eVoucher Center Url: " + url, null);
                
                return url;
            }
            set
            {
                // The assigned value is discarded; assigning only makes bindings read the getter
                // again.
                OnPropertyChanged("EVoucherCenter");
            }
        }

        /// <summary>
        /// Gets or sets the WebViewUrl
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
        /// PaybackVoucherViewModel's WebView size based on OnSizeAllocated
        /// </summary>
        public Size WebViewSize
        {
            get { return _webViewSize; }
            set
            {
                // An equal size returns early, so a repeated layout pass neither rebuilds the URL
                // nor raises notifications.
                if (_webViewSize == value)
                    return;

                _webViewSize = value;
                OnPropertyChanged("WebViewUrl");
                // Rebuilds the URL with the new size; SetProperty raises its own notification only
                // if the string actually changes.
                WebViewUrl = EVoucherCenter;
                OnPropertyChanged("WebViewSize");
            }
        }

        /// <summary>
        /// Returns true if paybackManager is <b>active</b>
        /// </summary>
        public bool IsPaybackActive
        {
            get
            {
                // Only the active state counts; every other status gives false.
                return (_paybackManager.ServiceStatus == ServiceStatusStates.active);
            }

        }
        #endregion Property Accessors

        #region  Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PaybackVoucherViewModel"/> class.
        /// Default Constructor
        /// </summary>
        public PaybackVoucherViewModel()
        {
            // Writes the field directly, so no change notification is raised during construction.
            _webViewUrl = EVoucherCenter;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// PaybackVoucherView OnPageAppearing...
        /// </summary>
        /// <param name="args">PageAppearing arguments</param>
        public void OnPageAppearing(EventArgs args)
        {
            // Makes bindings read EVoucherCenter again, which rebuilds and logs the URL each time
            // the page appears.
            OnPropertyChanged("EVoucherCenter");
        }

        /// <summary>
        /// Validate voucher activation...
        /// </summary>
        /// <param name="dataIn">the Voucher Activation <see cref="PaybackVoucherActivation"/> schema</param>
        public void OnVoucherActivated(PaybackVoucherActivation dataIn)
        {
            // Only the eVoucher activation event name clears the cache; other event names are
            // ignored.
            if(dataIn.EventName.Equals(EVoucher.PaybackEVoucherActivationEventName))
            {
                _paybackManager.DeletePbCache();
            }
        }
        #endregion Methods
    }
}
