/*
 * Result of a disconnect: a StatusCode value plus the inherited error.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackDisconnect : PaybackError
    {
        public PaybackError.StatusCode resultCode { get; set; }
    }
}
