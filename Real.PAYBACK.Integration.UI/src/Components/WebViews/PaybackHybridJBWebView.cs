using System;
using Newtonsoft.Json;
using Real.PAYBACK.Integration.Schemas;
using Sentry;
using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.Components.WebViews
{
    /// <summary>
    /// Web view of the PAYBACK registration page; the renderer's JS bridge hands the page's
    /// onRegistrationFinished data to InvokeAction
    /// </summary>
    public class PaybackHybridJBWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(
                propertyName: "Uri",
                returnType: typeof(string),
                declaringType: typeof(PaybackHybridJBWebView),
                defaultValue: default(string));

        /// <summary>
        /// The url the page is loaded from
        /// </summary>
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Gets the registration result
        /// </summary>
        public IPBRegistrationFinished RegistrationFinishedListener { get; set; }

        /// <summary>
        /// The page's JSON data: a registration is handed to the listener, unreadable data cancels
        /// </summary>
        public void InvokeAction(string json)
        {
            PaybackRegistration registration;
            try
            {
                registration = JsonConvert.DeserializeObject<PaybackRegistration>(json);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                RegistrationFinishedListener?.onCancel(e.Message);
                return;
            }

            if (registration == null)
            {
                RegistrationFinishedListener?.onCancel("no registration data");
                return;
            }

            RegistrationFinishedListener?.onFinished(registration);
        }

        /// <summary>
        /// Lets go of the listener when the renderer leaves the view
        /// </summary>
        public void Cleanup()
        {
            RegistrationFinishedListener = null;
        }
    }
}
