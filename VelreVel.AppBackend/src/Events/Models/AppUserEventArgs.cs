using VelreVel.AppBackend.Model;
using System;

namespace VelreVel.AppBackend.Events.Models
{
    public class AppUserEventArgs
        : EventArgs
    {
        public DateTime RequestedAt { get; set; }
        public AppUser User { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// The lookup a RequestUser reply answers; null for other requests.
        /// </summary>
        public RequestType? RequestType { get; set; }

        /// <summary>
        /// Leaves RequestedAt at DateTime.MinValue, IsSuccess false, and User and Message null.
        /// </summary>
        public AppUserEventArgs()
        {
            RequestedAt = new DateTime();
        }

        public AppUserEventArgs(DateTime requestedAt, AppUser user)
        {
            RequestedAt = requestedAt;
            User = user;
            IsSuccess = true;
            Message = "Success";
        }

        /// <summary>
        /// Failure path; User stays null.
        /// </summary>
        public AppUserEventArgs(DateTime requestedAt, bool isSuccess, string message)
        {
            RequestedAt = requestedAt;
            IsSuccess = isSuccess;
            Message = message;
        }
    }
}
