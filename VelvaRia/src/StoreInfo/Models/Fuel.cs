/*
 * Holds one set of fuel values in a JSON-serializable shape, filled by copying every field from a
 * search-schema Fuel object. All values stay strings exactly as received, except Date, which is a
 * DateTime.
 */
using System;
using Newtonsoft.Json;

namespace VelvaRia.StoreInfo.Models
{
    /// <summary>
    /// You know, for json serialization....
    /// </summary>
  public class Fuel
  {
    [JsonProperty("diesel")]
    public string Diesel
    {
      get;
      set;
    }

    [JsonProperty("supere10")]
    public string Supere10
    {
      get;
      set;
    }

    [JsonProperty("supere5")]
    public string Supere5
    {
      get;
      set;
    }

    /// <summary>
    /// The JSON key comes from the attribute string, not the property name, so renaming a property
    /// such as Date or NaturalGas leaves the serialized output unchanged, while editing the
    /// attribute changes it.
    /// </summary>
    [JsonProperty("datum")]
    public DateTime Date { get; set; }

    [JsonProperty("superplus")]
    public string Superplus
    {
      get;
      set;
    }

    [JsonProperty("autogas")]
    public string Autogas
    {
      get;
      set;
    }

    [JsonProperty("erdgas")]
    public string NaturalGas
    {
      get;
      set;
    }

    [JsonProperty("lkwdiesel")]
    public string TruckDiesel
    {
      get;
      set;
    }

    [JsonProperty("premiumdiesel")]
    public string Premiumdiesel
    {
      get;
      set;
    }
    [JsonProperty("adblue")]
    public string Adblue
    {
      get;
      set;
    }

    public Fuel(Real.StoreInfo.Schemas.Search.Fuel fuel)
    {
      string logMsg = $"{this}.ctor";
      try
      {
        //only copy if we have some data...
        if (fuel == null) return;
        this.Diesel = fuel.Diesel;
        this.Supere10 = fuel.Supere10;
        this.Supere5 = fuel.Supere5;
        this.Date = fuel.Date;
        this.Superplus = fuel.Superplus;
        this.Autogas = fuel.Autogas;
        this.NaturalGas = fuel.NaturalGas;
        this.TruckDiesel = fuel.TruckDiesel;
        this.Premiumdiesel = fuel.Premiumdiesel;
        this.Adblue = fuel.Adblue;
      }
      catch (Exception e)
      {
        // The exception is logged and swallowed, so the object keeps whatever fields were copied
        // before the failure.
        Track.Exception(logMsg, e);
      }
    }
  }
}
