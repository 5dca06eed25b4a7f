/*
 * Builds the app's list of catalog models for a store code and a calendar week, using the store
 * catalog service and reacting to its completion event. LoadCatalogData subscribes a one-shot
 * handler and then starts the request. OnStoreCatalogReceived unsubscribes and turns each flyer
 * and special catalog into a CatalogModel with one PageModel per page. It stores the results in
 * Catalogs and raises CatalogDataReady. Flyer pages are also filled with offers, fetched page by
 * page from the offers service. Errors are reported to Sentry and not rethrown.
 */
using Sentry;
using QualaLia.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;


namespace QualaLia
{
    public class CatalogService
    {

        #region Singleton
        private static object _syncroot = new object(); // for Thread Safe Singleton

        private static CatalogService _instance;
        public static CatalogService Instance
        {
            get
            {
                // Only creation is guarded; all callers share the returned instance.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new CatalogService();
                    }
                }
                return _instance;
            }
        }
        #endregion






        private System.Globalization.CultureInfo _culture;
        private System.Globalization.Calendar _calendar;
        private System.Globalization.CalendarWeekRule _weekRule;
        private System.DayOfWeek _firstDayOfWeek;
        /// <summary>
        /// The week number at the moment the singleton was built; it is never recomputed, so a
        /// long-running process keeps the week of its first access.
        /// </summary>
        private int _currentWeekOfYear;


        /// <summary>
        /// Raised only after Catalogs has been rebuilt from a received non-null store catalog; it
        /// is not raised when that catalog is null or when processing throws before the call.
        /// </summary>
        public System.EventHandler<System.EventArgs> CatalogDataReady;


        #region Public Properties

        /// <summary>
        /// Keeps the previous list until a new non-null store catalog arrives, then is replaced by
        /// a fresh list.
        /// </summary>
        public List<CatalogModel> Catalogs { get; set; }

        #endregion


        #region Constructor
        private CatalogService()
        {
            // we nee a defined localization
            _culture = new System.Globalization.CultureInfo("de-DE");
            _calendar = _culture.Calendar;
            _weekRule = _culture.DateTimeFormat.CalendarWeekRule;
            _firstDayOfWeek = _culture.DateTimeFormat.FirstDayOfWeek;
            // Derived from the current local time with the fixed culture's own week rule and first
            // weekday, so the result does not depend on the device's locale.
            _currentWeekOfYear = _calendar.GetWeekOfYear(DateTime.Now, _weekRule, _firstDayOfWeek);
        }
        #endregion

        #region Public Methods
        public void LoadCatalogData(string bkz) {
            // Pairs the current year with the week captured at construction, so the overload below
            // takes its current-week path as long as the year has not changed since then.
            LoadCatalogData(bkz, DateTime.Now.Year, _currentWeekOfYear);
        }

        public void LoadCatalogData(string bkz, int year, int weekOfYear) {
            try {
                // Subscribed before the request so the event cannot be missed; a failed or offline
                // request never raises it, so a handler left attached by an earlier call is removed
                // first to keep exactly one.
                StoreCatalogService.Instance.StoreCatalogReceived -= OnStoreCatalogReceived;
                StoreCatalogService.Instance.StoreCatalogReceived += OnStoreCatalogReceived;
                // ask for actual week, or a defined week
                if (year == DateTime.Now.Year && weekOfYear == _currentWeekOfYear) {
                    StoreCatalogService.Instance.GetStoreCatalog(bkz);
                }
                else {
                    StoreCatalogService.Instance.GetStoreCatalogForWeek(bkz, year, weekOfYear);
                }
            }
            catch (System.Exception ex) {
                // Failures while subscribing or starting the request are reported and swallowed,
                // so the caller gets no exception.
                SentrySdk.CaptureException(ex);
            }
        }
        #endregion
        #region private methods
        private void OnStoreCatalogReceived(object sender, EventArgs e) {
            try {
                // Unsubscribing first makes the handler one-shot, so later store catalog events do
                // not rebuild Catalogs until LoadCatalogData is called again.
                StoreCatalogService.Instance.StoreCatalogReceived -= OnStoreCatalogReceived;
                if (StoreCatalogService.Instance.Catalog != null) {
                    // post process the loaded catalog and turn that one into our list of CatalogsModels
                    Catalogs = new List<CatalogModel>();
                    if (StoreCatalogService.Instance.Catalog.Flyers != null &&
                        StoreCatalogService.Instance.Catalog.Flyers.Count > 0) {
                        foreach (var catalog in StoreCatalogService.Instance.Catalog.Flyers) {
                            // get catalog 
                            var taskGetCatalog = GetCatalog(catalog);
                            // Reading Result blocks this handler until all of the flyer's pages
                            // and their offers are built, so flyers are processed one after
                            // another; a null result means that conversion failed and was
                            // reported.
                            if (taskGetCatalog.Result != null) {
                                Catalogs.Add(taskGetCatalog.Result);
                            }
                        }
                    }
                    if (StoreCatalogService.Instance.Catalog.SpecialCatalogs != null &&
                        StoreCatalogService.Instance.Catalog.SpecialCatalogs.Count > 0) {
                        foreach (var catalog in StoreCatalogService.Instance.Catalog.SpecialCatalogs) {
                            // get catalog 
                            var model = GetCatalog(catalog);
                            // The special-catalog overload is synchronous and returns null only
                            // after a reported failure, which leaves that catalog out of the list.
                            if (model != null) {
                                Catalogs.Add(model);
                            }
                        }
                    }
                    // send result to whom ever wants to know!
                    CatalogDataReady?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex) {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Copies the flyer's fields into a store-catalog model, then builds one page for each
        /// count in Pages, each with its image URL and the offers for that page number.
        /// </summary>
        private async Task<CatalogModel> GetCatalog(Schemas.Catalog.Flyer catalog) {
            try {
                CatalogModel model = new CatalogModel() {
                    Bkz = catalog.Bkz,

                    DisplayFromDate = catalog.DisplayFromDate,
                    DisplayUntilDate = catalog.DisplayUntilDate,
                    Kind = CatalogType.StoreCatalog,
                    Group = catalog.Group,
                    Height = catalog.Height,
                    ImageIntroURL = catalog.ImageIntroURL,
                    Name = catalog.Name,
                    NumberOfPages = catalog.Pages,
                    Pages = new List<PageModel>(),
                    Pdf = catalog.Pdf,
                    Size = catalog.Size,
                    Url = catalog.Url,
                    ValidFromDate = catalog.ValidFromDate,
                    ValidUntilDate = catalog.ValidUntilDate,
                    WebUrl = catalog.WebUrl,
                    Week = catalog.Week,
                    Width = catalog.Width
                };
                // Rewrites the URL on the object passed in, and Replace changes every occurrence
                // of the prefix, not only the leading one.
                if (catalog.ImagesBaseURL.StartsWith("http://")) {
                    catalog.ImagesBaseURL = catalog.ImagesBaseURL.Replace("http://", "https://");
                }
                int maxPages = catalog.Pages;
                for (int page = 0; page < maxPages; page++) {
                    StringBuilder sbUrl = new StringBuilder();
                    // Image file indices are zero-based: page index 0 gives base, prefix, "0",
                    // postfix as the URL, while PageNumber is 1.
                    sbUrl.Append(catalog.ImagesBaseURL).Append(catalog.ImagesFilePreFix).Append(page).Append(catalog.ImagesFilePostFix);
                    var catalogPage = new PageModel() {
                        ImageUrl = sbUrl.ToString(),
                        PageNumber = page + 1,
                        Products = new List<Schemas.Offers.Angebote>()
                    };
                    // Offers are requested by one-based page number, one awaited call per page, in
                    // page order.
                    var offers = await OffersService.Instance.GetOffersForPage(catalog.Bkz, page + 1);
                    // A missing response or result leaves that page with an empty product list.
                    if (offers != null && offers.Result != null) {
                        catalogPage.Products.AddRange(offers.Result.Angebote);
                    }
                    model.Pages.Add(catalogPage);
                }
                return model;
            }
            catch (System.Exception ex) {
                // Any failure, including a null ImagesBaseURL hitting StartsWith, is reported and
                // yields null, so pages built so far are dropped.
                SentrySdk.CaptureException(ex);
            }
            return null;
        }
        /// <summary>
        /// Same mapping as for flyers but marked as a special catalog; its pages get empty product
        /// lists, and no offers are fetched.
        /// </summary>
        private CatalogModel GetCatalog(Schemas.Catalog.SpecialCatalog catalog) {
            try {
                CatalogModel model = new CatalogModel() {
                    Bkz = catalog.Bkz,

                    DisplayFromDate = catalog.DisplayFromDate,
                    DisplayUntilDate = catalog.DisplayUntilDate,
                    Kind = CatalogType.SpecialCatalog,
                    Group = catalog.Group,
                    Height = catalog.Height,
                    ImageIntroURL = catalog.ImageIntroURL,
                    Name = catalog.Name,
                    NumberOfPages = catalog.Pages,
                    Pages = new List<PageModel>(),
                    Pdf = catalog.Pdf,
                    Size = catalog.Size,
                    Url = catalog.Url,
                    ValidFromDate = catalog.ValidFromDate,
                    ValidUntilDate = catalog.ValidUntilDate,
                    WebUrl = catalog.WebUrl,
                    Week = catalog.Week,
                    Width = catalog.Width
                };
                if (catalog.ImagesBaseURL.StartsWith("http://")) {
                    catalog.ImagesBaseURL = catalog.ImagesBaseURL.Replace("http://", "https://");
                }
                for (int page = 0; page < catalog.Pages; page++) {
                    StringBuilder sbUrl = new StringBuilder();
                    sbUrl.Append(catalog.ImagesBaseURL).Append(catalog.ImagesFilePreFix).Append(page).Append(catalog.ImagesFilePostFix);
                    var catalogPage = new PageModel() {
                        ImageUrl = sbUrl.ToString(),
                        PageNumber = page + 1,
                        Products = new List<Schemas.Offers.Angebote>()
                    };
                    model.Pages.Add(catalogPage);
                }



                return model;
            }
            catch (System.Exception ex) {
                SentrySdk.CaptureException(ex);
            }
            return null;
        }

        #endregion


    }
}
