/*
 * Describes one account card: its number, main-card and blocked flags, and an optional breakdown
 * of that number into country, card, Luhn and PAYBACK parts. It also inherits the error field of
 * PaybackError.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackAccountStructure : PaybackError
    {
        public string? number { get; set; }

        public bool mainCard { get; set; }

        public bool blocked { get; set; }

        public NumberParts? numberParts { get; set; }

        public class NumberParts
        {
            public string? countryNumber { get; set; }

            public string? cardNumber { get; set; }

            public string? luhnNumber { get; set; }

            public string? paybackNumber { get; set; }
        }
    }
}
