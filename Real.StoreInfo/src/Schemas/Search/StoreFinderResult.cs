/*
 * Newtonsoft.Json models for the store finder response, where StoreFinderResult wraps a Result
 * whose Stores list holds each store with its address, hours, fuel prices and special openings.
 * JsonProperty attributes map the German payload keys onto English property names. Properties can
 * be renamed freely, but the attribute strings must match the service keys exactly. Keys absent
 * from the payload leave reference properties null and value types at their defaults.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Real.StoreInfo.Schemas.Search
{
	public class StoreFinderResult
	{
		[JsonProperty("stat")]
		public string Stat { get; set; }
		[JsonProperty("timestamp")]
		public int Timestamp { get; set; }
		[JsonProperty("result")]
		public Result Results { get; set; }
	}

	/// <summary>
	/// Start and end are kept as raw strings, and no time parsing happens here.
	/// </summary>
	public class Day
	{
		[JsonProperty("start")]
		public string Start { get; set; }
		[JsonProperty("end")]
		public string End { get; set; }
	}

	/// <summary>
	/// The JSON keys are two-letter weekday abbreviations, mo through so, mapped onto Mondays
	/// through Sundays.
	/// </summary>
	public class OpenDays
	{
		[JsonProperty("mo")]
		public Day Mondays { get; set; }
		[JsonProperty("di")]
		public Day Tuesdays { get; set; }
		[JsonProperty("mi")]
		public Day Wednesdays { get; set; }
		[JsonProperty("do")]
		public Day Thursdays { get; set; }
		[JsonProperty("fr")]
		public Day Fridays { get; set; }
		[JsonProperty("sa")]
		public Day Saturdays { get; set; }
		[JsonProperty("so")]
		public Day Sundays { get; set; }
	}

	/// <summary>
	/// Prices are strings that callers must parse. Date is the only typed field, converted by
	/// Newtonsoft from the datum value, and an absent key leaves default(DateTime).
	/// </summary>
	public class Fuel
	{
		[JsonProperty("diesel")]
		public string Diesel { get; set; }
		[JsonProperty("supere10")]
		public string Supere10 { get; set; }
		[JsonProperty("supere5")]
		public string Supere5 { get; set; }
		[JsonProperty("datum")]
		public DateTime Date { get; set; }
		[JsonProperty("superplus")]
		public string Superplus { get; set; }
		[JsonProperty("autogas")]
		public string Autogas { get; set; }
		[JsonProperty("erdgas")]
		public string NaturalGas { get; set; }
		[JsonProperty("lkwdiesel")]
		public string TruckDiesel { get; set; }
		[JsonProperty("premiumdiesel")]
		public string Premiumdiesel { get; set; }
		[JsonProperty("adblue")]
		public string Adblue { get; set; }
	}

	/// <summary>
	/// Holds a start and end string for each weekday plus overall start and end times; declaration
	/// order does not matter for deserialization.
	/// </summary>
	public class SpecialOpeningHour
	{
		[JsonProperty("title")]
		public string Title { get; set; }
		[JsonProperty("starttime")]
		public string Starttime { get; set; }
		[JsonProperty("endtime")]
		public string Endtime { get; set; }
		[JsonProperty("monday_start")]
		public string MondayStart { get; set; }
		[JsonProperty("monday_end")]
		public string MondayEnd { get; set; }
		[JsonProperty("sunday_start")]
		public string SundayStart { get; set; }
		[JsonProperty("sunday_end")]
		public string SundayEnd { get; set; }
		[JsonProperty("wednesday_start")]
		public string WednesdayStart { get; set; }
		[JsonProperty("wednesday_end")]
		public string WednesdayEnd { get; set; }
		[JsonProperty("thursday_start")]
		public string ThursdayStart { get; set; }
		[JsonProperty("thursday_end")]
		public string ThursdayEnd { get; set; }
		[JsonProperty("friday_start")]
		public string FridayStart { get; set; }
		[JsonProperty("friday_end")]
		public string FridayEnd { get; set; }
		[JsonProperty("saturday_start")]
		public string SaturdayStart { get; set; }
		[JsonProperty("saturday_end")]
		public string SaturdayEnd { get; set; }
		[JsonProperty("tuesday_start")]
		public string TuesdayStart { get; set; }
		[JsonProperty("tuesday_end")]
		public string TuesdayEnd { get; set; }
	}

	public class Store
	{
		[JsonProperty("href")]
		public string Href { get; set; }
		/// <summary>
		/// Kept as a string, matching the string parameter of IStoreInformationService.GetStore.
		/// </summary>
		[JsonProperty("bkz")]
		public string Bkz { get; set; }
		[JsonProperty("mms_bkz")]
		public string MmsBkz { get; set; }
		[JsonProperty("region_vr")]
		public string RegionVr { get; set; }
		[JsonProperty("region_d")]
		public string RegionD { get; set; }
		[JsonProperty("region_regional")]
		public string RegionRegional { get; set; }
		[JsonProperty("telefax")]
		public string Telefax { get; set; }
		[JsonProperty("strasse")]
		public string Street { get; set; }
		[JsonProperty("plz")]
		public string Postcode { get; set; }
		[JsonProperty("ort")]
		public string Location { get; set; }
		[JsonProperty("vorwahl")]
		public string Prefix { get; set; }
		/// <summary>
		/// Coordinates arrive as strings, so they need parsing before they can be passed to the
		/// double parameters of GetStoresNearby.
		/// </summary>
		[JsonProperty("breite")]
		public string Latitude { get; set; }
		[JsonProperty("laenge")]
		public string Longitude { get; set; }
		[JsonProperty("telefon")]
		public string Phone { get; set; }
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("markt")]
		public string Supermarkt { get; set; }
		[JsonProperty("markt_anzeige")]
		public string MarktIndicator { get; set; }
		[JsonProperty("telefon_vw")]
		public string PhonePrefix { get; set; }
		[JsonProperty("telefax_vw")]
		public string FaxPrefix { get; set; }
		[JsonProperty("oeffnung")]
		public string Opening { get; set; }
		/// <summary>
		/// Two keys carry the weekday hours: this one is bound as a plain string and not parsed
		/// further here, while OpeningDays receives the structured object.
		/// </summary>
		[JsonProperty("oeffnung_einzeltage_json")]
		public string OpenDaysJson { get; set; }
		[JsonProperty("oeffnung_einzeltage")]
		public OpenDays OpeningDays { get; set; }
		[JsonProperty("kraftstoffe")]
		public Fuel Fuels { get; set; }
		/// <summary>
		/// Null when the key is missing; an empty array gives an empty list.
		/// </summary>
		[JsonProperty("sonderoeffnungszeiten")]
		public IList<SpecialOpeningHour> SpecialOpeningHours { get; set; }
	}

	/// <summary>
	/// The store list sits under the maerkte key inside result.
	/// </summary>
	public class Result
	{
		[JsonProperty("maerkte")]
		public IList<Store> Stores { get; set; }
	}
}
