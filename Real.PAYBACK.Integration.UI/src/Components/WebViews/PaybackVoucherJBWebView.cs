using System;
using Newtonsoft.Json;
using Real.PAYBACK.Integration.Schemas;
using Sentry;
using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.Components.WebViews
{
    /// <summary>
    /// Web view of the PAYBACK e-voucher page; the renderer's JS bridge hands the page's
    /// OnVoucherActivated data to InvokeAction
    /// </summary>
    public class PaybackVoucherJBWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(
                propertyName: "Uri",
                returnType: typeof(string),
                declaringType: typeof(PaybackVoucherJBWebView),
                defaultValue: default(string));

        public static readonly BindableProperty VoucherActivationListenerProperty =
            BindableProperty.Create(
                propertyName: "VoucherActivationListener",
                returnType: typeof(IPBVoucherActivation),
                declaringType: typeof(PaybackVoucherJBWebView),
                defaultValue: null);

        /// <summary>
        /// The url the page is loaded from
        /// </summary>
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Gets the voucher activations
        /// </summary>
        public IPBVoucherActivation VoucherActivationListener
        {
            get { return (IPBVoucherActivation)GetValue(VoucherActivationListenerProperty); }
            set { SetValue(VoucherActivationListenerProperty, value); }
        }

        /// <summary>
        /// The page's JSON data is handed to the listener
        /// </summary>
        public void InvokeAction(string json)
        {
            try
            {
                var activation = JsonConvert.DeserializeObject<PaybackVoucherActivation>(json);
                if (activation != null)
                {
                    VoucherActivationListener?.OnVoucherActivated(activation);
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Lets go of the listener when the renderer leaves the view
        /// </summary>
        public void Cleanup()
        {
            VoucherActivationListener = null;
        }
    }
}
