/*
 * Event data for coupon detail requests. Every constructor sets Coupons to a list, which is empty
 * unless the success constructor is given one.
 */
using VelreVel.AppBackend.Model;
using System;
using System.Collections.Generic;

namespace VelreVel.AppBackend.Events.Models
{
    public class CouponDetailsEventArgs
        : EventArgs
    {
        public DateTime RequestedAt { get; set; }
        public List<CouponDetails> Coupons { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// IsSuccess stays false and Message stays null, with RequestedAt at DateTime.MinValue.
        /// </summary>
        public CouponDetailsEventArgs()
        {
            RequestedAt = new DateTime();
            Coupons = new List<CouponDetails>();
        }

        /// <summary>
        /// Coupons is stored as given, so a null argument leaves a null list, unlike the other
        /// constructors.
        /// </summary>
        public CouponDetailsEventArgs(DateTime requestedAt, List<CouponDetails> coupons)
        {
            RequestedAt = requestedAt;
            Coupons = coupons;
            IsSuccess = true;
            Message = "Success";
        }

        public CouponDetailsEventArgs(DateTime requestedAt, bool isSuccess, string message)
        {
            RequestedAt = requestedAt;
            Coupons = new List<CouponDetails>();
            IsSuccess = isSuccess;
            Message = message;
        }
    }
}
