using System;
using System.Collections.Generic;
using System.Windows.Input;
using DravaVo.Base.ViewModels;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Schemas;
using VelvaRia;
using Xamarin.Forms;

namespace DravaVo.Features.Payback.ViewModels
{
    /// <summary>
    /// The consent page's model: the consent named by the route's "consent" query (a ConsentsType name) is shown;
    /// while it is not granted, the accept button grants it.
    /// </summary>
    public class PaybackConsentViewModel : ViewModelBase, IQueryAttributable
    {
        private string _title;
        // Not null: the consent view takes its name as a string.
        private string _consentToDisplay = "";
        private bool _isButtonVisible;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string ConsentToDisplay
        {
            get => _consentToDisplay;
            set => SetProperty(ref _consentToDisplay, value);
        }

        public bool IsButtonVisible
        {
            get => _isButtonVisible;
            set => SetProperty(ref _isButtonVisible, value);
        }

        public ICommand AcceptConsentCommand { get; }

        public PaybackConsentViewModel()
        {
            AcceptConsentCommand = new Command(OnAcceptConsent);
        }

        public void ApplyQueryAttributes(IDictionary<string, string> query)
        {
            var tag = $"{this}.ApplyQueryAttributes";
            try
            {
                // A missing or unknown consent name leaves the page unchanged, with the button
                // hidden.
                if (!query.TryGetValue("consent", out var consent) || !Enum.TryParse(consent, out ConsentsType type))
                {
                    return;
                }
                // Only INTEGRATION_MARKETING gets the marketing title; every other type gets the
                // services title.
                Title = Application.Current.Resources[type == ConsentsType.INTEGRATION_MARKETING
                    ? "ViewsPaybackConsentPageTitleMarketingConsent" : "ViewsPaybackConsentPageTitlePaybackServices"] as string;
                // The consent view loads the text; its answer tells whether the consent is granted already.
                PaybackEvents.PaybackAccountConsentsStateReceived += OnConsentsReceived;
                // Set after subscribing, so the answer to loading this consent cannot arrive
                // before the handler is attached.
                ConsentToDisplay = type.ToString();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnAcceptConsent()
        {
            var tag = $"{this}.OnAcceptConsent";
            try
            {
                // Listens again for the state after granting; the handler detaches once it sees
                // this consent.
                PaybackEvents.PaybackAccountConsentsStateReceived += OnConsentsReceived;
                // ConsentToDisplay holds an enum name only after ApplyQueryAttributes succeeded.
                // Otherwise Enum.Parse throws and the failure is only logged.
                PaybackManager.Instance.UpdateConsents((ConsentsType)Enum.Parse(typeof(ConsentsType), ConsentToDisplay), ActionType.grant);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnConsentsReceived(object sender, ObjectEventArgs e)
        {
            // Answers for other consents are ignored and keep the handler attached.
            if (!(e.Content is PaybackConsents consents) || consents.shortName != ConsentToDisplay)
            {
                return;
            }
            PaybackEvents.PaybackAccountConsentsStateReceived -= OnConsentsReceived;
            // The button stays only while status is false, that is, while the consent is not
            // granted.
            Device.BeginInvokeOnMainThread(() => IsButtonVisible = !consents.status);
        }
    }
}
