using System;

namespace VelvaRia.FeedApi
{
    /// <summary>
    /// Asks the app backend for the chosen store's feed of today; the items arrive through
    /// ApiEvents.Instance.Feed.
    /// </summary>
    public class FeedApiService
    {
        public async void GetFeed()
        {
            string tag = $"{this}.GetFeed";
            try
            {
                var today = DateTime.Today;
                await VelreVel.AppBackend.Api.FeedApi.Instance.GetFeedTranslated(Gateway.Instance.MyStore.Bkz, today, today.AddDays(1),
                    Gateway.Instance.CurrentCulture?.TwoLetterISOLanguageName);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
