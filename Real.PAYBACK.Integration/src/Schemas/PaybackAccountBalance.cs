/*
 * Carries total, available and blocked point amounts as nullable strings, alongside the error
 * field inherited from PaybackError.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackAccountBalance : PaybackError
    {
        public string? TotalPointsAmount { get; set; }

        public string? AvailablePointsAmount { get; set; }

        public string? BlockedPointsAmount { get; set; }
    }
}
