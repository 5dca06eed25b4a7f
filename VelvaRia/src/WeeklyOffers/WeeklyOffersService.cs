/*
 * Keeps the chosen store's catalogs, offers and offer categories current in the shared gateway and
 * its storage, driven by message-bus events and service callbacks attached in Start. A store
 * change requests the store catalog. Each reply is turned into library CatalogModels with per-page
 * image URLs and set on the catalog service. The class then raises CatalogDataReady, whose handler
 * here makes the first store catalog current, saves it and announces it. Catalogs and offers
 * loaded from earlier runs are checked against the chosen store and the date range, and stale data
 * is deleted and fetched again. _notifyDashboard couples OnCurrentCatalogLoaded to the next
 * store-catalog reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VelreVel.AppBackend;
using VelreVel.AppBackend.Api;
using VelvaRia.WeeklyOffers.Models;
using QualaLia;
using QualaLia.Models;
using VelvaRia.Events;
using EventBus;
using EventBus.Interfaces;

namespace VelvaRia.WeeklyOffers
{
    public class WeeklyOffersService
    {
        #region Subscriptions
        private ISubscription<CurrentCatalogLoadedEvent> CurrentCatalogLoadedSub;
        private ISubscription<AllOffersCategoriesLoadedEvent> AllOffersCategoriesSub;
        private ISubscription<AllOffersLoadedEvent> AllOffersLoadedSub;
        private ISubscription<MyStoreChangedEvent> StoreChangedSub;
        #endregion
        /// <summary>
        /// Rebuilt from scratch by OnStoreCatalogReceived on every reply, then handed to the
        /// catalog service.
        /// </summary>
        private List<QualaLia.Models.CatalogModel> Catalogs;
        /// <summary>
        /// These three properties read each service's shared instance on every access; nothing is
        /// cached in this class.
        /// </summary>
        public StoreCatalogService StoreCatalogInstance => StoreCatalogService.Instance;
        public CatalogService CatalogInstance => CatalogService.Instance;
        public OffersService OffersInstance => OffersService.Instance;
        /// <summary>
        /// When true, the next store-catalog reply is announced to the dashboard.
        /// OnCurrentCatalogLoaded clears it for a refetch it starts itself. OnStoreCatalogReceived
        /// sets it back to true after skipping exactly one announcement.
        /// </summary>
        bool _notifyDashboard;

        public WeeklyOffersService()
        {
            _notifyDashboard = true;
        }
        /// <summary>
        /// Nothing is received until this runs. A second call attaches the two service event
        /// handlers again, so each of those events would then be handled twice.
        /// </summary>
        public void Start()
        {
            var tag = $"{this}.Start";
            try
            {
                SubscribeEvents();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void SubscribeEvents()
        {
            var tag = $"{this}.SubscribeEvents";
            try
            {
                AllOffersLoadedSub = MessageBus.Instance.Subscribe<AllOffersLoadedEvent>(OnAllOffersLoaded);
                CurrentCatalogLoadedSub = MessageBus.Instance.Subscribe<CurrentCatalogLoadedEvent>(OnCurrentCatalogLoaded);
                StoreChangedSub = MessageBus.Instance.Subscribe<MyStoreChangedEvent>(OnStoreChanged);
                CatalogInstance.CatalogDataReady += OnCatalogDataReady;
                StoreCatalogInstance.StoreCatalogReceived += OnStoreCatalogReceived;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Returns true only when the catalog is non-null and the local time from DateTime.Now lies
        /// within ValidFromDate to ValidUntilDate, both ends inclusive. Example: a catalog valid
        /// from day 1 to day 7 gives false on day 8. If the check throws, the exception is logged
        /// and the method falls through to true.
        /// </summary>
        private bool CurrentCatalogIsValid(Catalog catalog)
        {
            var tag = $"{this}.CurrentCatalogIsValid";
            try
            {
                if ((catalog == null) || (DateTime.Now < catalog.ValidFromDate || DateTime.Now > catalog.ValidUntilDate))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return true;
        }

        /// <summary>
        /// Compares the two Bkz values with string Equals, which is ordinal, so letter case must
        /// match. A null catalog gives false. A null catalog Bkz or a null store throws instead, is
        /// logged, and the method falls through to true.
        /// </summary>
        private bool CurrentCatalogIsFromMyStore(Catalog catalog, StoreInfo.Models.Store myStore)
        {
            var tag = $"{this}.CurrentCatalogIsFromMyStore";
            try
            {
                if ((catalog == null) || !(catalog.Bkz.Equals(myStore.Bkz)))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return true;
        }
        private void OnStoreChanged(MyStoreChangedEvent e)
        {
            var tag = $"{this}.OnStoreChanged";
            try
            {
                // The fetch runs on a thread-pool task that is not awaited, so exceptions inside
                // it do not reach this catch. MyStore.Bkz is read when the task runs, not when the
                // event arrived. The flag is left untouched, so the reply is announced to the
                // dashboard.
                Task.Run(() => StoreCatalogInstance.GetStoreCatalog(Gateway.Instance.MyStore.Bkz));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnCurrentCatalogLoaded(CurrentCatalogLoadedEvent e)
        {
            var tag = $"{this}.OnCurrentCatalogLoaded";
            try
            {
                Catalog catalog = e.Catalog;
                // With no store chosen yet, the loaded catalog is kept unchanged.
                if (Gateway.Instance.MyStore != null)
                {
                    // An out-of-date catalog, or one from another store, is deleted from storage
                    // and requested again, here called directly rather than through Task.Run.
                    // Clearing the flag first keeps that one reply from publishing
                    // StoreCatalogReceivedEvent.
                    if (!CurrentCatalogIsValid(catalog) || !CurrentCatalogIsFromMyStore(catalog, Gateway.Instance.MyStore))
                    {
                        Gateway.Instance.Storage.DeleteCurrentCatalog();
                        _notifyDashboard = false;
                        StoreCatalogInstance.GetStoreCatalog(Gateway.Instance.MyStore.Bkz);
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Because the method is async void, the message bus cannot await it or see its exceptions.
        /// Failures in the awaited download are handled only by the try block inside.
        /// </summary>
        private async void OnAllOffersLoaded(AllOffersLoadedEvent e)
        {
            var tag = $"{this}.OnAllOffersLoaded";
            try
            {
                if (Gateway.Instance.MyStore != null)
                {
                    // Offers are fetched again when none are loaded or when Gateway.CurrentCatalog
                    // belongs to another store. The event's own contents are not consulted.
                    if (Gateway.Instance.AllOffersProducts == null || !CurrentCatalogIsFromMyStore(Gateway.Instance.CurrentCatalog, Gateway.Instance.MyStore))
                    {
                        // Stored offers are deleted before the download starts, so a failed
                        // download leaves no saved offers.
                        Gateway.Instance.Storage.DeleteAllOffers();
                        await DownloadAllOffers();
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Fetches all offers for the chosen store and saves them to storage; it neither sets a
        /// gateway property nor publishes an event. The result is true on every path, including
        /// after a logged failure, so it cannot signal errors to the caller.
        /// </summary>
        private async Task<bool> DownloadAllOffers()
        {
            var tag = $"{this}.DownloadAllOffers";
            try
            {
                Track.Info(tag, "Downloading all offers");
                // English keeps the full culture name (en-GB stays en-GB), while any other
                // language is sent as its two-letter code (de-DE becomes de).
                var culture = "";
                if (Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("en"))
                {
                    culture = Gateway.Instance.CurrentCulture.Name;
                }
                else
                {
                    culture = Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName;
                }

                var allOffers = new List<Product>();

                var allOffersResponse = await OffersApi.Instance.GetOffers(Gateway.Instance.MyStore.Bkz, 1, culture);
                // A null response or a null Result throws here. The exception is logged and
                // nothing is saved.
                foreach (var item in allOffersResponse.Result.Angebote)
                {
                    allOffers.Add(new Product(item));
                }
                Gateway.Instance.Storage.SaveAllOffers(allOffers);

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return true;
        }

        /// <summary>
        /// Loads one category's offers for the chosen store and returns them to the caller without
        /// storing or publishing them. The result is null, not an empty list, when any step throws,
        /// for example when no store is chosen.
        /// </summary>
        public async Task<List<Product>> DownloadSingleCategoryProducts(string categoryId)
        {
            var tag = $"{this}.DownloadSingleCategoryProducts";
            try
            {
                // Uses the same language choice as DownloadAllOffers.
                var culture = "";
                if (Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("en"))
                {
                    culture = Gateway.Instance.CurrentCulture.Name;
                }
                else
                {
                    culture = Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName;
                }

                var allOffers = new List<Product>();

                var allOffersResponse = await OffersApi.Instance.GetOffersByCategory(categoryId,Gateway.Instance.MyStore.Bkz, culture);
                foreach (var item in allOffersResponse.Result.Angebote)
                {
                    allOffers.Add(new Product(item));
                }
                return allOffers;

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Combines two category types into one list in request order: Food first, then
        /// NonFood.
        /// </summary>
        public async Task<bool> DownloadAllOfferCategories()
        {
            // Stores the combined list on the gateway, saves it and announces it, then returns
            // true; the result is true even after a logged failure.
            var tag = $"{this}.DownloadAllOfferCategories";
            try
            {
                Track.Info(tag, "Downloading all offer categories");
                var langCode = "";
                if (Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("en"))
                {
                    langCode = Gateway.Instance.CurrentCulture.Name;
                }
                else
                {
                    langCode = Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName;
                }
                var allCategories = new List<Category>();
                var allCategResponse = await OffersApi.Instance.GetCategories(
                    QualaLia.Schemas.Offers.Categories.OfferCategoryType.Food,
                    Gateway.Instance.MyStore.Bkz,
                    langCode);
                // A response counts only when it is non-null and its Stat equals "ok" in any
                // letter case. A skipped Food response does not stop the NonFood request, so the
                // list can end up holding one type or none. A null Stat throws, which skips
                // everything after it.
                if (allCategResponse != null && allCategResponse.Stat.ToLower().Equals("ok"))
                {
                    foreach (var item in allCategResponse.Result.Kategorien)
                    {
                        allCategories.Add(new Category(item));
                    }
                }

                allCategResponse = await OffersApi.Instance.GetCategories(
                    QualaLia.Schemas.Offers.Categories.OfferCategoryType.NonFood,
                    Gateway.Instance.MyStore.Bkz,
                    langCode);
                if (allCategResponse != null && allCategResponse.Stat.ToLower().Equals("ok"))
                {
                    foreach (var item in allCategResponse.Result.Kategorien)
                    {
                        allCategories.Add(new Category(item));
                    }
                }

                // Even an empty list is stored, saved and announced, so a run where both requests
                // are rejected replaces earlier categories with none.
                Gateway.Instance.AllOffersCategories = allCategories;
                Gateway.Instance.Storage.SaveAllOffersCategories(allCategories);
                MessageBus.Instance.Publish(new AllOffersCategoriesLoadedEvent(allCategories, false));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return true;
        }

        /// <summary>
        /// OnStoreCatalogReceived raises this after filling CatalogInstance.Catalogs. The first
        /// catalog of kind StoreCatalog becomes current. If none has that kind, FirstOrDefault
        /// gives null and the Catalog constructor throws; the exception is logged and the previous
        /// current catalog stays in place.
        /// </summary>
        private void OnCatalogDataReady(object sender, EventArgs e)
        {
            var tag = $"{this}.OnCatalogDataReady";
            try
            {
                var catalogs = CatalogInstance.Catalogs;
                if (catalogs != null && catalogs.Any())
                {
                    var current = new Catalog(catalogs.Where(x => x.Kind == QualaLia.Models.CatalogType.StoreCatalog).FirstOrDefault());

                    Gateway.Instance.CurrentCatalog = current;
                    // The catalog is set in memory and saved before the downloaded event is
                    // published, so subscribers find it in both places.
                    Gateway.Instance.Storage.SaveCurrentCatalog(current);

                    MessageBus.Instance.Publish(new CurrentCatalogDownloadedEvent(true));
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
        /// <summary>
        /// The dashboard notice is published or suppressed before the catalog is checked. A reply
        /// with a null catalog therefore still uses up the single skipped notice. Example:
        /// OnCurrentCatalogLoaded clears the flag, the next reply publishes nothing and resets the
        /// flag, and the reply after that publishes again.
        /// </summary>
        private void OnStoreCatalogReceived(object sender, EventArgs e)
        {
            var tag = $"{this}.OnStoreCatalogReceived";
            try
            {
                if (_notifyDashboard)
                {
                    MessageBus.Instance.Publish(new StoreCatalogReceivedEvent(false));
                }
                else
                {
                    _notifyDashboard = true;
                }

                if (StoreCatalogInstance.Catalog != null)
                {
                    // Flyers go in before special catalogs, each group in its source order.
                    // Entries whose conversion returns null are left out.
                    Catalogs = new List<CatalogModel>();
                    if (StoreCatalogService.Instance.Catalog.Flyers != null && StoreCatalogService.Instance.Catalog.Flyers.Count > 0)
                    {
                        foreach (var catalog in StoreCatalogService.Instance.Catalog.Flyers)
                        {
                            var flyerCatalog = GetCatalog(catalog);
                            if (flyerCatalog != null)
                            {
                                Catalogs.Add(flyerCatalog);
                            }
                        }
                    }
                    if (StoreCatalogService.Instance.Catalog.SpecialCatalogs != null && StoreCatalogService.Instance.Catalog.SpecialCatalogs.Count > 0)
                    {
                        foreach (var catalog in StoreCatalogService.Instance.Catalog.SpecialCatalogs)
                        {
                            var specialCatalog = GetCatalog(catalog);
                            if (specialCatalog != null)
                            {
                                Catalogs.Add(specialCatalog);
                            }
                        }
                    }

                    CatalogInstance.Catalogs = Catalogs;

                    // Invoking the delegate directly runs OnCatalogDataReady, and any other
                    // attached handler, synchronously on this thread before this method returns.
                    CatalogInstance.CatalogDataReady?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Turns a flyer into a library CatalogModel of kind StoreCatalog, with one page entry per
        /// page and an empty product list on each. It returns null if any step throws, for example
        /// when ImagesBaseURL is null.
        /// </summary>
        private CatalogModel GetCatalog(QualaLia.Schemas.Catalog.Flyer catalog)
        {
            var tag = $"{this}.GetCatalog(Flyer)";
            try
            {
                var current = new CatalogModel
                {
                    Bkz = catalog.Bkz,
                    DisplayFromDate = catalog.DisplayFromDate,
                    DisplayUntilDate = catalog.DisplayUntilDate,
                    Kind = QualaLia.Models.CatalogType.StoreCatalog,
                    Group = catalog.Group,
                    Height = catalog.Height,
                    ImageIntroURL = catalog.ImageIntroURL,
                    Name = catalog.Name,
                    NumberOfPages = catalog.Pages,
                    Pages = new List<QualaLia.Models.PageModel>(),
                    Pdf = catalog.Pdf,
                    Size = catalog.Size,
                    Url = catalog.Url,
                    ValidFromDate = catalog.ValidFromDate,
                    ValidUntilDate = catalog.ValidUntilDate,
                    WebUrl = catalog.WebUrl,
                    Week = catalog.Week,
                    Width = catalog.Width
                };

                // in case usage of old http cleartext changed to https connection
                if (catalog.ImagesBaseURL.StartsWith("http://"))
                {
                    catalog.ImagesBaseURL = catalog.ImagesBaseURL.Replace("http://", "https://");
                }

                var numberOfPages = catalog.Pages;

                // File indices start at 0 while PageNumber starts at 1. With base B, prefix P and
                // postfix S, the third page (i = 2) gets URL B+P+2+S and PageNumber 3. A page
                // count of zero or less produces no pages.
                for (int i = 0; i < numberOfPages; i++)
                {
                    var pageImageUrl = new StringBuilder();
                    pageImageUrl
                        .Append(catalog.ImagesBaseURL)
                        .Append(catalog.ImagesFilePreFix)
                        .Append(i)
                        .Append(catalog.ImagesFilePostFix);

                    var page = new QualaLia.Models.PageModel
                    {
                        ImageUrl = pageImageUrl.ToString(),
                        PageNumber = i + 1,
                        Products = new List<QualaLia.Schemas.Offers.Angebote>()
                    };
                    current.Pages.Add(page);
                }

                return current;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        /// <summary>
        /// Performs the same conversion as the flyer overload except that Kind is SpecialCatalog.
        /// Both overloads need matching changes to keep URLs and page numbering alike.
        /// </summary>
        private CatalogModel GetCatalog(QualaLia.Schemas.Catalog.SpecialCatalog catalog)
        {
            var tag = $"{this}.GetCatalog(SpecialCatalog)";
            try
            {
                var current = new CatalogModel
                {
                    Bkz = catalog.Bkz,
                    DisplayFromDate = catalog.DisplayFromDate,
                    DisplayUntilDate = catalog.DisplayUntilDate,
                    Kind = QualaLia.Models.CatalogType.SpecialCatalog,
                    Group = catalog.Group,
                    Height = catalog.Height,
                    ImageIntroURL = catalog.ImageIntroURL,
                    Name = catalog.Name,
                    NumberOfPages = catalog.Pages,
                    Pages = new List<QualaLia.Models.PageModel>(),
                    Pdf = catalog.Pdf,
                    Size = catalog.Size,
                    Url = catalog.Url,
                    ValidFromDate = catalog.ValidFromDate,
                    ValidUntilDate = catalog.ValidUntilDate,
                    WebUrl = catalog.WebUrl,
                    Week = catalog.Week,
                    Width = catalog.Width
                };

                // in case usage of old http cleartext changed to https connection
                if (catalog.ImagesBaseURL.StartsWith("http://"))
                {
                    catalog.ImagesBaseURL = catalog.ImagesBaseURL.Replace("http://", "https://");
                }

                var numberOfPages = catalog.Pages;

                // Uses the same 0-based file index and 1-based PageNumber as the flyer overload.
                for (int i = 0; i < numberOfPages; i++)
                {
                    var pageImageUrl = new StringBuilder();
                    pageImageUrl
                        .Append(catalog.ImagesBaseURL)
                        .Append(catalog.ImagesFilePreFix)
                        .Append(i)
                        .Append(catalog.ImagesFilePostFix);

                    var page = new QualaLia.Models.PageModel
                    {
                        ImageUrl = pageImageUrl.ToString(),
                        PageNumber = i + 1,
                        Products = new List<QualaLia.Schemas.Offers.Angebote>()
                    };
                    current.Pages.Add(page);
                }

                return current;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }
    }
}
