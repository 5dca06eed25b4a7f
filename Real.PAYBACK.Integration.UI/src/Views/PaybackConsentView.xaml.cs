using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Schemas;
using Sentry;
using System;
using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.Views
{
    /// <summary>
    /// The PaybackConsent View
    /// </summary>
    public partial class PaybackConsentView : ContentView
    {
        #region Fields

        private string _consentName;

        private string _cssStyle;

        #endregion Fields

        #region Property Accessors

        /// <summary>
        /// The consent name (Must be of Type: ConsentsType)
        /// </summary>
        public string ConsentName
        {
            get
            {
                return _consentName;
            }

            set
            {
                _consentName = value;
                // Each non-empty assignment starts a new consent request, even when the name is
                // unchanged; an empty or null name skips the request.
                UpdateConsent();
            }
        }

        /// <summary>
        /// The Css style definition of the consent web page
        /// </summary>
        public string CssStyle
        {
            get
            {
                return _cssStyle;
            }

            set
            {
                _cssStyle = value;
            }
        }

        /// <summary>
        /// Gets the goBack history
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                return PaybackConsentWebView.CanGoBack;
            }
        }

        /// <summary>
        /// Gets the goForward history
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                return PaybackConsentWebView.CanGoForward;
            }
        }

        /// <summary>
        /// Gets or sets web view navigation completed.
        /// </summary>
        public System.EventHandler<WebNavigatedEventArgs> Navigated { get; set; }

        /// <summary>
        /// Gets or sets web view navigating completed.
        /// </summary>
        public System.EventHandler<WebNavigatingEventArgs> Navigating { get; set; }

        #endregion Property Accessors

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PaybackConsentView"/> class.
        /// </summary>
        public PaybackConsentView()
        {
            // The web view exists only after InitializeComponent, so subscribing must come after
            // it.
            InitializeComponent();
            SubscribeEvents();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PaybackConsentView()
        {
            // Runs on the finalizer thread, so any exception it raises is reported to Sentry
            // rather than thrown.
            UnsubscribeEvents();
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Subscribes for webview events.
        /// </summary>
        private void SubscribeEvents()
        {
            try
            {
                // Removing the handlers first keeps a second call from attaching them twice and
                // forwarding each event twice.
                UnsubscribeEvents();
                PaybackConsentWebView.Navigated += OnPaybackConsentWebViewNavigated;
                PaybackConsentWebView.Navigating += OnPaybackConsentWebViewNavigating;
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

/// <summary>
/// Un-subscribes for webview events.
/// </summary>
private void UnsubscribeEvents()
        {
            try
            {
                PaybackConsentWebView.Navigated -= OnPaybackConsentWebViewNavigated;
                PaybackConsentWebView.Navigating -= OnPaybackConsentWebViewNavigating;
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// The consent web page goBack
        /// </summary>
        public void GoBack()
        {
            try
            {
                // The web view must be driven from the UI thread, so the call is queued there; an
                // exception inside the queued action is not caught by this try block.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PaybackConsentWebView.GoBack();
                });
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// The consent web page goForward
        /// </summary>
        public void GoForward()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PaybackConsentWebView.GoForward();
                });
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Public method for the root reset 
        /// </summary>
        public void GoBackToRoot()
        {
            try
            {
                // A consent page is shown as an HtmlWebViewSource, so the request is repeated only
                // after the user has navigated to another kind of source.
                if(!(PaybackConsentWebView.Source is HtmlWebViewSource)) {
                    UpdateConsent();
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }

        }

        /// <summary>
        /// Makes a request to the consent API
        /// </summary>
        private void UpdateConsent()
        {
            try
            {
                if (string.IsNullOrEmpty(_consentName))
                {
                    return;
                }
                // Only the names of INTEGRATION_OIMIKI and INTEGRATION_MARKETING start a request; any
                // other name is ignored, and the comparison is case-sensitive.
                if (Enum.GetName(typeof(ConsentsType), ConsentsType.INTEGRATION_OIMIKI).Equals(ConsentName))
                {
                    // Subscribes once per request and unsubscribes in the handler on the reply for
                    // this view's consent, wherever it was requested.
                    PaybackEvents.PaybackAccountConsentsStateReceived += OnPaybackConsentsReceived;
                    PaybackManager.Instance.GetConsents(ConsentsType.INTEGRATION_OIMIKI);
                }
                else if (Enum.GetName(typeof(ConsentsType), ConsentsType.INTEGRATION_MARKETING).Equals(ConsentName))
                {
                    PaybackEvents.PaybackAccountConsentsStateReceived += OnPaybackConsentsReceived;
                    PaybackManager.Instance.GetConsents(ConsentsType.INTEGRATION_MARKETING);
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// The consent name changed (must be of type Consenstypes enum)
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private static void ConsentNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var paybackConsentViewInstance = (PaybackConsentView)bindable;
            // newValue is assumed to be non-null, so binding null throws here and not in the
            // setter.
            paybackConsentViewInstance.ConsentName = newValue.ToString();
        }

        /// <summary>
        /// A css style change updates the css style of the view
        /// </summary>
        /// <param name="bindable">binable</param>
        /// <param name="oldValue">oldValue</param>
        /// <param name="newValue">newValue</param>
        private static void CssStylePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var paybackConsentViewInstance = (PaybackConsentView)bindable;
            paybackConsentViewInstance.CssStyle = newValue.ToString();
        }

        /// <summary>
        /// The consent has been received
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">The consent has either Type: PaybackConsentsResponse or String (Depends of the requested consent: ConsentsType)</param>
        private void OnPaybackConsentsReceived(object sender, ObjectEventArgs e)
        {
            try
            {
                // A reply for another consent is left to the view that asked for it. The handler
                // is then removed first, so a failure while building the page does not leave the
                // subscription attached.
                if (e.Content is PaybackConsents reply && reply.shortName != ConsentName)
                {
                    return;
                }
                PaybackEvents.PaybackAccountConsentsStateReceived -= OnPaybackConsentsReceived;
                if (e.Content != null)
                {
                    // The cast assumes the content is PaybackConsents; any other type throws and
                    // is only reported to Sentry.
                    PaybackConsents consents = (PaybackConsents)e.Content;


                    string html = "";
                    // The renewable text is used only when the renewable flag is set and a
                    // renewable consent exists; otherwise the plain legal text is shown.
                    if (consents.renewable && consents.renewableConsent != null)
                    {
                        html = consents.renewableConsent.legalText;
                    } else
                    {
                        html = consents.legalText;
                    }

                    // CssStyle is read when the reply arrives, so a style set after the request
                    // still applies to that page.
                    if (string.IsNullOrEmpty(CssStyle))
                    {
                        html = "<!DOCTYPE html><html><head></head><body>" + html + "</body></html>";
                    }
                    else
                    {
                        // The style and legal text are inserted without escaping, so both must
                        // already be valid markup.
                        html = "<!DOCTYPE html><html><head><style>" + CssStyle + "</style></head><body>" + html + "</body></html>";
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PaybackConsentWebView.Source = new HtmlWebViewSource() { Html = html };
                    });
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Web View navigated message...
        /// </summary>
        /// <param name="sender">The sender's object...</param>
        /// <param name="e"></param>
        private void OnPaybackConsentWebViewNavigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // Re-raised with this view as sender, so subscribers do not see the inner web
                // view.
                Navigated?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Web View navigating message...
        /// </summary>
        /// <param name="sender">The sender's object...</param>
        /// <param name="e"></param>
        private void OnPaybackConsentWebViewNavigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                Navigating?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The consent name bindable property
        /// </summary>
        public static readonly BindableProperty ConsentNameProperty =
            BindableProperty.Create(
                propertyName: "ConsentName",
                returnType: typeof(string),
                declaringType: typeof(PaybackConsentView),
                defaultValue: "",
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: ConsentNamePropertyChanged);

        /// <summary>
        /// CssStyle bindable property
        /// </summary>
        public static readonly BindableProperty CssStyleProperty =
            BindableProperty.Create(
                propertyName: "CssStyle",
                returnType: typeof(string),
                declaringType: typeof(PaybackConsentView),
                defaultValue: "",
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: CssStylePropertyChanged);
        #endregion Properties
    }
}
