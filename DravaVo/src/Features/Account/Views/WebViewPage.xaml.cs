/*
 * Shows one of several legal or customer-service web pages in a Xamarin.Forms page, chosen by a
 * name string that arrives either as the Shell query parameter "pageName" or through a
 * constructor. The PageName setter normalizes that string, then sets both the page title from
 * application resources and the webView source URL. Appearing and disappearing are reported to
 * analytics under the class name.
 */
using System;
using TortaRex;
using DravaVo.Base.Views;
using DravaVo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	[QueryProperty(nameof(PageName), "pageName")]
    public partial class WebViewPage : BaseContentPage
	{
        /// <summary>
        /// Holds the name after normalization, not the raw query value.
        /// </summary>
        string _pageName;
        public string PageName
        {
            get => _pageName;
            set
            {
                // Spaces arrive URL-encoded in query values, so "PAYBACK%20Services" becomes
                // "PAYBACK Services"; a null value throws here, so callers must pass a string.
                value = value.Replace("%20", " ");
                // Every "ae" is replaced anywhere in the name, so "Marketing Einverstaendnis"
                // becomes "Marketing Einverständnis" and matches the branch below.
                value = value.Replace("ae", "ä");
                _pageName = value;
                // Matching is exact and case-sensitive; a name matching no branch leaves Title and
                // webView.Source unchanged.
                if (value.Equals("AGB"))
                {
                    Title = (string)Application.Current.Resources["ViewsWebViewPageTitleTerms"];
                    webView.Source = LegalUrls.Terms;
                }
                else if (value.Equals("Datenschutz"))
                {
                    Title = (string)Application.Current.Resources["ViewsWebViewPageTitlePrivacy"];
                    webView.Source = LegalUrls.Privacy;
                }
                else if (value.Equals("Impressum"))
                {
                    Title = (string)Application.Current.Resources["ViewsWebViewPageTitleImprint"];
                    webView.Source = LegalUrls.Imprint;
                }
                else if (value.Equals("PAYBACK Services_MoreInfo"))
                {
                    Title = (string)Application.Current.Resources["ViewsWebViewPageTitlePAYBACKServices"];
                    webView.Source = LegalUrls.Payback;
                }
                else if (value.Equals("Marketing Einverständnis"))
				{
                    Title = (string)Application.Current.Resources["ViewsWebViewPageTitleMarketingConsent"];
                    webView.Source = LegalUrls.PaybackMarketingEWE;
                }
                else if (value.Equals("Digitale Treue-Aktion"))
				{
                    Title = (string)Application.Current.Resources["ViewsWebViewPageTitleLayalty"];
                    webView.Source = CustomerServiceUrls.Loyalty;
                }
                else if (value.Equals("PAYBACK Services"))
                {
                    // Reuses the same title resource as the "_MoreInfo" variant but loads the
                    // customer-service URL instead of the legal one.
                    Title = (string)Application.Current.Resources["ViewsWebViewPageTitlePAYBACKServices"];
                    webView.Source = CustomerServiceUrls.Payback;
                }
            }
        }

        public WebViewPage()
        {
            InitializeComponent();
        }

		public WebViewPage(string pageName) : this()
        {
			// Runs after this() has called InitializeComponent, which the setter needs because it
			// writes to webView.
			PageName = pageName;
        }

		public WebViewPage(string pageName, bool isOnboarding) : this()
		{
			PageName = pageName;
			if (isOnboarding)
			{
				// Onboarding overrides the background only after the content has been chosen.
				BackgroundColor = (Color)Application.Current.Resources["WhiteColor"];
			}
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

			Analytics.Instance.OnScreenView(GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Analytics.Instance.OnNavigateFrom(GetType().Name);
        }
    }
}
