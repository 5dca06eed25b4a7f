/*
 * Holds one special opening-hours entry in a JSON-serializable shape: a title, an overall start
 * and end, and a start and end for each weekday. The constructor copies each value unchanged from
 * the search-schema object, so every time stays a string and is never parsed or checked. The
 * snake_case JSON keys come from the attributes, so renaming a property does not change the
 * serialized names.
 */
using System;
using Newtonsoft.Json;

namespace VelvaRia.StoreInfo.Models
{
    /// <summary>
    /// You know, for json serialization....
    /// </summary>
    public class SpecialOpeningHour
  {
    [JsonProperty("title")]
    public string Title
    {
      get;
      set;
    }

    [JsonProperty("starttime")]
    public string Starttime
    {
      get;
      set;
    }

    [JsonProperty("endtime")]
    public string Endtime
    {
      get;
      set;
    }

    /// <summary>
    /// The day properties are declared out of weekday order, while the constructor copies them
    /// Monday to Sunday; each assignment is independent, so the order in which they are copied has
    /// no effect.
    /// </summary>
    [JsonProperty("monday_start")]
    public string MondayStart
    {
      get;
      set;
    }

    [JsonProperty("monday_end")]
    public string MondayEnd
    {
      get;
      set;
    }

    [JsonProperty("sunday_start")]
    public string SundayStart
    {
      get;
      set;
    }

    [JsonProperty("sunday_end")]
    public string SundayEnd
    {
      get;
      set;
    }

    [JsonProperty("wednesday_start")]
    public string WednesdayStart
    {
      get;
      set;
    }

    [JsonProperty("wednesday_end")]
    public string WednesdayEnd
    {
      get;
      set;
    }

    [JsonProperty("thursday_start")]
    public string ThursdayStart
    {
      get;
      set;
    }

    [JsonProperty("thursday_end")]
    public string ThursdayEnd
    {
      get;
      set;
    }

    [JsonProperty("friday_start")]
    public string FridayStart
    {
      get;
      set;
    }

    [JsonProperty("friday_end")]
    public string FridayEnd
    {
      get;
      set;
    }

    [JsonProperty("saturday_start")]
    public string SaturdayStart
    {
      get;
      set;
    }

    [JsonProperty("saturday_end")]
    public string SaturdayEnd
    {
      get;
      set;
    }

    [JsonProperty("tuesday_start")]
    public string TuesdayStart
    {
      get;
      set;
    }

    [JsonProperty("tuesday_end")]
    public string TuesdayEnd
    {
      get;
      set;
    }


    /// <summary>
    /// No check relates Starttime and Endtime to the per-day values, and none requires a start to
    /// come before its end; the object holds whatever the source holds.
    /// </summary>
    public SpecialOpeningHour(Real.StoreInfo.Schemas.Search.SpecialOpeningHour specialOpeningHour)
    {
      string logMsg = $"{this}.ctor";
      try
      {
        //only copy if we have some data...
        if (specialOpeningHour == null) return;
        this.Title = specialOpeningHour.Title;
        this.Starttime = specialOpeningHour.Starttime;
        this.Endtime = specialOpeningHour.Endtime;
        this.MondayStart = specialOpeningHour.MondayStart;
        this.MondayEnd = specialOpeningHour.MondayEnd;
        this.TuesdayStart = specialOpeningHour.TuesdayStart;
        this.TuesdayEnd = specialOpeningHour.TuesdayEnd;
        this.WednesdayStart = specialOpeningHour.WednesdayStart;
        this.WednesdayEnd = specialOpeningHour.WednesdayEnd;
        this.ThursdayStart = specialOpeningHour.ThursdayStart;
        this.ThursdayEnd = specialOpeningHour.ThursdayEnd;
        this.FridayStart = specialOpeningHour.FridayStart;
        this.FridayEnd = specialOpeningHour.FridayEnd;
        this.SaturdayStart = specialOpeningHour.SaturdayStart;
        this.SaturdayEnd = specialOpeningHour.SaturdayEnd;
        this.SundayStart = specialOpeningHour.SundayStart;
        this.SundayEnd = specialOpeningHour.SundayEnd;
      }
      catch (Exception e)
      {
        // The exception is logged and swallowed, so the fields assigned before the failure keep
        // their values and the rest stay null.
        Track.Exception(logMsg, e);
      }
    }

  }
}
