/*
 * Plain property bags for an older store information payload, bound by property name because no
 * JsonProperty attributes are used. RootObject ties together a Store, its petrol station with a
 * list of Fuel entries, departments and services.
 */
using System.Collections.Generic;

namespace Real.StoreInfo.Schemas.old
{
	public class Fuel
	{
		public string name { get; set; }
		public int timestamp { get; set; }
		public string value { get; set; }
	}

	public class Petrolstation2
	{
		public string id { get; set; }
		public string street { get; set; }
		public string city { get; set; }
		public string postcode { get; set; }
		public List<Fuel> fuel { get; set; }
	}

	public class Department
	{
		public string imageTopLevel { get; set; }
		public string headline { get; set; }
		public string description { get; set; }
	}

	public class Service
	{
		public string image { get; set; }
		public string serviceImage { get; set; }
		public string name { get; set; }
		public string serviceTextDesktop { get; set; }
	}

	public class RootObject
	{
		public Store store { get; set; }
		/// <summary>
		/// Typed as object so any element shape is accepted without a dedicated class.
		/// </summary>
		public List<object> departmentOpenings { get; set; }
		public List<object> announcements { get; set; }
		public Petrolstation2 petrolstation { get; set; }
		public List<Department> departments { get; set; }
		public List<Service> services { get; set; }
	}
}
