/*
 * Base shape for responses that may carry an error with a numeric code and message. StatusCode
 * gives names to the HTTP-style numbers that derived types report as resultCode.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackError
    {
        public Error? error { get; set; }

        public class Error
        {
            public int code { get; set; }

            public string? message { get; set; }

        }

        public enum StatusCode
        {
            Not_authorized = 401,
            User_not_found = 404,
            PAYBACKOffline = 504,
            Success = 204,
            NoAccessToken = 422,
            Conflict = 409,
        }

    }

}
