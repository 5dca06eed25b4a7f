namespace DravaVo.Features.Dashboard.Models
{
    /// <summary>
    /// What the coupon tile shows: the number of coupons available, and whether there are any.
    /// </summary>
    public class CouponStatusModel
    {
        public long CouponsAvailable { get; set; }

        public bool HasCoupons => CouponsAvailable > 0;
    }
}
