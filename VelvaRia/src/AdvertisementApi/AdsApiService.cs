using System;
using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelvaRia.AdvertisementApi.Models;

namespace VelvaRia.AdvertisementApi
{
    /// <summary>
    /// Loads the chosen store's ads for the offers page and the PAYBACK page into Gateway.
    /// </summary>
    public class AdsApiService
    {
        /// <summary>
        /// These strings are also the keys that OnAdsReceived compares against to route each
        /// result.
        /// </summary>
        private const string OffersPosition = "offers";
        private const string PaybackPosition = "payback";

        public AdsApiService()
        {
            // Both positions report back through this one handler, which sorts results by
            // position.
            ApiEvents.Instance.Advertisements.RequestComplete += OnAdsReceived;
        }

        /// <summary>
        /// async void cannot be awaited; results arrive through OnAdsReceived and errors go only to
        /// Track.
        /// </summary>
        public async void GetAds()
        {
            string tag = $"{this}.GetAds";
            try
            {
                // Read once, so both requests use the same store.
                var bkz = Gateway.Instance.MyStore.Bkz;
                // Null when no culture is set, and passed on as null.
                var langCode = Gateway.Instance.CurrentCulture?.TwoLetterISOLanguageName;
                await AdsApi.Instance.GetAdsForPosition(bkz, OffersPosition, langCode);
                // Starts only after the offers request finishes, so an exception there skips the
                // payback request.
                await AdsApi.Instance.GetAdsForPosition(bkz, PaybackPosition, langCode);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// A failed request gives an empty list, so the pages show no ad.
        /// </summary>
        private void OnAdsReceived(object sender, AdEventArgs e)
        {
            string tag = $"{this}.OnAdsReceived";
            try
            {
                // Wraps the event's list itself, not a copy.
                var ads = new Advertisements { Items = e.Items };
                // A result for any other position is dropped.
                if (e.Position == OffersPosition)
                {
                    Gateway.Instance.CurrentOfferAdvertisements = ads;
                }
                else if (e.Position == PaybackPosition)
                {
                    Gateway.Instance.CurrentPaybackAdvertisements = ads;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
