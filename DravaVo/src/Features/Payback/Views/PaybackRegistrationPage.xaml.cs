/*
 * Hosts a PAYBACK registration screen that reacts to the static PaybackEvents only while visible,
 * subscribing on appearing and unsubscribing on disappearing. When a close-view event arrives, it
 * replaces itself with the login page and passes the stored previous-page value along.
 */
using EventBus.Interfaces;
using TortaRex;
using Real.PAYBACK.Integration.Events;
using DravaVo.Base.Views;
using VelvaRia.Events;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Payback.Views
{
    public partial class PaybackRegistrationPage : BaseContentPage
    {
        private String PreviousPage { get; set; }
        private ISubscription<DataReceivedEvent> UserDataReceivedSub { get; set; }

        /// <summary>
        /// Delegates to the string constructor with an empty previous page.
        /// </summary>
        public PaybackRegistrationPage() : this("") 
        {
           
        }
        public PaybackRegistrationPage(string previousPage = "")
        {
            PreviousPage = previousPage;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.SubscribeEvents();
            Analytics.Instance.OnScreenView(this.GetType().Name, null);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The events are static, so removing the handlers here stops repeat appearances from
            // stacking duplicate subscriptions.
            this.UnsubscribeEvents();
            Analytics.Instance.OnNavigateFrom(this.GetType().Name, null);
        }


        private void SubscribeEvents()
        {
            PaybackEvents.PaybackShowError += OnPaybackShowError;
            PaybackEvents.PaybackCloseView += OnPaybackCloseView;
        }

        private void UnsubscribeEvents()
        {
            PaybackEvents.PaybackShowError -= OnPaybackShowError;
            PaybackEvents.PaybackCloseView -= OnPaybackCloseView;
        }
        private void OnPaybackShowError(object sender, EventArgs e)
        {

        }

        private async void OnPaybackCloseView(object sender, EventArgs e)
        {
            // Popping before pushing makes the login page replace this page on the stack instead
            // of sitting above it.
            await Shell.Current.Navigation.PopAsync(false);
            await Shell.Current.Navigation.PushAsync(new PaybackLoginPage(PreviousPage));
        }
    }
}
