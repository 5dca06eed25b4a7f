using System;

namespace VelreVel.AppBackend.Model
{
    public class CouponDetails
    {
        public string Id { get; set; }
        public string AccountNumber { get; set; }
        public string AppUserId { get; set; }
        public string BarcodeData { get; set; }
        public string BarcodeType { get; set; }
        /// <summary>
        /// Chooses which disclaimer texts are shown.
        /// </summary>
        public CouponType CouponType { get; set; }
        public string Image { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Disclaimer1 { get; set; }
        public string Disclaimer2 { get; set; }
        public string Disclaimer3 { get; set; }
        /// <summary>
        /// IsPayback and IsRedeemed read as false when absent.
        /// </summary>
        public bool IsPayback { get; set; }
        public bool IsRedeemed { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTill { get; set; }
    }

    /// <summary>
    /// Picks the disclaimer texts; Realbar is the store's own coupon.
    /// </summary>
    public enum CouponType
    {
        /// <summary>
        /// Generic is 0, so a coupon with no type set reads as Generic.
        /// </summary>
        Generic,
        Category,
        Realbar
    }
}
