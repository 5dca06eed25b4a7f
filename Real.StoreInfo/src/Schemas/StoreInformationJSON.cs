/*
 * Top-level shape of the store information response: the store details plus lists of departments,
 * services and concessionaires, with a petrol station also present at this level.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Real.StoreInfo.Schemas
{
    public class StoreInformationJSON
    {
        [JsonProperty("store")]
        public StoreDetails Store { get; set; }

        /// <summary>
        /// Kept as raw objects. StoreDetails declares its own single-object departmentOpenings, so
        /// both can be filled.
        /// </summary>
        [JsonProperty("departmentOpenings")]
        public List<object> DepartmentOpenings { get; set; }

        [JsonProperty("announcements")]
        public List<object> Announcements { get; set; }

        [JsonProperty("petrolstation")]
        public Petrolstation Petrolstation { get; set; }

        [JsonProperty("departments")]
        public List<Department> Departments { get; set; }

        [JsonProperty("services")]
        public List<Service> Services { get; set; }

        [JsonProperty("concessionaires")]
        public List<Concessionaire> Concessionaires { get; set; }
    }

}
