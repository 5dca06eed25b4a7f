/*
 * Event data for the coupon availability request. Current holds the response only after the
 * success constructor and is null otherwise.
 */
using VelreVel.AppBackend.Model;
using System;

namespace VelreVel.AppBackend.Events.Models
{
    public class CouponsAvailableEventArgs
        : EventArgs
    {
        public DateTime RequestedAt { get; set; }
        public CouponsAvailableResponse Current { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Produces IsSuccess false, a null Message and RequestedAt at DateTime.MinValue.
        /// </summary>
        public CouponsAvailableEventArgs()
        {
            RequestedAt = new DateTime();
            Current = null;
        }

        public CouponsAvailableEventArgs(DateTime requestedAt, CouponsAvailableResponse response)
        {
            RequestedAt = requestedAt;
            Current = response;
            IsSuccess = true;
            Message = "Success";
        }

        /// <summary>
        /// Current is null here, so handlers should read IsSuccess and Message instead.
        /// </summary>
        public CouponsAvailableEventArgs(DateTime requestedAt, bool isSuccess, string message)
        {
            RequestedAt = requestedAt;
            Current = null;
            IsSuccess = isSuccess;
            Message = message;
        }
    }
}
