/*
 * Holds one store's data, either filled by Json.NET through the JsonProperty names or copied by a
 * constructor from a Real.StoreInfo.Schemas.Search.Store. The copy wraps opening days, fuels and
 * special opening hours in this namespace's own types. After copying, it derives display strings:
 * location, opening, today's hours, name and phone labels. These labels are computed once, so
 * changing a source property later leaves its label stale until the matching Set method runs
 * again, except Distance, whose setter refreshes DistanceLabel itself. Each method catches its own
 * exceptions and passes them to Track.Exception with a tag built from `this`.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelvaRia.StoreInfo.Models
{
    public class Store
    {
        /// <summary>
        /// Backing field for Distance, so the setter can store the number and rebuild DistanceLabel
        /// in one step.
        /// </summary>
        private double _distance;

        [JsonProperty("href")]
        public string Href { get; set; }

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
        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET maps it under its own name; the copy
        /// constructor sets it to Postcode, a space, then Location.
        /// </summary>
        public string LocationLabel { get; set; }
        [JsonProperty("vorwahl")]
        public string Prefix { get; set; }
        [JsonProperty("breite")]
        public string Latitude { get; set; }
        [JsonProperty("laenge")]
        public string Longitude { get; set; }
        [JsonProperty("telefon")]
        public string Phone { get; set; }
        /// <summary>
        /// Built by SetPhoneLabel from PhonePrefix, not from Phone.
        /// </summary>
        public string PhoneLabel { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// NameLabel, NameLabelColor and IsMarkthalle are only assigned by SetNameLabel, which only
        /// the copy constructor calls.
        /// </summary>
        public string NameLabel { get; set; }
        public string NameLabelColor { get; set; }
        public bool IsMarkthalle { get; set; }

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
        public string OpeningLabel { get; set; }
        /// <summary>
        /// The same opening days arrive twice, once as a raw string and once as a parsed OpenDays
        /// object; the copy constructor carries both over separately.
        /// </summary>
        [JsonProperty("oeffnung_einzeltage_json")]
        public string OpenDaysJson { get; set; }
        [JsonProperty("oeffnung_einzeltage")]
        public OpenDays OpeningDays { get; set; }
        [JsonProperty("kraftstoffe")]
        public Fuel Fuels { get; set; }
        [JsonProperty("sonderoeffnungszeiten")]
        public IList<SpecialOpeningHour> SpecialOpeningHours { get; set; }

        /// <summary>
        /// Setting Distance to 2.5 gives the DistanceLabel "2.5 km entfernt", with the decimal
        /// separator taken from the current culture by ToString().
        /// </summary>
        public double Distance { get { return _distance; } set { _distance = value; DistanceLabel = value.ToString() + " km entfernt"; } }
        public string DistanceLabel { get; set; }
        /// <summary>
        /// Holds the text for the day on which SetCurrentDayOpeningHours last ran; it is not
        /// refreshed when the date changes.
        /// </summary>
        public string CurrentDayOpeningHours { get; set; }

        /// <summary>
        /// Json.NET uses this public parameterless constructor; no label is derived here, so the
        /// label properties stay null unless set or computed afterwards.
        /// </summary>
        public Store()
        {

        }

        /// <summary>
        /// Copies every field from the search schema store, then derives the labels. A null store
        /// returns at once and leaves every property at its default.
        /// </summary>
        public Store(Real.StoreInfo.Schemas.Search.Store store)
        {
            var _tag = $"{this}.ctor";

            try
            {
                if (store == null) { return; }

                Href = store.Href;
                Bkz = store.Bkz;
                MmsBkz = store.MmsBkz;
                RegionVr = store.RegionVr;
                RegionD = store.RegionD;
                RegionRegional = store.RegionRegional;
                Telefax = store.Telefax;
                Street = store.Street;
                Postcode = store.Postcode;
                Location = store.Location;
                // A null Postcode or Location concatenates as an empty string, so the label never
                // throws here.
                LocationLabel = Postcode + " " + Location;
                Prefix = store.Prefix;
                Latitude = store.Latitude;
                Longitude = store.Longitude;
                Phone = store.Phone;
                MarktIndicator = store.MarktIndicator;
                Name = store.Name;
                Supermarkt = store.Supermarkt;
                PhonePrefix = store.PhonePrefix;
                FaxPrefix = store.FaxPrefix;
                Opening = store.Opening;
                OpeningLabel = "Öffnungszeiten: " + Opening;
                OpenDaysJson = store.OpenDaysJson;
                OpeningDays = new OpenDays(store.OpeningDays);
                Fuels = new Fuel(store.Fuels);
                // The list is created before the loop so SetCurrentDayOpeningHours always finds a
                // list to walk; if the source list is null the foreach throws, the catch below
                // logs it, and the label steps after it are skipped.
                SpecialOpeningHours = new List<SpecialOpeningHour>();
                foreach (Real.StoreInfo.Schemas.Search.SpecialOpeningHour sHour in store.SpecialOpeningHours)
                {
                    this.SpecialOpeningHours.Add(new SpecialOpeningHour(sHour));
                }

                // Must run after OpeningDays and SpecialOpeningHours are assigned, because it
                // reads both; the arguments passed equal the method's defaults.
                SetCurrentDayOpeningHours(openTillText: "Heute bis", openTillClosingText: "Uhr geöffnet", todayClosedText: "Heute geschlossen");

                SetNameLabel();
                SetPhoneLabel();

            }
            catch (Exception ex)
            {
                // The object keeps whatever properties were assigned before the failure.
                Track.Exception(_tag, ex);
            }
        }

        /// <summary>
        /// Sets a fixed prefix before Location and a fixed color string, and always clears
        /// IsMarkthalle.
        /// </summary>
        private void SetNameLabel()
        {
            NameLabel = "mein Markt " + Location;
            NameLabelColor = "#E65028";
            IsMarkthalle = false;
        }

        /// <summary>
        /// Builds an international number from PhonePrefix by splitting at the parentheses.
        /// Example: "Tel. (0 21 31) 12-34 5" splits into "Tel. ", "0 21 31" and " 12-34 5", giving
        /// "+49 2131 12345".
        /// </summary>
        public void SetPhoneLabel()
        {
            var _tag = $"{this}.SetPhoneLabel";
            try
            {
                string[] numbers = PhonePrefix.Split('(', ')');
                // Skips up to and including the first '0' of the area code; with no '0', IndexOf
                // gives -1 and the index becomes 0, so the whole part is kept.
                int index = numbers[1].IndexOf('0') + 1;
                // Spaces are removed from the area code, and dashes and spaces from the local
                // number.
                PhoneLabel = "+49 " + numbers[1].Substring(index).Replace(" ", "") + " " + numbers[2].Replace("-", "").Replace(" ", "");

            }
            catch (Exception ex)
            {
                // A null PhonePrefix or one without both parentheses throws here, leaving
                // PhoneLabel unchanged.
                Track.Exception(_tag, ex);
            }
        }

        /// <summary>
        /// Picks today's special opening entry if one matches, else uses the regular weekday hours,
        /// and writes either "openTillText End openTillClosingText" or todayClosedText into
        /// CurrentDayOpeningHours.
        /// </summary>
        public void SetCurrentDayOpeningHours(string openTillText = "Heute bis", string openTillClosingText = "Uhr geöffnet", string todayClosedText = "Heute geschlossen")
        {
            var _tag = $"{this}.SetCurrentDayOpeningHours";
            try
            {
                SpecialOpeningHour specialHour = null;

                // Both dates are compared as short date strings in the current culture, so they
                // match only when formatted the same way.
                string todaysDate = DateTime.Today.Date.ToShortDateString();
                foreach (SpecialOpeningHour sHour in this.SpecialOpeningHours)
                {
                    // Endtime is read as seconds since 1970-01-01 and added without any time-zone
                    // conversion, so the compared day is that of the epoch-based value.
                    DateTime specialDateUtc = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(Convert.ToInt64(sHour.Endtime));
                    var specialDate = specialDateUtc.ToShortDateString();
                    // There is no break, so when several entries fall on today the last one wins.
                    if (todaysDate.Equals(specialDate))
                    {
                        specialHour = sHour;
                    }
                }


                // Only the end time of the current weekday is read; start times play no part in
                // the text.
                switch (DateTime.Today.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        if (specialHour == null)
                        {
                            // Regular hours: a non-empty End means open, e.g. End "20:00" gives
                            // "Heute bis 20:00 Uhr geöffnet" with the default texts.
                            if (!string.IsNullOrEmpty(OpeningDays.Mondays.End))
                            {
                                CurrentDayOpeningHours = openTillText + " " + OpeningDays.Mondays.End + " " + openTillClosingText;
                            }
                            else
                            {
                                // The ?? keeps the label an empty string when a caller passes null
                                // for the closed text.
                                CurrentDayOpeningHours = todayClosedText ?? "";
                            }
                        }
                        else if (string.IsNullOrEmpty(specialHour.MondayEnd) || specialHour.MondayEnd.Length < 3)
                        {
                            // A special entry whose end value is empty or shorter than three
                            // characters marks the day closed, so "-" closes while "18:00" keeps
                            // it open until 18:00.
                            CurrentDayOpeningHours = todayClosedText ?? "";
                        }
                        else
                        {
                            CurrentDayOpeningHours = openTillText + " " + specialHour.MondayEnd + " " + openTillClosingText;
                        }
                        break;
                    // Tuesday through Sunday repeat the Monday rules, each reading its own day's
                    // regular and special fields.
                    case DayOfWeek.Tuesday:
                        if (specialHour == null)
                        {
                            if (!string.IsNullOrEmpty(OpeningDays.Tuesdays.End))
                            {
                                CurrentDayOpeningHours = openTillText + " " + OpeningDays.Tuesdays.End + " " + openTillClosingText;
                            }
                            else
                            {
                                CurrentDayOpeningHours = todayClosedText ?? "";
                            }
                        }
                        else if (string.IsNullOrEmpty(specialHour.TuesdayEnd) || specialHour.TuesdayEnd.Length < 3)
                        {
                            CurrentDayOpeningHours = todayClosedText ?? "";
                        }
                        else
                        {
                            CurrentDayOpeningHours = openTillText + " " + specialHour.TuesdayEnd + " " + openTillClosingText;
                        }
                        break;
                    case DayOfWeek.Wednesday:
                        if (specialHour == null)
                        {
                            if (!string.IsNullOrEmpty(OpeningDays.Wednesdays.End))
                            {
                                CurrentDayOpeningHours = openTillText + " " + OpeningDays.Wednesdays.End + " " + openTillClosingText;
                            }
                            else
                            {
                                CurrentDayOpeningHours = todayClosedText ?? "";
                            }
                        }
                        else if (string.IsNullOrEmpty(specialHour.WednesdayEnd) || specialHour.WednesdayEnd.Length < 3)
                        {
                            CurrentDayOpeningHours = todayClosedText ?? "";
                        }
                        else
                        {
                            CurrentDayOpeningHours = openTillText + " " + specialHour.WednesdayEnd + " " + openTillClosingText;
                        }
                        break;
                    case DayOfWeek.Thursday:
                        if (specialHour == null)
                        {
                            if (!string.IsNullOrEmpty(OpeningDays.Thursdays.End))
                            {
                                CurrentDayOpeningHours = openTillText + " " + OpeningDays.Thursdays.End + " " + openTillClosingText;
                            }
                            else
                            {
                                CurrentDayOpeningHours = todayClosedText ?? "";
                            }
                        }
                        else if (string.IsNullOrEmpty(specialHour.ThursdayEnd) || specialHour.ThursdayEnd.Length < 3)
                        {
                            CurrentDayOpeningHours = todayClosedText ?? "";
                        }
                        else
                        {
                            CurrentDayOpeningHours = openTillText + " " + specialHour.ThursdayEnd + " " + openTillClosingText;
                        }
                        break;
                    case DayOfWeek.Friday:
                        if (specialHour == null)
                        {
                            if (!string.IsNullOrEmpty(OpeningDays.Fridays.End))
                            {
                                CurrentDayOpeningHours = openTillText + " " + OpeningDays.Fridays.End + " " + openTillClosingText;
                            }
                            else
                            {
                                CurrentDayOpeningHours = todayClosedText ?? "";
                            }
                        }
                        else if (string.IsNullOrEmpty(specialHour.FridayEnd) || specialHour.FridayEnd.Length < 3)
                        {
                            CurrentDayOpeningHours = todayClosedText ?? "";
                        }
                        else
                        {
                            CurrentDayOpeningHours = openTillText + " " + specialHour.FridayEnd + " " + openTillClosingText;
                        }
                        break;
                    case DayOfWeek.Saturday:
                        if (specialHour == null)
                        {
                            if (!string.IsNullOrEmpty(OpeningDays.Saturdays.End))
                            {
                                CurrentDayOpeningHours = openTillText + " " + OpeningDays.Saturdays.End + " " + openTillClosingText;
                            }
                            else
                            {
                                CurrentDayOpeningHours = todayClosedText ?? "";
                            }
                        }
                        else if (string.IsNullOrEmpty(specialHour.SaturdayEnd) || specialHour.SaturdayEnd.Length < 3)
                        {
                            CurrentDayOpeningHours = todayClosedText ?? "";
                        }
                        else
                        {
                            CurrentDayOpeningHours = openTillText + " " + specialHour.SaturdayEnd + " " + openTillClosingText;
                        }
                        break;

                    case DayOfWeek.Sunday:
                        if (specialHour == null)
                        {
                            if (!string.IsNullOrEmpty(OpeningDays.Sundays.End))
                            {
                                CurrentDayOpeningHours = openTillText + " " + OpeningDays.Sundays.End + " " + openTillClosingText;
                            }
                            else
                            {
                                CurrentDayOpeningHours = todayClosedText ?? "";
                            }
                        }
                        else if (string.IsNullOrEmpty(specialHour.SundayEnd) || specialHour.SundayEnd.Length < 3)
                        {
                            CurrentDayOpeningHours = todayClosedText ?? "";
                        }
                        else
                        {
                            CurrentDayOpeningHours = openTillText + " " + specialHour.SundayEnd + " " + openTillClosingText;
                        }
                        break;

                    // DayOfWeek has exactly the seven values handled above, so this branch leaves
                    // CurrentDayOpeningHours unchanged.
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                // A null OpeningDays, day entry or special entry field lands here, and
                // CurrentDayOpeningHours keeps its previous value.
                Track.Exception(_tag, ex);
            }
        }
    }
}
