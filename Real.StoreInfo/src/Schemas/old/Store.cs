/*
 * Older store model with contact details, manager fields, location, per-weekday opening strings,
 * and nested petrol station, SEO, special opening and supplier objects; properties bind by name
 * because no mapping attributes are present.
 */
namespace Real.StoreInfo.Schemas.old
{
	public class Store
	{
		public string alternateTitle { get; set; }
		public string bakeryClosingTime { get; set; }
		/// <summary>
		/// Unlike in the search Store and GetStore, bkz and mmsBkz are integers here, so they must
		/// be converted to strings before being reused with those APIs.
		/// </summary>
		public int bkz { get; set; }
		public int bkzWe { get; set; }
		public string cacheHash { get; set; }
		/// <summary>
		/// Typed as object, so its content is whatever the deserializer produces, with no
		/// compile-time shape.
		/// </summary>
		public object center { get; set; }
		public string city { get; set; }
		public string cityEncoded { get; set; }
		public object departmentOpenings { get; set; }
		public string dialingCode { get; set; }
		public bool doesGfExists { get; set; }
		public bool driveStore { get; set; }
		public string facebookUrl { get; set; }
		public string fax { get; set; }
		public string fishClosingTime { get; set; }
		/// <summary>
		/// Each weekday has a start and end string, declared in alphabetical rather than weekday
		/// order, which is irrelevant to binding.
		/// </summary>
		public string fridayEnd { get; set; }
		public string fridayStart { get; set; }
		public string gfFirstname { get; set; }
		public string gfLastname { get; set; }
		public GfPossibleSalutations gfPossibleSalutations { get; set; }
		public string gfSalutation { get; set; }
		public string gfSignaturePath { get; set; }
		public string gfTitle { get; set; }
		public string gmbh { get; set; }
		public string googleParams { get; set; }
		public string imageCompletePath { get; set; }
		public bool isBigBangStore { get; set; }
		/// <summary>
		/// Coordinates are doubles here, unlike the string coordinates in the search schema, so
		/// they can go straight to GetStoresNearby.
		/// </summary>
		public double latitude { get; set; }
		public string leadingStoreName { get; set; }
		public string longStoreTitle { get; set; }
		public double longitude { get; set; }
		public string mapImage { get; set; }
		public string mapImagePath { get; set; }
		public bool marketHallStore { get; set; }
		public string meatClosingTime { get; set; }
		public int mmsBkz { get; set; }
		public string mondayEnd { get; set; }
		public string mondayStart { get; set; }
		public Petrolstation petrolstation { get; set; }
		public string phone { get; set; }
		public int pid { get; set; }
		public string pressReleaseUrl { get; set; }
		public int regionRegional { get; set; }
		public bool removeGfImage { get; set; }
		public string saturdayEnd { get; set; }
		public string saturdayStart { get; set; }
		public SeoInformation seoInformation { get; set; }
		public string seoName { get; set; }
		public string seoUrlRelative { get; set; }
		public SpecialOpening specialOpening { get; set; }
		public int storeGroup { get; set; }
		public string storeImage { get; set; }
		public string storeImagePath { get; set; }
		public string storeLogo { get; set; }
		public string storeName { get; set; }
		public string storeNameWithBkz { get; set; }
		public StoreSupplier storeSupplier { get; set; }
		public string storeType { get; set; }
		public string street { get; set; }
		public string streetEncoded { get; set; }
		public string streetName { get; set; }
		public string streetNumber { get; set; }
		public string sundayEnd { get; set; }
		public string sundayStart { get; set; }
		public string thursdayEnd { get; set; }
		public string thursdayStart { get; set; }
		public string trailingStoreName { get; set; }
		public string tuesdayEnd { get; set; }
		public string tuesdayStart { get; set; }
		public int uid { get; set; }
		public string wednesdayEnd { get; set; }
		public string wednesdayStart { get; set; }
		/// <summary>
		/// Street and zip code appear both plain and as Encoded variants; both are stored as
		/// delivered, and neither is derived from the other.
		/// </summary>
		public string zipCode { get; set; }
		public string zipCodeEncoded { get; set; }
	}


}
