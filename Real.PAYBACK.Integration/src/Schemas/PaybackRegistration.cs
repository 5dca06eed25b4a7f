/*
 * Pairs a registration type string with a PAYBACK number; both may be null.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackRegistration
    {
        public string? type { get; set; }

        public string? paybackNumber { get; set; }
    }
}
