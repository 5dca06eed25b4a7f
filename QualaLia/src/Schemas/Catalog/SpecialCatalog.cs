/*
 * Newtonsoft.Json fills this class from one catalog entry. The names, sizes, links and image
 * settings stay as raw strings. Each validity and display bound comes three ways: a DateTime, a
 * week number and a week-year. A key missing from the JSON leaves its default: null for strings, 0
 * for ints and DateTime.MinValue for dates. A JSON null aimed at an int or DateTime property makes
 * deserialization throw.
 */
using System;
using Newtonsoft.Json;

namespace QualaLia.Schemas.Catalog
{
    public class SpecialCatalog
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("group")] public string Group { get; set; }
        [JsonProperty("bkz")] public string Bkz { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("pdf")] public string Pdf { get; set; }
        [JsonProperty("size")] public string Size { get; set; }
        /// <summary>
        /// Only a page count. The page entries of CatalogModel.Pages come from somewhere else.
        /// </summary>
        [JsonProperty("pages")] public int Pages { get; set; }
        [JsonProperty("width")] public int Width { get; set; }
        [JsonProperty("height")] public int Height { get; set; }
        /// <summary>
        /// These image settings are stored as separate strings. Nothing in this class joins them
        /// into page addresses.
        /// </summary>
        [JsonProperty("imagesBaseURL")] public string ImagesBaseURL { get; set; }
        [JsonProperty("imagesFilePreFix")] public string ImagesFilePreFix { get; set; }
        [JsonProperty("imagesFilePostFix")] public string ImagesFilePostFix { get; set; }
        [JsonProperty("imagesFileSize")] public string ImagesFileSize { get; set; }
        [JsonProperty("imageIntroURL")] public string ImageIntroURL { get; set; }
        [JsonProperty("webUrl")] public string WebUrl { get; set; }
        [JsonProperty("pageflipdataUrl")] public string PageflipdataUrl { get; set; }
        [JsonProperty("pageflipdataService")] public string PageflipdataService { get; set; }
        /// <summary>
        /// Kept apart from the week numbers of the validity and display bounds below. The response
        /// can give different values for them.
        /// </summary>
        [JsonProperty("week")] public int Week { get; set; }
        /// <summary>
        /// The valid window and the display window further down are separate ranges, each with its
        /// own date, week and week-year.
        /// </summary>
        [JsonProperty("validFromDate")] public DateTime ValidFromDate { get; set; }
        [JsonProperty("validFromWeek")] public int ValidFromWeek { get; set; }
        [JsonProperty("validFromWeekYear")] public int ValidFromWeekYear { get; set; }
        [JsonProperty("validUntilDate")] public DateTime ValidUntilDate { get; set; }
        [JsonProperty("validUntilWeek")] public int ValidUntilWeek { get; set; }
        [JsonProperty("validUntilWeekYear")] public int ValidUntilWeekYear { get; set; }
        [JsonProperty("displayFromDate")] public DateTime DisplayFromDate { get; set; }
        [JsonProperty("displayFromWeek")] public int DisplayFromWeek { get; set; }
        [JsonProperty("displayFromWeekYear")] public int DisplayFromWeekYear { get; set; }
        [JsonProperty("displayUntilDate")] public DateTime DisplayUntilDate { get; set; }
        [JsonProperty("displayUntilWeek")] public int DisplayUntilWeek { get; set; }
        [JsonProperty("displayUntilWeekYear")] public int DisplayUntilWeekYear { get; set; }
    }
}
