using Real.PAYBACK.Integration.Schemas;
using Real.PAYBACK.Integration.Resources;
using System;
using Xamarin.Forms;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.UI.Helpers;

namespace Real.PAYBACK.Integration.UI.ViewModels
{
    /// <summary>
    /// ServicePAYBACKRegistrationViewModel
    /// </summary>
    public class ServicePAYBACKRegistrationViewModel : BaseViewModel
    {
        private Command<WebNavigatingEventArgs> _navigatingCommand;
        private PaybackManager _paybackManager = PaybackManager.Instance;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServicePAYBACKRegistrationViewModel()
        {
        }

        /// <summary>
        /// The url for the registration request
        /// </summary>
        public string RegistrationURL
        {
            get { 
                // "&callback=onRegistrationFinished" sets the name of the callback the
                // registration page reports back to.
                return TrackingGAHelper.AppendParameters(_paybackManager.PbRegistration + "&callback=onRegistrationFinished");
            }
        }

        /// <summary>
        /// Creates a navigation command, all url tests are filtered in the url
        /// </summary>
        public Command<WebNavigatingEventArgs> NavigatingCommand
        {
            get => _navigatingCommand ?? (_navigatingCommand = new Command<WebNavigatingEventArgs>((WebNavigatingEventArgs e) =>
                CheckIsCallbackUrl(e.Url)));
        }

        private void CheckIsCallbackUrl(string url)
        {
            // The first load of the registration URL itself is ignored; an exact string comparison
            // is used.
            if (url.Equals(_paybackManager.PbRegistration))
            {
                return;
            }
            // Any URL containing "asd" closes the registration view and then opens the login view,
            // in that order.
            if (url.Contains("asd"))
            {
                CloseView();
                ShowOAuth();
            }
        }

        /// <summary>
        /// Closes the Registration View
        /// </summary>
        public void CloseView()
        {
            PaybackEvents.RaisePaybackCloseView(this, new ObjectEventArgs(null));
        }

        /// <summary>
        /// Shows the login view after registration...
        /// </summary>
        private void ShowOAuth()
        {
            PaybackEvents.RaiseGoToPaybackOAuth(this, new ObjectEventArgs(null));
        }
    }
}
