/*
 * Shows a legal-information page whose text, row and icon sizes are fixed once at construction
 * from the screen's pixel size. On appearing, it hooks the settings view model's events, picks a
 * header image from the current store and logs a screen view; on disappearing, it unhooks those
 * events and logs leaving. A tapped frame opens a web view page through Shell, named after its
 * automation id, and another tap opens an external site in the browser. Each method sends
 * exceptions to a tracking call instead of letting them escape.
 */
using DravaVo.Base.Views;
using DravaVo.Features.Account.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravaVo.Features.Account.Views
{
    public partial class LegalPage : BaseContentPage
    {
        /// <summary>
        /// Set once in the constructor and never updated; the properties raise no change
        /// notification.
        /// </summary>
        public double FontSize { get; set; }
        public double HeightRequestSize { get; set; }
        public double SVGSize { get; set; }

        public LegalPage()
        {
            string tag = $"{this}.Ctor";
            try
            {
                // Runs before InitializeComponent, so anything reading these sizes while the
                // markup loads already sees the final values.
                SetUpFontSize();
                InitializeComponent();
            }
            catch (Exception ex)
            {
                VelvaRia.Track.Exception(tag, ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // With any other or no binding context, the page also skips the header image check and
            // the analytics call.
            var viewModel = BindingContext as SettingsPageViewModel;

            if (viewModel is null)
                return;

            // Paired with UnsubscribeEvents in OnDisappearing, so subscriptions last only while
            // the page is shown.
            viewModel.SubscribeEvents();
            CheckIfCurrentStoreIsMarkthalle();
            TortaRex.Analytics.Instance.OnScreenView(GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var viewModel = BindingContext as SettingsPageViewModel;

            if (viewModel is null)
                return;

            viewModel.UnsubscribeEvents();
            TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name);
        }

        /// <summary>
        /// Front-End Logic. Sets Font Size properties.
        /// </summary>
        public void SetUpFontSize()
        {
            string tag = $"{this}.SetUpFontSize";
            try
            {
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                var width = mainDisplayInfo.Width;
                var height = mainDisplayInfo.Height;

                // Pixel sizes, and both must be strictly greater: 1080x1920 gets 18/50/20, while
                // exactly 640x1136 gets 16/40/16.
                if (width > 640 && height > 1136)
                {
                    FontSize = 18;
                    HeightRequestSize = 50;
                    SVGSize = 20;
                }
                else
                {
                    FontSize = 16;
                    HeightRequestSize = 40;
                    SVGSize = 16;
                }
            }
            catch (Exception ex)
            {
                VelvaRia.Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Navigates to the web view page of the tapped document (AGB, Privacy, or Imprint)
        /// </summary>
        public async void OnButtonTapped(object sender, EventArgs e)
        {
            string tag = $"{this}.OnButtonTapped";
            try
            {
                var clickedFrame = sender as Frame;

                if (clickedFrame is null)
                    return;

                // Removes every "Frame" in the id, so "PrivacyFrame" gives the route
                // "WebViewPage?pageName=Privacy"; a null id throws and is tracked below.
                var pageName = clickedFrame.AutomationId.Replace("Frame","");
                // Logged before navigating, so it is recorded even if the navigation then fails.
                TortaRex.Analytics.Instance.OnNavigateTo($"WebViewPage?pageName={pageName}");
                await Shell.Current.GoToAsync($"WebViewPage?pageName={pageName}");
            }
            catch (Exception ex)
            {
                VelvaRia.Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Checks it the currently logged in Store is the Markthalle
        /// If it is the headline image on the current page gets changed to 
        /// a colorful Markthalle Logo
        /// </summary>
        private void CheckIfCurrentStoreIsMarkthalle()
        {
            string tag = $"{this}.CheckIfCurrentStoreIsMarkthalle";

            try
            {
                // A case-sensitive substring test; a null anywhere in this chain throws, and the
                // header keeps the image set by the markup.
                if (VelvaRia.Gateway.Instance.MyStore.MarktIndicator.Contains("Markthalle"))
                {
                    LegalHeaderImage.Source = ImageSource.FromFile("markthalle_header.png");
                }
                else
                {
                    LegalHeaderImage.Source = ImageSource.FromFile("headermarktdetails.png");
                }
            }
            catch (Exception ex)
            {
                VelvaRia.Track.Exception(tag, ex);
            }
        }

        public void TranslatedWithDeepL_Tapped(object sender, EventArgs e)
        {
            string tag = $"{this}.TranslatedWithDeepL_Tapped";

            try
            {
                // The returned task is discarded, so the handler returns without waiting for the
                // browser to open.
                _ = Browser.OpenAsync("https://www.deepl.com");
            }
            catch (Exception ex)
            {
                VelvaRia.Track.Exception(tag, ex);
            }
        }
    }
}
