/*
 * Holds one weekly offer as flat string properties, readable and writable as JSON under the
 * backend's field names. The parameterless constructor serves stored offers being read back, and
 * the other builds a Product from a backend Angebote by copying each field one to one. Only
 * BildStandard, BildExtra and BildSlider change on the way: a value starting with the legacy shop
 * host gets that host replaced by the www shop host. No field is parsed or checked, so empty or
 * null values pass through as they are.
 */
using System;
using QualaLia.Schemas.Offers;
using Newtonsoft.Json;

namespace VelvaRia.WeeklyOffers.Models
{
    /// <summary>
    /// JsonProperty names match the backend's offer fields so stored offers round-trip through
    /// Newtonsoft.Json.
    /// </summary>
    public class Product
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("typ")]
        public string Typ { get; set; }

        [JsonProperty("kategorie")]
        public string Kategorie { get; set; }

        [JsonProperty("tipp")]
        public string Tipp { get; set; }

        [JsonProperty("hero")]
        public string Hero { get; set; }

        [JsonProperty("hammer")]
        public string Hammer { get; set; }

        [JsonProperty("titel")]
        public string Titel { get; set; }

        [JsonProperty("text_intro")]
        public string TextIntro { get; set; }

        [JsonProperty("text_ext")]
        public string TextExt { get; set; }

        [JsonProperty("text_info")]
        public string TextInfo { get; set; }

        [JsonProperty("text_tipp")]
        public string TextTipp { get; set; }

        /// <summary>
        /// Prices stay text, exactly as the backend formats them, and nothing here parses or
        /// compares them.
        /// </summary>
        [JsonProperty("preis_alt")]
        public string PreisAlt { get; set; }

        [JsonProperty("preis")]
        public string Preis { get; set; }

        [JsonProperty("preis_uvp")]
        public string PreisUVP { get; set; }

        [JsonProperty("bildstandard")]
        public string BildStandard { get; set; }

        [JsonProperty("bildextra")]
        public string BildExtra { get; set; }

        [JsonProperty("bildslider")]
        public string BildSlider { get; set; }

        [JsonProperty("mgb")]
        public string MGB { get; set; }

        /// <summary>
        /// As a string the EAN keeps any leading zeros that a numeric type would drop.
        /// </summary>
        [JsonProperty("ean")]
        public string EAN { get; set; }

        [JsonProperty("art_var_geb_nr")]
        public string ArtVarGebNr { get; set; }

        [JsonProperty("ratings_avg")]
        public string RatingsAvg { get; set; }

        [JsonProperty("ratings_total")]
        public string RatingsTotal { get; set; }

        [JsonProperty("seite")]
        public string Seite { get; set; }

        [JsonProperty("rasterfeld")]
        public string Rasterfeld { get; set; }

        [JsonProperty("grundpreis")]
        public string GrundPreis { get; set; }

        [JsonProperty("kw")]
        public string KW { get; set; }

        [JsonProperty("jahr")]
        public string Jahr { get; set; }

        [JsonProperty("bildmobil")]
        public string BildMobil { get; set; }

        [JsonProperty("bildmobil_small")]
        public string BildMobilSmall { get; set; }

        [JsonProperty("deeplink")]
        public string Deeplink { get; set; }

        [JsonProperty("deeplink_tracking")]
        public string DeeplinkTracking { get; set; }

        [JsonProperty("deeplink_tracking_param")]
        public string DeeplinkTrackingParam { get; set; }
        /// <summary>
        /// Newtonsoft.Json can create the object through this public parameterless constructor and
        /// then set each property by its JsonProperty name.
        /// </summary>
        public Product()
        {
        }
        /// <summary>
        /// A null angebote throws NullReferenceException on the first field read, so no Product is
        /// produced.
        /// </summary>
        public Product(QualaLia.Schemas.Offers.Angebote angebote)
        {
            Href = angebote.Href;
            Id = angebote.Id;
            Typ = angebote.Typ;
            Kategorie = angebote.Kategorie;
            Tipp = angebote.Tipp;
            Hero = angebote.Hero;
            Hammer = angebote.Hammer;
            Titel = angebote.Titel;
            TextIntro = angebote.TextIntro;
            TextExt = angebote.TextExt;
            TextInfo = angebote.TextInfo;
            TextTipp = angebote.TextTipp;
            PreisAlt = angebote.PreisAlt;
            Preis = angebote.Preis;
            PreisUVP = angebote.PreisUVP;
            if (angebote.BildStandard?.StartsWith("https://legacy-shop.example") == true)
            {
                BildStandard = angebote.BildStandard.Replace("https://legacy-shop.example", "https://www.shop.example");
            }
            else
            {
                BildStandard = angebote.BildStandard;
            }
            // Same legacy-host rule as BildStandard, applied to the extra image.
            if (angebote.BildExtra?.StartsWith("https://legacy-shop.example") == true)
            {
                BildExtra = angebote.BildExtra.Replace("https://legacy-shop.example", "https://www.shop.example");
            }
            else
            {
                BildExtra = angebote.BildExtra;
            }
            // Same null and prefix rules again for the slider image.
            if (angebote.BildSlider?.StartsWith("https://legacy-shop.example") == true)
            {
                BildSlider = angebote.BildSlider.Replace("https://legacy-shop.example", "https://www.shop.example");
            }
            else
            {
                BildSlider = angebote.BildSlider;
            }
            // Identifiers, ratings and page placement are copied without checks, so a missing
            // value stays null.
            MGB = angebote.MGB;
            EAN = angebote.EAN;
            ArtVarGebNr = angebote.ArtVarGebNr;
            RatingsAvg = angebote.RatingsAvg;
            RatingsTotal = angebote.RatingsTotal;
            Seite = angebote.Seite;
            Rasterfeld = angebote.Rasterfeld;
            GrundPreis = angebote.GrundPreis;
            KW = angebote.KW;
            Jahr = angebote.Jahr;
            // BildMobil and BildMobilSmall are copied without the host rewrite applied to the
            // other images.
            BildMobil = angebote.BildMobil;
            BildMobilSmall = angebote.BildMobilSmall;
            // Link fields are copied unchanged, so a deeplink on the legacy host keeps that host.
            Deeplink = angebote.Deeplink;
            DeeplinkTracking = angebote.DeeplinkTracking;
            DeeplinkTrackingParam = angebote.DeeplinkTrackingParam;
        }
    }
}
