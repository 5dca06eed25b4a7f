/*
 * Holds the base URLs for the offers and catalog services in one lazily created shared instance.
 * It starts from built-in defaults, which OverrideConfig can replace at any time afterwards.
 */
namespace QualaLia
{
    public class CatalogConfig
    {
        #region Singleton
        private static object _syncroot = new object(); // for Thread Safe Singleton

        private static CatalogConfig _instance;
        public static CatalogConfig Instance {
            get {
                // Only creation happens under the lock, so concurrent first reads still get a
                // single instance, and every later read returns that same object.
                lock (_syncroot) {
                    if (_instance == null) {
                        _instance = new CatalogConfig();
                    }
                }
                return _instance;
            }
        }
        #endregion



        private  string _offersBaseUrl;
        public  string OffersBaseUrl {
            get { return _offersBaseUrl; }
        }

        private string _catalogBaseUrl;
        public string CatalogBaseUrl {
            get { return _catalogBaseUrl; }
        }




        #region Constructor
        private CatalogConfig()
        {
            // load default configs
            _offersBaseUrl = "https://webservices.shop.example";
            _catalogBaseUrl = "https://shared.shop.example";
        }

        /// <summary>
        /// Assigns both values as given, with no checks, and readers see the new values from then
        /// on.
        /// </summary>
        public void OverrideConfig(string offersBaseUrl, string catalogBaseUrl) {
            _offersBaseUrl = offersBaseUrl;
            _catalogBaseUrl = catalogBaseUrl;
        }
        #endregion

    }
}
