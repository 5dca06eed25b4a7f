/*
 * Maps one offer from the lanvadex responses. Every field is a string, including prices, ratings,
 * page, week and year. Newtonsoft.Json turns JSON numbers into their text form for string targets.
 * So a consumer that needs numbers must parse them and must handle null or empty text. A missing
 * key leaves the property null.
 */
using Newtonsoft.Json;

namespace QualaLia.Schemas.Offers
{
    public class Angebote
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("typ")]
        public string Typ { get; set; }

        [JsonProperty("kategorie")]
        public string Kategorie { get; set; }

        /// <summary>
        /// tipp, hero and hammer are flags as strings. Text such as "0" and "1" is not turned into
        /// bool.
        /// </summary>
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
        /// Prices stay as text, so the server's own formatting and currency marks pass through
        /// unchanged. An empty price is a possible value here, not zero.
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

        [JsonProperty("ean")]
        public string EAN { get; set; }

        [JsonProperty("art_var_geb_nr")]
        public string ArtVarGebNr { get; set; }

        /// <summary>
        /// The average and the total count are both text. An offer without ratings may have them
        /// null or empty.
        /// </summary>
        [JsonProperty("ratings_avg")]
        public string RatingsAvg { get; set; }

        [JsonProperty("ratings_total")]
        public string RatingsTotal { get; set; }

        /// <summary>
        /// seite and rasterfeld tie the offer to a catalog page and a place on it. They are
        /// strings, unlike Filters.Seite, which is an int.
        /// </summary>
        [JsonProperty("seite")]
        public string Seite { get; set; }

        [JsonProperty("rasterfeld")]
        public string Rasterfeld { get; set; }

        [JsonProperty("grundpreis")]
        public string GrundPreis { get; set; }

        /// <summary>
        /// The week and year of the offer, as strings. Compare them with the int fields of the
        /// catalog classes only after parsing.
        /// </summary>
        [JsonProperty("kw")]
        public string KW { get; set; }

        [JsonProperty("jahr")]
        public string Jahr { get; set; }

        [JsonProperty("bildmobil")]
        public string BildMobil { get; set; }

        [JsonProperty("bildmobil_small")]
        public string BildMobilSmall { get; set; }

        /// <summary>
        /// The plain link and the tracking variants are kept apart. Tracking parameters are not
        /// added to Deeplink.
        /// </summary>
        [JsonProperty("deeplink")]
        public string Deeplink { get; set; }

        [JsonProperty("deeplink_tracking")]
        public string DeeplinkTracking { get; set; }

        [JsonProperty("deeplink_tracking_param")]
        public string DeeplinkTrackingParam { get; set; }
    }
}
