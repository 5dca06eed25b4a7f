/*
 * Code-behind for a customer service page that ties its AccountPageViewModel's event subscriptions
 * and screen-view analytics to the page appearing and disappearing, and handles three kinds of
 * taps. Tapping a frame opens a WebViewPage whose page name comes from the frame's AutomationId.
 * The call button offers, through an action sheet, to dial a phone number or copy it. The mail
 * buttons open a prefilled plain-text email. Each tap handler is async void and passes any
 * exception to Track.Exception, tagged with the page and handler name.
 */
using System;
using DravaVo.Features.Account.ViewModels;
using VelvaRia;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravaVo.Features.Account.Views
{
    public partial class CustomerServicePage
    {
        public CustomerServicePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Without an AccountPageViewModel as binding context, nothing is subscribed and no
            // screen view is tracked.
            if (!(BindingContext is AccountPageViewModel accountPageViewModel))
            {
                return;
            }

            // This subscribe is paired with UnSubscribeEvents in OnDisappearing, so every
            // appearance is matched by one unsubscribe while the binding context stays the same.
            accountPageViewModel.SubscribeEvents();
            TortaRex.Analytics.Instance.OnScreenView(GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Mirrors the guard in OnAppearing.
            if (!(BindingContext is AccountPageViewModel accountPageViewModel))
            {
                return;
            }

            accountPageViewModel.UnSubscribeEvents();
            TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name);
        }

        /// <summary>
        /// The AutomationId of the tapped frame decides which web page opens.
        /// </summary>
        public async void OnButtonTapped(object sender, EventArgs e)
        {
            var tag = $"{this}.{nameof(OnButtonTapped)}";

            try
            {
                if (!(sender is Frame frame))
                {
                    return;
                }

                // Every occurrence of "Frame" is removed, not only a suffix, and each underscore
                // becomes a space; for example, "Digitale_TreueFrame" becomes "Digitale Treue".
                var pageName = frame.AutomationId.Replace("Frame", "").Replace("_", " ");
                // Only this one name is expanded, and the comparison is exact and case-sensitive.
                if (pageName.Equals("Digitale Treue"))
                {
                    pageName = "Digitale Treue-Aktion";
                }

                // tracken
                TortaRex.Analytics.Instance.OnNavigateTo($"WebViewPage?pageName={pageName}");

                // The route that was tracked above is the same one used for navigation, with the
                // page name as the pageName query parameter.
                await Shell.Current.GoToAsync($"WebViewPage?pageName={pageName}");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public async void OnCallButtonTapped(object sender, EventArgs e)
        {
            var tag = $"{this}.{nameof(OnCallButtonTapped)}";

            try
            {
                // The action sheet has an empty title and no destructive button. The call option
                // is the number followed by the localized call text, so the returned answer is
                // that whole string.
                var answer = await DisplayActionSheet("", (string) Application.Current.Resources[
                        "ViewsCustomerServicePageCallCustomerServicePromptAnswerCancel"], null,
                    "0800 -000 00 00 " + (string) Application.Current.Resources[
                        "ViewsCustomerServicePageCallCustomerServicePromptAnswerCall"],
                    (string) Application.Current.Resources[
                        "ViewsCustomerServicePageCallCustomerServicePromptAnswerCopy"]);

                // The answer is matched against the call and copy texts of the current language.
                // Any other answer, including cancel, does nothing.
                if (answer.EndsWith((string) Application.Current.Resources[
                        "ViewsCustomerServicePageCallCustomerServicePromptAnswerCall"]))
                {
                    // The call option has the number in front of the localized text, which is why
                    // the check above uses EndsWith rather than equality.
                    PhoneDialer.Open("08000000000");
                }
                else if (answer == (string) Application.Current.Resources[
                        "ViewsCustomerServicePageCallCustomerServicePromptAnswerCopy"])
                {
                    await Clipboard.SetTextAsync("08000000000");
                    // After copying, a toast shows the localized confirmation text; 3 is passed
                    // through unchanged to Base.Toast.MakeText.
                    Base.Toast.MakeText(
                        (string) Application.Current.Resources[
                            "ViewsCustomerServicePageToastCopiedPhoneToClipboardText"], 3);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public async void OnMailButtonTapped(object sender, EventArgs e)
        {
            var tag = $"{this}.{nameof(OnMailButtonTapped)}";

            try
            {
                // This is the default recipient. It is replaced only when the tapped frame's
                // AutomationId is exactly "CustomerServiceButton".
                var emailAddress = "appsupport@shop.example";
                // If the sender is not a Frame, the handler returns before any email is composed.
                if (!(sender is Frame frame))
                {
                    return;
                }

                if (frame.AutomationId == "CustomerServiceButton")
                {
                    emailAddress = "info@customerservice.example";
                }

                // The body starts with a header holding the app version and build, platform, OS
                // version, manufacturer, model, and local date and time. It then asks the user, in
                // German, to keep those lines and to write their message below them.
                var message = new EmailMessage
                {
                    To = new System.Collections.Generic.List<string> {emailAddress}, BodyFormat = EmailBodyFormat.PlainText,
                    Body =
                        "======================================\r\n Header generated by: Shop App Version " +
                        AppInfo.VersionString + " (" + AppInfo.BuildString + ") \r\n" +
                        $" Platform: {DeviceInfo.Platform}\r\nVersion: {DeviceInfo.VersionString}\r\n" +
                        " Manufacturer: " + DeviceInfo.Manufacturer +
                        "\r\nModel: " + DeviceInfo.Model +
                        "\r\n Generated on: " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() +
                        "\r\n======================================\r\nBitte entferne die oben stehenden Zeilen nicht, diese helfen uns deine Anfrage schneller zu bearbeiten.\r\nDeine Nachricht an uns:\r\n",
                    Subject = "Kontakt aus der App"
                };
                // Any exception thrown while composing goes to the catch below and is passed to
                // Track.Exception.
                await Email.ComposeAsync(message);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
