/*
 * Presents a page, in modal full-screen style on iOS, with three choices: log in to a Payback
 * account, register one, or close. Each button handler records a navigation analytics event and
 * dismisses this modal. The login and registration handlers then push their target page, handing
 * it the previous-page value given at construction. Failures are reported to the tracking service
 * rather than thrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Payback.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaybackAccountBindingPage : ContentPage
    {
        /// <summary>
        /// Forwarded unchanged to the login or registration page; empty when the parameterless
        /// constructor is used.
        /// </summary>
        private String _previousPage = "";

        public PaybackAccountBindingPage() : this("")
        {
        }

        public PaybackAccountBindingPage(String previousPage)
        {
            _previousPage = previousPage;
            if (Device.RuntimePlatform == Device.iOS)
            {
                // OverFullScreen leaves the presenting content in place beneath, so any
                // transparent areas of this page show it.
                On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.OverFullScreen);
            }
            InitializeComponent();
        }

        private async void PaybackAccountBindingButton_Clicked(System.Object sender, System.EventArgs e)
        {
            var tag = $"{this}.PaybackAccountBindingButton_Clicked";

            try
            {
                TortaRex.Analytics.Instance.OnNavigateTo("PaybackLoginPage");
                // The pop comes first; if it throws, the push is skipped and the error is only
                // tracked.
                await Shell.Current.Navigation.PopModalAsync();
                await Shell.Current.Navigation.PushAsync(new PaybackLoginPage(_previousPage));
            }
            catch (Exception exception)
            {
                // An async void handler cannot surface exceptions to its caller, so they are
                // caught here and tagged with the page and handler name.
                VelvaRia.Track.Exception(tag, exception);
            }
        }

        private async void PaybackRegisterButton_Clicked(System.Object sender, System.EventArgs e)
        {
            var tag = $"{this}.PaybackRegisterButton_Clicked";

            try
            {
                TortaRex.Analytics.Instance.OnNavigateTo("PaybackRegistrationPage");
                await Shell.Current.Navigation.PopModalAsync();
                await Shell.Current.Navigation.PushAsync(new PaybackRegistrationPage(_previousPage));
            }
            catch (Exception exception)
            {
                VelvaRia.Track.Exception(tag, exception);
            }
        }

        private async void CloseButton_Clicked(System.Object sender, System.EventArgs e)
        {
            var tag = $"{this}.CloseButton_Clicked";

            try
            {
                TortaRex.Analytics.Instance.OnNavigateTo("GoBack");
                // Closing only dismisses the modal and pushes no page.
                await Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception exception)
            {
                VelvaRia.Track.Exception(tag, exception);
            }
        }
    }
}
