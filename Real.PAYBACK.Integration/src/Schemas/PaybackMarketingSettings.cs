/*
 * Keeps a last-request time and a request counter for marketing calls in Xamarin.Essentials
 * Preferences. Save writes both under fixed keys and Load reads them back into the properties.
 */
using System;
using Xamarin.Essentials;

namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackMarketingSettings
    {
        public PaybackMarketingSettings()
        {
            LastRequest = default;
            RequestCount = 0;
        }

        public DateTime LastRequest { get; set; }
        public int RequestCount { get; set; }

        public void Save()
        {
            // Stores DateTime.Now at the moment of saving, not the LastRequest property. It is
            // formatted with the current culture, and Load parses it with that culture.
            Preferences.Set("payback_marketing_lastrequest", DateTime.Now.ToString());
            Preferences.Set("payback_marketing_requestcount", string.Format("{0}", RequestCount));
        }

        public void Load()
        {
            string emptyDateString = default(DateTime).ToString();

            string dateTimeString = Preferences.Get("payback_marketing_lastrequest", emptyDateString);
            string countString = Preferences.Get("payback_marketing_requestcount", "0");

            // A missing key yields the default-date string, which equals the sentinel and leaves
            // LastRequest unchanged. Likewise a stored count of "0" skips parsing and keeps the
            // current RequestCount.
            if (!string.IsNullOrEmpty(dateTimeString) && !dateTimeString.Equals(emptyDateString)) LastRequest = DateTime.Parse(dateTimeString);
            if (!string.IsNullOrEmpty(countString) && !countString.Equals("0")) RequestCount = int.Parse(countString);
        }
    }
}
