/*
 * Holds the coupon summary the service publishes: account, family flag, server timestamp and
 * count.
 */
using System;

namespace VelvaRia.CouponCenter.Models
{
    public class CouponCenterStatusModel
    {
        public string AccountNumber { get; set; }
        public bool IsMyFamily { get; set; }
        public DateTime LastUpdate { get; set; }
        public long CouponsAvailable { get; set; }
    }
}
