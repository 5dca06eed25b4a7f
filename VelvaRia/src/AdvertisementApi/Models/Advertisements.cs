using System.Collections.Generic;
using VelreVel.AppBackend.Model;

namespace VelvaRia.AdvertisementApi.Models
{
    /// <summary>
    /// Wraps the ad list so it can be set on Gateway as a single value.
    /// </summary>
    public class Advertisements
    {
        public List<AdvertisementModel> Items { get; set; }
    }
}
