/*
 * Provides one lazily created hub that hands out the app's services and holds session state: the
 * chosen store, its catalog, offer lists, ads, culture and geofence regions. Several services are
 * built on first access and cached in fields, while others are forwarded from their own
 * singletons. Setting a non-null MyStore starts storage, feed, store-info and ads loads and
 * publishes a store-changed event. Start launches the services in a fixed order. Connectivity
 * changes keep IsOnline current, and a return from offline with a store selected reloads
 * store-dependent data.
 */
using System;
using EventBus;
using VelvaRia.AdvertisementApi;
using VelvaRia.AdvertisementApi.Models;
using VelvaRia.BarcodeSearch;
using VelvaRia.CouponCenter;
using VelvaRia.FeedApi;
using VelvaRia.Identity;
using VelvaRia.Models;
using VelvaRia.ShoppingList;
using VelvaRia.StoreInfo;
using VelvaRia.StoreInfo.Models;
using VelvaRia.Storage;
using VelvaRia.VersionAppInfo;
using VelvaRia.WeeklyOffers;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Globalization;
using VelvaRia.WeeklyOffers.Models;
using Catalog = VelvaRia.WeeklyOffers.Models.Catalog;
using VelreVel.AppBackend.Model;
using VelvaRia.Events;

namespace VelvaRia
{
    public sealed class Gateway
    {
        /// <summary>
        /// Stays null until the first read of Instance constructs the gateway.
        /// </summary>
        private static Gateway _instance = null;
        private static readonly object syncRoot = new object();
        private static ProductionMode _productionMode;
        private FeedApiService _feedApi;
        private AdsApiService _adsApi;
        private StoreSearch _store;
        private WeeklyOffersService _weeklyOffers;
        private ShoppingListService _shoppingList;
        private VersioningService _versionDetails;

        private Store _myStore;
        private Catalog _currentCatalog;
        private Advertisements _currentOfferAdvertisements;
        private Advertisements _currentPaybackAdvertisements;
        List<Product> _allOffersProducts;
        List<WeeklyOffers.Models.Category> _allOffersCategories;
        private VersionInfo _versionInfoDetails;
        private CultureInfo _currentCulture;
        private bool _offersRequireRefresh;
        private List<GeofenceRegion> _currentGeofenceRegions;

        public static Gateway Instance
        {
            get
            {
                // Check and creation happen under one lock, so concurrent first reads get the same
                // gateway. The field is returned outside the lock once it is set.
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new Gateway();
                }
                return _instance;
            }
        }

        public static ProductionMode ProductionMode
        {
            get => _productionMode;
            set
            {
                if(_productionMode != value)
                {
                    _productionMode = value;

                }
            }
        }

        public Identity.IdentityService Identity => IdentityService.Instance;
        public StorageService Storage => StorageService.Instance;
        public AppUserService AppUser => AppUserService.Instance;

        /// <summary>
        /// Built on the first read and reused for every later read.
        /// </summary>
        public FeedApiService FeedApi
        {
            get
            {
                if (_feedApi == null)
                    return _feedApi = new FeedApiService();
                else
                    return _feedApi;
            }
        }

        public AdsApiService AdsApi
        {
            get
            {
                if (_adsApi == null)
                    return _adsApi = new AdsApiService();
                else
                    return _adsApi;
            }
        }

        public StoreSearch Store 
        {
            get 
            {
                return _store ?? (new StoreSearch());
            }
        }

        public StoreUpdateService StoreUpdate
        {
            get
            {
                return StoreUpdateService.Instance;
            }
        }


        public WeeklyOffersService WeeklyOffers
        {
            get
            {
                // Assigns and returns in one expression, so the service built on the first read is
                // cached.
                return _weeklyOffers ?? (_weeklyOffers = new WeeklyOffersService());
            }
        }

        /// <summary>
        /// The setter lets a caller replace the service. Assigning null makes the next read build a
        /// fresh one.
        /// </summary>
        public ShoppingListService ShoppingList 
        {
            get
            {
                if (_shoppingList == null)
                    _shoppingList = new ShoppingListService();
                return _shoppingList;
            }
            set
            {
                _shoppingList = value;
            }
        }

        /// <summary>
        /// Follows the same lazy pattern as ShoppingList. Start calls Start on whatever instance
        /// this returns.
        /// </summary>
        public VersioningService VersionDetails 
        {
            get
            {
                if (_versionDetails == null)
                    _versionDetails = new VersioningService();

                return _versionDetails;
            }
            set
            {
                _versionDetails = value;
            }
        }

        public bool IsOnline { get; set; }
        public bool IsFaceIdEnabled { get; set; }

        /// <summary>
        /// Assigning null only clears the store, with no loads and no event. Every non-null
        /// assignment, even of the same store again, reruns all loads below and republishes the
        /// event.
        /// </summary>
        public Store MyStore
        {
            get { return _myStore; }
            set
            {
                _myStore = value;

                if (_myStore != null)
                {
                    // The loads go through Instance and start in this order: catalog, categories,
                    // feed, store information, ads. The change event is published after all of
                    // them are started.
                    Instance.Storage.GetCurrentCatalog();
                    Instance.Storage.GetAllOffersCategories();
                    Instance.FeedApi.GetFeed();
                    Instance.Store.GetStoreInformations();
                    Instance.AdsApi.GetAds();
                    MessageBus.Instance.Publish(new MyStoreChangedEvent(_myStore, true));
                    // Logs the new store's Bkz and LocationLabel. MyStore here returns the value
                    // just assigned.
                    Track.Event("Gateway.MyStore", "Store changed: " + MyStore.Bkz + " - " + MyStore.LocationLabel);
                }
            }
        }

        public StoreInformation MyStoreInfo { get; set; }

        public Catalog CurrentCatalog
		{
            get => _currentCatalog;
            set => _currentCatalog = value;
		}

        public Advertisements CurrentOfferAdvertisements
		{
            get => _currentOfferAdvertisements;
            set => _currentOfferAdvertisements = value;
         }

        public Advertisements CurrentPaybackAdvertisements 
        {
            get => _currentPaybackAdvertisements;
            set => _currentPaybackAdvertisements = value;
        }

        public List<Product> AllOffersProducts 
        {
            get
            {
                return _allOffersProducts;
            }
            set
            {
                _allOffersProducts = value;
            }
        }

        public List<WeeklyOffers.Models.Category> AllOffersCategories 
        {
            get
            {
                return _allOffersCategories;
            }
            set
            {
                _allOffersCategories = value;
            }
        }

        public VersionInfo VersionInfoDetails 
        {
            get
            {
                return _versionInfoDetails;
            }
            set
            {
                _versionInfoDetails = value;
            }
        }

        public BarcodeSearchService BarcodeSearch => BarcodeSearchService.Instance;
        public CouponCenterService CouponCenter => CouponCenterService.Instance;

        public CultureInfo CurrentCulture
        {
            get
            {
                return _currentCulture;
            }
            set
            {
                _currentCulture = value;
            }
        }

        /// <summary>
        /// Only stored and returned here. Nothing in this class sets it or reacts to it.
        /// </summary>
        public bool OffersRequireRefresh
        {
            get
            {
                return _offersRequireRefresh;
            }
            set
            {
                _offersRequireRefresh = value;
            }
        }

        public List<GeofenceRegion> CurrentGeofenceRegions
        {
            get
            {
                return _currentGeofenceRegions;
            }
            set
            {
                _currentGeofenceRegions = value;
            }
        }

        /// <summary>
        /// Subscribes first, then seeds IsOnline as true before calling the handler once. With
        /// IsOnline already true, this first call never takes the recovery branch. It only sets
        /// IsOnline false when there is no internet at startup.
        /// </summary>
        private Gateway()
        {
            string tag = $"{this}.ctor";

            try
            {
                Connectivity.ConnectivityChanged += OnConnectivityChanged;

                IsOnline = true;
                OnConnectivityChanged(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Services start in the listed order inside one try. If one throws, the ones after it are
        /// skipped and the exception is logged.
        /// </summary>
        public void Start()
        {
            string tag = $"{this}.Start";

            try
            {
                WeeklyOffers.Start();
                Identity.Start();

                ShoppingList.Start();
                Storage.Start();
                CouponCenter.Start();
                VersionDetails.Start();
                
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Runs both for connectivity events and once from the constructor.
        /// </summary>
        public void OnConnectivityChanged(object sender, EventArgs e)
        {
            string tag = $"{this}.OnConnectivityChanged";
            try
            {
                // Any access level other than Internet, such as local-only, counts as offline.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    IsOnline = false;
                }
                else
                {
                    // Recovery runs only on an offline-to-online transition with a store chosen.
                    // For example, IsOnline false plus MyStore set reloads the catalog, then feed,
                    // then sets IsOnline true. A repeated Internet event finds IsOnline true and
                    // does nothing.
                    if (!IsOnline && MyStore != null)
                    {
                        Track.Info(tag, "Offline Recovery");

                        WeeklyOffers.StoreCatalogInstance.GetStoreCatalog(MyStore.Bkz);

                        // Category download is skipped until a culture has been set.
                        if (CurrentCulture != null)
                        {
                            WeeklyOffers.DownloadAllOfferCategories();
                        }

                        FeedApi.GetFeed();
                    }

                    // Set after recovery, so an exception during recovery leaves IsOnline false
                    // and the next Internet event retries.
                    IsOnline = true;
                }
            }
            catch(Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
        
    }
}
