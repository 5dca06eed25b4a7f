// Stand-in for Plugin.StoreReview (not served): it records the requests, in order.
using System.Collections.Generic;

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
        }

        public void OpenStoreListing(string appId)
        {
            lock (Requests)
                Requests.Add("OpenStoreListing " + appId);
        }
    }
}
