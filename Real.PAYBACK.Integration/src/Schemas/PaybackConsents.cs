/*
 * Describes one consent entry: identifying names, display text, group, an on/off status, a
 * renewable flag and legal texts. It also carries an optional renewable variant and inherits
 * resultCode and error from PaybackStatus.
 */
namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackConsents : PaybackStatus
    {

        public string? shortName { get; set; }

        public string? versionShortName { get; set; }

        public string? displayName { get; set; }

        public string? description { get; set; }

        public string? group { get; set; }

        public bool status { get; set; }

        public bool renewable { get; set; }

        public PaybackRenewableConsent? renewableConsent { get; set; }

        public string? legalText { get; set; }

        public string? legalTeaserText { get; set; }
    }
}
