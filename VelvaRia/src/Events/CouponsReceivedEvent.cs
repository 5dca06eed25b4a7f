using System.Collections.Generic;
using VelvaRia.CouponCenter.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class CouponsReceivedEvent : IMessage
    {
        public List<CouponDetailsModel> Coupons { get; set; }
        /// <summary>
        /// IsSuccess is what tells a failed load apart, since the Coupons list alone does not say.
        /// </summary>
        public bool IsSuccess { get; set; }
        public bool IsOnMainThread { get; set; }

        public CouponsReceivedEvent(List<CouponDetailsModel> coupons, bool isSuccess, bool main)
        {
            Coupons = coupons;
            IsSuccess = isSuccess;
            IsOnMainThread = main;
        }
    }
}
