using System;

namespace VelreVel.AppBackend.Model
{
    public class CouponsAvailableResponse
    {
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// A count; stays 0 when the response lacks it.
        /// </summary>
        public long CouponsAvailable { get; set; }
    }

    public class CouponViewEvent
    {
        public string AppUserId { get; set; }
        public string CouponId { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class CouponActivationRequest
    {
        public string AppUserId { get; set; }
        /// <summary>
        /// The campaign is sent as a string exactly as set.
        /// </summary>
        public string CouponCampaign { get; set; }
    }
}
