/*
 * Wraps the title of a type object shared by services and concessionaires.
 */
using Newtonsoft.Json;

namespace Real.StoreInfo.Schemas
{
    public class ServiceType
    {
        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
