namespace Real.StoreInfo
{
    /// <summary>
    /// Process-wide holder of the two service base URLs; every service request reads them at call
    /// time, so an override affects all later requests.
    /// </summary>
    public class StoreConfig
    {
        static object _syncroot = new object();

        private static StoreConfig _instance;
        private string _infoBaseUrl;
        private string _searchBaseUrl;

        public static StoreConfig Instance
        {
            get
            {
                // The lock keeps concurrent first callers from creating two instances; the null
                // check inside it makes creation happen once.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new StoreConfig();
                    }
                }
                return _instance;
            }
        }

        public string InfoBaseUrl
        {
            get 
            {
                return _infoBaseUrl;
            }
        }
        public string SearchBaseUrl
        {
            get
            {
                return _searchBaseUrl;
            }
        }


        /// <summary>
        /// Private constructor with default config values
        /// </summary>
        private StoreConfig()
        {
            _infoBaseUrl = "https://www.store-portal.example";
            _searchBaseUrl = "https://webservices.store-portal.example";
        }

        /// <summary>
        /// Method to Override config values
        /// </summary>
        /// <param name="infoBaseUrl"></param> base url for Info requests
        /// <param name="searchBaseUrl"></param> base url for search requests
        public void OverrideConfig(string infoBaseUrl, string searchBaseUrl)
        {
            // Values are stored without validation; a malformed URL surfaces later when a service
            // builds its REST client.
            _infoBaseUrl = infoBaseUrl;
            _searchBaseUrl = searchBaseUrl;
        }
    }
}
