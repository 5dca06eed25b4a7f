/*
 * Names and legal texts of a consent's renewable version, referenced by
 * PaybackConsents.renewableConsent.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackRenewableConsent
    {
        public string? shortName { get; set; }

        public string? versionShortName { get; set; }

        public string? displayName { get; set; }

        public string? legalText { get; set; }

        public string? legalTeaserText { get; set; }
    }
}
