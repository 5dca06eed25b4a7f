/*
 * Hosts the registration web view and serves as its listener for the end of registration. A
 * finished registration is stored on the shared PaybackManager, and the bound
 * ServicePAYBACKRegistrationViewModel then closes the view on the main thread; a cancel is only
 * logged.
 */
using RenbeTro.BaseApi.Logging;
using Real.PAYBACK.Integration.Schemas;
using Real.PAYBACK.Integration.UI.ViewModels;
using Real.PAYBACK.Integration.UI.Components.WebViews;
using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.Views
{
    /// <summary>
    /// ServicePAYBACKRegistrationPage
    /// </summary>
    public partial class ServicePAYBACKRegistrationPage : ContentView, IPBRegistrationFinished
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ServicePAYBACKRegistrationPage()
        {
            InitializeComponent();
            // Set after InitializeComponent, which creates hybridWebView.
            hybridWebView.RegistrationFinishedListener = this;
        }

        /// <summary>
        /// on Cancel
        /// </summary>
        /// <param name="error"></param>
        public void onCancel(string error)
        {
            Log.WriteEntry(string.Format("{0}", this), "onCancel");

        }

        /// <summary>
        /// On Finished
        /// </summary>
        /// <param name="dataIn"></param>
        public void onFinished(PaybackRegistration dataIn)
        {
            Log.WriteEntry(string.Format("{0}", this), "onFinished " +dataIn);
            // Stored before the close is queued, so the data is already on the manager when the
            // close event is raised.
            PaybackManager.Instance.PaybackRegistrationData = dataIn;
            // Queued on the main thread, so CloseView runs after this method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                (this.BindingContext as ServicePAYBACKRegistrationViewModel).CloseView();
            });
        }
    }
}
