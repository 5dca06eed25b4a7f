/*
 * Result code from StatusCode plus the inherited error; PaybackConsents builds on it.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackStatus : PaybackError
    {
        public PaybackError.StatusCode resultCode { get; set; }
    }
}
