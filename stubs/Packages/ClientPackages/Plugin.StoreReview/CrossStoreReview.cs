// Stand-in for Plugin.StoreReview (not served): it records the requests, in order, and the host shows them.
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    public class StoreReviewImplementation
    {
        /// <summary>"RequestReview" or "OpenStoreListing appId", one per call.</summary>
        public List<string> Requests { get; } = new List<string>();

        public void RequestReview()
        {
            lock (Requests)
                Requests.Add("RequestReview");
            StandIn.Show("store review: requested");
        }

        public void OpenStoreListing(string appId)
        {
            lock (Requests)
                Requests.Add("OpenStoreListing " + appId);
            StandIn.Show("store: listing of " + appId);
        }
    }
}
