/*
 * Carries two coupon delegates, one for coupon details and one for the availability response. Each
 * has its own argument type and a raise method that does nothing without subscribers.
 */
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class CouponApiEvents
    {
        public EventHandler<CouponDetailsEventArgs> RequestComplete;
        public EventHandler<CouponsAvailableEventArgs> AvailableRequestComplete;

        public void RaiseRequestCompleteEvent(Object sender, CouponDetailsEventArgs e)
        {
            RequestComplete?.Invoke(sender, e);
        }
        public void RaiseAvailableRequestCompleteEvent(Object sender, CouponsAvailableEventArgs e)
        {
            AvailableRequestComplete?.Invoke(sender, e);
        }
    }
}
