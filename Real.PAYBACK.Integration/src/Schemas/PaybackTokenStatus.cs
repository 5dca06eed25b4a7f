/*
 * Describes a token status response: OAuth validity, activity and expiry, account identifiers and
 * the consents given, each with its creation time. Property names match the JSON keys directly,
 * without attributes.
 */
using System;
using System.Collections.Generic;

namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackTokenStatus
    {
        public Oauth? oauth { get; set; }
        public string? uuid { get; set; }
        public string? payback_account_identifier { get; set; }
        public string? number { get; set; }
        public List<Consent>? consents { get; set; }
    }

    public class Oauth
    {
        public bool valid { get; set; }
        public bool active { get; set; }
        public DateTime expires_at { get; set; }
    }

    public class Consent
    {
        public string? consent { get; set; }
        public DateTime created_at { get; set; }
    }
}
