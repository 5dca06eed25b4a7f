/*
 * Holds the detailed record of one store as sent under the store key: address and encoded address
 * parts, contact data, coordinates, opening times per weekday, image paths, flags and several
 * numeric identifiers. Newtonsoft binds each property by its JsonProperty name, so renaming a C#
 * property is harmless, but changing an attribute string breaks binding. Keys absent from the JSON
 * leave defaults: null for strings, objects and Uris, 0 for the long and double fields, and false
 * for the flags.
 */
using Newtonsoft.Json;
using System;

namespace Real.StoreInfo.Schemas
{
    public class StoreDetails
    {
        [JsonProperty("alternateTitle")]
        public string AlternateTitle { get; set; }

        [JsonProperty("bakeryClosingTime")]
        public string BakeryClosingTime { get; set; }

        /// <summary>
        /// Bkz, BkzWe and MmsBkz are non-nullable longs. A missing key leaves 0, while an explicit
        /// JSON null makes Newtonsoft throw. The same holds for the other long, double and bool
        /// fields.
        /// </summary>
        [JsonProperty("bkz")]
        public long Bkz { get; set; }

        [JsonProperty("bkzWe")]
        public long BkzWe { get; set; }

        [JsonProperty("cacheHash")]
        public string CacheHash { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft stores whatever JSON appears here as a token such as a
        /// JObject or JArray, or as a primitive, and callers must inspect it themselves.
        /// DepartmentOpenings, SeoInformation, SpecialOpening and StoreSupplier work the same way.
        /// </summary>
        [JsonProperty("center")]
        public object Center { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        /// <summary>
        /// CityEncoded, StreetEncoded and ZipCodeEncoded are taken as delivered; nothing here
        /// encodes or decodes them from the plain fields.
        /// </summary>
        [JsonProperty("cityEncoded")]
        public string CityEncoded { get; set; }

        /// <summary>
        /// Distinct from StoreInformationJSON.DepartmentOpenings, which is a list at the top level
        /// of the response.
        /// </summary>
        [JsonProperty("departmentOpenings")]
        public object DepartmentOpenings { get; set; }

        [JsonProperty("dialingCode")]
        public string DialingCode { get; set; }

        [JsonProperty("doesGfExists")]
        public bool DoesGfExists { get; set; }

        [JsonProperty("driveStore")]
        public bool DriveStore { get; set; }

        /// <summary>
        /// FacebookUrl and PressReleaseUrl are converted from JSON strings into Uri objects, unlike
        /// the image path fields, which stay strings.
        /// </summary>
        [JsonProperty("facebookUrl")]
        public Uri FacebookUrl { get; set; }

        [JsonProperty("fax")]
        public string Fax { get; set; }

        [JsonProperty("fishClosingTime")]
        public string FishClosingTime { get; set; }

        /// <summary>
        /// Opening times for every weekday come as Start and End string pairs and are never parsed
        /// here, so their format is whatever the service sends. The bakery, fish and meat closing
        /// times are handled the same way.
        /// </summary>
        [JsonProperty("fridayEnd")]
        public string FridayEnd { get; set; }

        [JsonProperty("fridayStart")]
        public string FridayStart { get; set; }

        [JsonProperty("gfFirstname")]
        public string GfFirstname { get; set; }

        [JsonProperty("gfLastname")]
        public string GfLastname { get; set; }

        /// <summary>
        /// Nested Salutations object with mr and mrs strings, separate from the single GfSalutation
        /// string below.
        /// </summary>
        [JsonProperty("gfPossibleSalutations")]
        public Salutations GfPossibleSalutations { get; set; }

        [JsonProperty("gfSalutation")]
        public string GfSalutation { get; set; }

        [JsonProperty("gfSignaturePath")]
        public string GfSignaturePath { get; set; }

        [JsonProperty("gfTitle")]
        public string GfTitle { get; set; }

        [JsonProperty("gmbh")]
        public string Gmbh { get; set; }

        [JsonProperty("googleParams")]
        public string GoogleParams { get; set; }

        [JsonProperty("imageCompletePath")]
        public string ImageCompletePath { get; set; }

        [JsonProperty("isBigBangStore")]
        public bool IsBigBangStore { get; set; }

        /// <summary>
        /// Latitude and Longitude are doubles, so a store without coordinates reads as 0, 0 rather
        /// than null.
        /// </summary>
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("leadingStoreName")]
        public string LeadingStoreName { get; set; }

        [JsonProperty("longStoreTitle")]
        public string LongStoreTitle { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("mapImage")]
        public string MapImage { get; set; }

        [JsonProperty("mapImagePath")]
        public string MapImagePath { get; set; }

        [JsonProperty("marketHallStore")]
        public bool MarketHallStore { get; set; }

        [JsonProperty("meatClosingTime")]
        public string MeatClosingTime { get; set; }

        [JsonProperty("mmsBkz")]
        public long MmsBkz { get; set; }

        [JsonProperty("mondayEnd")]
        public string MondayEnd { get; set; }

        [JsonProperty("mondayStart")]
        public string MondayStart { get; set; }

        /// <summary>
        /// The same Petrolstation shape also appears at the top level of StoreInformationJSON; the
        /// two are bound independently.
        /// </summary>
        [JsonProperty("petrolstation")]
        public Petrolstation Petrolstation { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("pid")]
        public long Pid { get; set; }

        [JsonProperty("pressReleaseUrl")]
        public Uri PressReleaseUrl { get; set; }

        [JsonProperty("regionRegional")]
        public long RegionRegional { get; set; }

        [JsonProperty("removeGfImage")]
        public bool RemoveGfImage { get; set; }

        [JsonProperty("saturdayEnd")]
        public string SaturdayEnd { get; set; }

        [JsonProperty("saturdayStart")]
        public string SaturdayStart { get; set; }

        [JsonProperty("seoInformation")]
        public object SeoInformation { get; set; }

        [JsonProperty("seoName")]
        public string SeoName { get; set; }

        [JsonProperty("seoUrlRelative")]
        public string SeoUrlRelative { get; set; }

        [JsonProperty("specialOpening")]
        public object SpecialOpening { get; set; }

        [JsonProperty("storeGroup")]
        public long StoreGroup { get; set; }

        [JsonProperty("storeImage")]
        public string StoreImage { get; set; }

        [JsonProperty("storeImagePath")]
        public string StoreImagePath { get; set; }

        [JsonProperty("storeLogo")]
        public string StoreLogo { get; set; }

        [JsonProperty("storeName")]
        public string StoreName { get; set; }

        [JsonProperty("storeNameWithBkz")]
        public string StoreNameWithBkz { get; set; }

        [JsonProperty("storeSupplier")]
        public object StoreSupplier { get; set; }

        [JsonProperty("storeType")]
        public string StoreType { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("streetEncoded")]
        public string StreetEncoded { get; set; }

        [JsonProperty("streetName")]
        public string StreetName { get; set; }

        [JsonProperty("streetNumber")]
        public string StreetNumber { get; set; }

        [JsonProperty("sundayEnd")]
        public string SundayEnd { get; set; }

        [JsonProperty("sundayStart")]
        public string SundayStart { get; set; }

        [JsonProperty("thursdayEnd")]
        public string ThursdayEnd { get; set; }

        [JsonProperty("thursdayStart")]
        public string ThursdayStart { get; set; }

        [JsonProperty("trailingStoreName")]
        public string TrailingStoreName { get; set; }

        [JsonProperty("tuesdayEnd")]
        public string TuesdayEnd { get; set; }

        [JsonProperty("tuesdayStart")]
        public string TuesdayStart { get; set; }

        [JsonProperty("uid")]
        public long Uid { get; set; }

        [JsonProperty("wednesdayEnd")]
        public string WednesdayEnd { get; set; }

        [JsonProperty("wednesdayStart")]
        public string WednesdayStart { get; set; }

        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }

        [JsonProperty("zipCodeEncoded")]
        public string ZipCodeEncoded { get; set; }
    }
}
