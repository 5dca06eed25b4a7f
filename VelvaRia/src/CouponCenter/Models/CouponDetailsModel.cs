/*
 * Extends the backend CouponDetails with a copy constructor and a check of the validity window
 * against local time.
 */
using System;
using VelreVel.AppBackend.Model;

namespace VelvaRia.CouponCenter.Models
{
    public class CouponDetailsModel : CouponDetails
    {
        public CouponDetailsModel()
        {
        }

        /// <summary>
        /// Copies the fields one by one so server coupons can be listed alongside persistent ones;
        /// a null coupon throws.
        /// </summary>
        public CouponDetailsModel(CouponDetails coupon)
        {
            AccountNumber = coupon.AccountNumber;
            BarcodeData = coupon.BarcodeData;
            CouponType = coupon.CouponType;
            Id = coupon.Id;
            Image = coupon.Image;
            IsPayback = coupon.IsPayback;
            IsRedeemed = coupon.IsRedeemed;
            Subtitle = coupon.Subtitle;
            Title = coupon.Title;
            ValidTill = coupon.ValidTill;
            ValidFrom = coupon.ValidFrom;
            AppUserId = coupon.AppUserId;
            Disclaimer1 = coupon.Disclaimer1;
            Disclaimer2 = coupon.Disclaimer2;
            Disclaimer3 = coupon.Disclaimer3;
        }

        public bool IsActive
        {
            get
            {
                // A default ValidFrom means no start date, so only ValidTill is checked. With a
                // start set, the start is exclusive and the end inclusive: for 10:00 to 18:00,
                // exactly 10:00 gives false and exactly 18:00 gives true.
                if (ValidFrom != new DateTime())
                {
                    if (DateTime.Now > ValidFrom && DateTime.Now <= ValidTill)
                    {
                        return true;
                    }
                }
                else
                {
                    if (DateTime.Now <= ValidTill)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
