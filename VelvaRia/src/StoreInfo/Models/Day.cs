using System;
using Newtonsoft.Json;

namespace VelvaRia.StoreInfo.Models
{
    /// <summary>
    /// You know, for json serialization....
    /// </summary>
  public class Day
  {
    [JsonProperty("start")]
    public string Start
    {
      get;
      set;
    }

    [JsonProperty("end")]
    public string End
    {
      get;
      set;
    }

    /// <summary>
    /// A null source leaves Start and End null.
    /// </summary>
    public Day(Real.StoreInfo.Schemas.Search.Day day)
    {
      string logMsg = $"{this}.ctor";
      try
      {
        //only copy if we have some data...
        if (day == null) return;
        this.Start = day.Start;
        this.End = day.End;
      }
      catch (Exception e)
      {
        Track.Exception(logMsg, e);
      }
    }

  }
}
