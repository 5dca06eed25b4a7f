/*
 * Holds a week of opening times as seven Day objects, each copied from the search schema, plus a
 * ready-made display string per day. The display strings are built from the copied Day objects, so
 * they can only be filled after all seven days are assigned.
 */
using System;
using Newtonsoft.Json;

namespace VelvaRia.StoreInfo.Models
{
    /// <summary>
    /// You know, for json serialization....
    /// </summary>
  public class OpenDays
  {
    [JsonProperty("mo")]
    public Day Mondays { get; set; }

    /// <summary>
    /// The *String properties carry no JsonProperty attribute, so Newtonsoft serializes them under
    /// their own property names next to the short day keys.
    /// </summary>
    public string MondaysString { get; set; }

    [JsonProperty("di")]
    public Day Tuesdays { get; set; }
    public string TuesdaysString { get; set; }

    [JsonProperty("mi")]
    public Day Wednesdays { get; set; }
    public string WednesdaysString { get; set; }

    [JsonProperty("do")]
    public Day Thursdays { get; set; }
    public string ThursdaysString { get; set; }

    [JsonProperty("fr")]
    public Day Fridays { get; set; }
    public string FridaysString { get; set; }

    [JsonProperty("sa")]
    public Day Saturdays { get; set; }
    public string SaturdaysString { get; set; }

    [JsonProperty("so")]
    public Day Sundays { get; set; }
    public string SundaysString { get; set; }

    public OpenDays(Real.StoreInfo.Schemas.Search.OpenDays openDays)
    {
      string logMsg = $"{this}.ctor";
      try
      {
        //only copy if we have some data...
        if (openDays == null) return;
        // A Day built from null still exists, with null Start and End, so the string steps below
        // never meet a null Day even when the schema leaves out a day.
        this.Mondays = new Day(openDays.Mondays);
        this.Tuesdays = new Day(openDays.Tuesdays);
        this.Wednesdays = new Day(openDays.Wednesdays);
        this.Thursdays = new Day(openDays.Thursdays);
        this.Fridays = new Day(openDays.Fridays);
        this.Saturdays = new Day(openDays.Saturdays);
        this.Sundays = new Day(openDays.Sundays);
        // Null parts format as empty text: Start "08:00" with End "20:00" gives "08:00 - 20:00",
        // while a missing day gives " - ".
        this.MondaysString = $"{Mondays.Start} - {Mondays.End}";
        this.TuesdaysString = $"{Tuesdays.Start} - {Tuesdays.End}";
        this.WednesdaysString = $"{Wednesdays.Start} - {Wednesdays.End}";
        this.ThursdaysString = $"{Thursdays.Start} - {Thursdays.End}";
        this.FridaysString = $"{Fridays.Start} - {Fridays.End}";
        this.SaturdaysString = $"{Saturdays.Start} - {Saturdays.End}";
        this.SundaysString = $"{Sundays.Start} - {Sundays.End}";
      }
      catch (Exception e)
      {
        // A failure partway leaves the later days and their strings null; a null openDays leaves
        // every property null.
        Track.Exception(logMsg, e);
      }
    }

  }
}
