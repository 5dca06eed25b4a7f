/*
 * Drives a weekly offers screen: the current catalog's page images, a header, advertisements, a
 * category filter and a product list filled by paged downloads. State is copied from
 * Gateway.Instance into bindable properties, either when OnAppearing runs or when message-bus
 * events arrive; catalog downloads lead into PrepareContent, and category loads lead into the
 * category, ad and filter rebuild. OnAppearing shows the loading dialog. The dialog is hidden by
 * PrepareContent, by going offline, or by LoadOffersForPage once a pending refresh completes.
 * After ResetFilter, AllOffersProducts and CurrentCatalogProducts hold one shared collection, so
 * page downloads append to what the view shows and a category choice replaces its contents. Most
 * methods catch and log their own exceptions through Track instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using EventBus;
using EventBus.Interfaces;
using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Model;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Account.Views;
using DravaVo.Features.Language;
using DravaVo.Features.Push;
using DravaVo.Features.ShoppingList.Views;
using DravaVo.Resources;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.WeeklyOffers;
using VelvaRia.WeeklyOffers.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Category = VelvaRia.WeeklyOffers.Models.Category;

namespace DravaVo.Features.WeeklyOffers.ViewModels
{
    public class WeeklyOffersPageViewModel : ViewModelBase
    {
        #region Subscriptions

        /// <summary>
        /// Subscription handles are kept so handlers can be removed later. Here
        /// AllOffersCategoriesLoadedSub is dropped and re-added around a blocking download, and
        /// StoresReceivedSub removes itself after its first delivery.
        /// </summary>
        ISubscription<CurrentCatalogDownloadedEvent> CurrentCatalogDownloadedSub;
        ISubscription<CatalogPageSelectedEvent> CatalogPageSelectedSub;
        ISubscription<AdsReceivedEvent> AdsReceivedSub;
        ISubscription<AllOffersCategoriesLoadedEvent> AllOffersCategoriesLoadedSub;
        /// <summary>
        /// Unlike the others, this one is not created in SubscribeEvents but only when a
        /// deep-linked store change is confirmed in ReceivedNewStoreBkz.
        /// </summary>
        ISubscription<StoresReceivedEvent> StoresReceivedSub;
        ISubscription<NavigatedEvent> NavigatedEventSub;
        #endregion

        #region Public Variables

        private string _headerLabelText;
        public string HeaderLabelText
        {
            get { return _headerLabelText; }
            set { SetProperty(ref _headerLabelText, value); }
        }

        private bool _pageCountIsVisible;
        public bool PageCountIsVisible
        {
            get { return _pageCountIsVisible; }
            set { SetProperty(ref _pageCountIsVisible, value); }
        }

        private int _currentPagePosition;
        public int CurrentPagePosition
        {
            get { return _currentPagePosition; }
            set
            {
                // The log entry is written on every assignment, including ones that repeat the
                // current value.
                Track.Info("DravaVo.Features.WeeklyOffers.ViewModels.WeeklyOffersPageViewModel.CurrentPagePosition", $"CurrentPagePosition = {value}");
                SetProperty(ref _currentPagePosition, value);
                // The label is the 1-based form of the 0-based carousel position, e.g. position 0
                // shows 1 and position 4 shows 5. It is recomputed even when SetProperty saw no
                // change.
                CurrentPagePositionLabel = _currentPagePosition + 1;
            }
        }

        private Category _selectedCategory;

        public Category SelectedCategory
        {
            get { return _selectedCategory; }
            set { SetProperty(ref _selectedCategory, value); }
        }

        private List<Category> _offersCategories;

        public List<Category> OffersCategories
        {
            get { return _offersCategories; }
            set { SetProperty(ref _offersCategories, value); }
        }

        private ObservableCollection<Product> _allOffersProducts;

        public ObservableCollection<Product> AllOffersProducts
        {
            get { return _allOffersProducts; }
            set { SetProperty(ref _allOffersProducts, value); }
        }

        private int _currentCatalogProductsTreshold;

        /// <summary>
        /// ResetFilter sets this to 2, and the threshold-reached action sets it to -1; nothing else
        /// in this class changes it.
        /// </summary>
        public int CurrentCatalogProductsTreshold
        {
            get { return _currentCatalogProductsTreshold; }
            set { SetProperty(ref _currentCatalogProductsTreshold, value); }
        }

        private int _currentCatalogProductsPage;

        /// <summary>
        /// The offers page last requested. ResetFilter sets 1, and a category selection sets 0,
        /// which LoadOffersForPage treats as nothing to load.
        /// </summary>
        public int CurrentCatalogProductsPage
        {
            get { return _currentCatalogProductsPage; }
            set { SetProperty(ref _currentCatalogProductsPage, value); }
        }

        private bool _isBusy;
        /// <summary>
        /// Read by the threshold-reached action, which ignores the event while this is true.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private bool _isAdsAvailable;
        public bool IsAdsAvailable
        {
            get { return _isAdsAvailable; }
            set { SetProperty(ref _isAdsAvailable, value); }
        }

        private int _currentPagePositionLabel;
        public int CurrentPagePositionLabel
        {
            get { return _currentPagePositionLabel; }
            set { SetProperty(ref _currentPagePositionLabel, value); }
        }

        private double _weeklyCarouselViewHeight;
        /// <summary>
        /// Set once in Initialize from the display width in device-independent units, so the
        /// carousel is as tall as the screen is wide.
        /// </summary>
        public double WeeklyCarouselViewHeight
        {
            get { return _weeklyCarouselViewHeight; ; }
            set { SetProperty(ref _weeklyCarouselViewHeight, value); }
        }


        private Catalog _currentCatalog;
        /// <summary>
        /// PrepareContent compares this catalog's Bkz with Gateway's to decide whether the screen
        /// must be rebuilt for a new catalog.
        /// </summary>
        public Catalog CurrentCatalog
        {
            get { return _currentCatalog; }
            set { SetProperty(ref _currentCatalog, value); }
        }

        private VelvaRia.AdvertisementApi.Models.Advertisements _currentAdvertisements;
        public VelvaRia.AdvertisementApi.Models.Advertisements CurrentAdvertisements
        {
            get { return _currentAdvertisements; }
            set { SetProperty(ref _currentAdvertisements, value); }
        }

        public AdvertisementModel _currentAdvertisement;

        public AdvertisementModel CurrentAdvertisement
        {
            get { return _currentAdvertisement; }
            set { SetProperty(ref _currentAdvertisement, value); }
        }

        private ObservableCollection<Product> _currentCatalogProducts;
        public ObservableCollection<Product> CurrentCatalogProducts
        {
            get { return _currentCatalogProducts; }
            set { SetProperty(ref _currentCatalogProducts, value); }
        }

        private bool _isOnline;
        public bool IsOnline
        {
            get { return _isOnline; }
            set { SetProperty(ref _isOnline, value); }
        }

        private bool _hasLoaded;
        public bool HasLoaded
        {
            get { return _hasLoaded; }
            set { SetProperty(ref _hasLoaded, value); }
        }

        private bool _hasCategories;
        public bool HasCategories
        {
            get { return _hasCategories; }
            set { SetProperty(ref _hasCategories, value); }
        }

        private string _categoryFilterLabelText;
        public string CategoryFilterLabelText
        {
            get { return _categoryFilterLabelText; }
            set { SetProperty(ref _categoryFilterLabelText, value); }
        }

        private List<ImageSource> _pageImages;
        /// <summary>
        /// Replaced as a whole by UpdateCatalogPages, so bindings see one complete list rather than
        /// pages appearing one by one.
        /// </summary>
        public List<ImageSource> PageImages
        {
            get { return _pageImages; }
            set { SetProperty(ref _pageImages, value); }
        }

        private bool _storeChanged;
        /// <summary>
        /// This class only ever sets it to true: once on a deep-linked store change, and again
        /// after navigation to ProductDetailsPage.
        /// </summary>
        public bool StoreChange
        {
            get { return _storeChanged; }
            set { SetProperty(ref _storeChanged, value); }
        }

        private bool _isStoreChanging;

        /// <summary>
        /// True from a deep-linked store change until the confirm prompt is answered and any store
        /// request is issued.
        /// </summary>
        public bool IsStoreChanging
        {
            get { return _isStoreChanging; }
            set { SetProperty(ref _isStoreChanging, value); }
        }



        #endregion

        /// <summary>
        /// Failures during setup are logged instead of thrown, so the view model is still created
        /// if a resource or display lookup fails. The page count stays hidden until
        /// SetHeaderLabelText shows a catalog.
        /// </summary>
        public WeeklyOffersPageViewModel()
        {
            string tag = $"{this}.ctor";
            try
            {
                Initialize();
                PageCountIsVisible = false;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Subscribes first and then sets empty defaults. An event that arrives later always finds
        /// the collections and labels in place.
        /// </summary>
        private void Initialize()
        {
            string tag = $"{this}.Initialize";
            try
            {
                SubscribeEvents();
                HasLoaded = false;
                PageImages = new List<ImageSource>();
                OffersCategories = new List<Category>();
                CurrentPagePosition = 0;
                // This placeholder filter text stays until SetCategoryFilterLabelText replaces it
                // with the selected category's title.
                CategoryFilterLabelText = (string)Application.Current.Resources["ViewsWeeklyOffersPageCategoryFilterLabelDefaultText"];
                // Pixel width divided by density gives device-independent units, e.g. 1080 px at
                // density 3 gives a height of 360.
                WeeklyCarouselViewHeight = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void SubscribeEvents()
        {
            string tag = $"{this}.SubscribeEvents";
            try
            {
                // Network changes reach OnConnectivityChanged, which re-evaluates IsOnline and may
                // hide the loading dialog.
                Connectivity.ConnectivityChanged += OnConnectivityChanged;
                // A finished catalog download takes the same route as OnAppearing with a catalog
                // present: PrepareContent decides whether to rebuild or refresh.
                CurrentCatalogDownloadedSub = MessageBus.Instance.Subscribe<CurrentCatalogDownloadedEvent>((e) =>
                {
                    PrepareContent();
                });
                CatalogPageSelectedSub = MessageBus.Instance.Subscribe<CatalogPageSelectedEvent>(OnCatalogPageSelected);
                AdsReceivedSub = MessageBus.Instance.Subscribe<AdsReceivedEvent>(OnAdsReceived);
                AllOffersCategoriesLoadedSub = MessageBus.Instance.Subscribe<AllOffersCategoriesLoadedEvent>(OnAllOffersCategoriesLoaded);
                NavigatedEventSub = MessageBus.Instance.Subscribe<NavigatedEvent>(OnNavigatedEvent);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Called each time the page appears. The loading dialog it shows stays up until one of the
        /// paths through PrepareContent, CheckInternetConnectivity or LoadOffersForPage hides it.
        /// </summary>
        public void OnAppearing()
        {
            string tag = $"{this}.OnAppearing";
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                                               {
                                                   LoadingDialog.ShowDialog();
                                               });
                // Runs after the show is queued. When offline, the hide is queued behind it, so
                // the dialog opens and then closes.
                CheckInternetConnectivity();
                // With no catalog yet, the screen shows a waiting header and an empty list, and it
                // relies on CurrentCatalogDownloadedEvent to call PrepareContent later.
                if (Gateway.Instance.CurrentCatalog == null)
                {
                    PageCountIsVisible = false;
                    HeaderLabelText = "Daten werden geladen...";
                    CurrentCatalogProducts = null;
                    // Gateway's catalog is null on this path, so this clears CurrentCatalog, and
                    // the next PrepareContent will take the full rebuild branch.
                    CurrentCatalog = Gateway.Instance.CurrentCatalog;
                }
                else
                {
                    PrepareContent();
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void PrepareContent()
        {
            string tag = $"{this}.PrepareContent";
            try
            {
                // A rebuild is needed when nothing is shown yet or Gateway now holds a catalog
                // with a different Bkz. The null check comes first, so Bkz is only read on a
                // non-null catalog.
                if (CurrentCatalog == null || !CurrentCatalog.Bkz.Equals(Gateway.Instance.CurrentCatalog.Bkz))
                {
                    // The rebuild runs off the main thread because InitializeAllOffersCategories
                    // may block on a download. CurrentCatalog is set first because the header,
                    // page and ad steps read it, and categories are built before ResetFilter loads
                    // page 1.
                    Task.Run(() =>
                    {
                        CurrentCatalog = Gateway.Instance.CurrentCatalog;
                        SetHeaderLabelText();
                        UpdateCatalogPages();
                        InitializeAdvertisements();
                        InitializeAllOffersCategories();
                        ResetFilter();
                        HasLoaded = true;
                        Device.BeginInvokeOnMainThread(() =>
                                                       {
                                                           LoadingDialog.HideDialog();
                                                       });
                    });
                }
                else
                {
                    // Same catalog: when Gateway flags offers for refresh, only the categories are
                    // downloaded again, and the dialog stays open until LoadOffersForPage sees the
                    // flag and hides it.
                    if (Gateway.Instance.OffersRequireRefresh)
                    {
                        Gateway.Instance.WeeklyOffers.DownloadAllOfferCategories();
                    }
                    else
                    {
                        HasLoaded = true;
                        Device.BeginInvokeOnMainThread(() =>
                                                       {
                                                           LoadingDialog.HideDialog();
                                                       });
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }


        private void UpdateCatalogPages()
        {
            string tag = $"{this}.UpdateCatalogPages";
            try
            {
                var imageList = new List<ImageSource>();
                // Iterates a copy of Pages. If a URL cannot be parsed into a Uri, the exception
                // ends the loop and PageImages keeps its previous list.
                foreach (var pageModel in CurrentCatalog.Pages.ToList())
                {
                    var pageImage = new UriImageSource()
                    {
                        Uri = new Uri(pageModel.ImageUrl),
                        CachingEnabled = true,
                        CacheValidity = TimeSpan.FromDays(5)
                    };
                    imageList.Add(pageImage);
                }

                PageImages = imageList;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void SetHeaderLabelText()
        {
            string tag = $"{this}.SetHeaderLabelText";
            try
            {
                var validFromDate = CurrentCatalog.ValidFromDate.ToString("dd.MM.") ?? "";
                var validUntilDate = CurrentCatalog.ValidUntilDate.ToString("dd.MM.yyyy") ?? "";
                var weekString = "KW ";
                // Pads the week number to two digits, e.g. week 5 becomes "05" while week 12 stays
                // "12".
                if (CurrentCatalog.Week.ToString().Length < 2)
                {
                    weekString += "0";
                }
                weekString += CurrentCatalog.Week.ToString();
                // The header combines the padded week, the start as day and month, and the end as
                // day, month and year.
                HeaderLabelText = $" {weekString} - {validFromDate} - {validUntilDate}";
                PageCountIsVisible = true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }



        public void CheckInternetConnectivity()
        {
            string tag = $"{this}.CheckInternetConnectivity";
            try
            {


                // Only full Internet access counts as online. Any other NetworkAccess value, such
                // as ConstrainedInternet, sets IsOnline false and closes the loading dialog.
                if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    IsOnline = false;
                    Device.BeginInvokeOnMainThread(() =>
                                                   {
                                                       LoadingDialog.HideDialog();
                                                   });
                }
                else
                {
                    IsOnline = true;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Handles a deep link naming a store Bkz. Nothing happens for an empty Bkz or for the
        /// store already selected; otherwise the user is asked whether to switch.
        /// </summary>
        public async void ReceivedNewStoreBkz(string bkz)
        {
            string tag = $"{this}.ReceivedNewStoreBkz";
            try
            {
                if (string.IsNullOrEmpty(bkz))
                {
                    return;
                }

                if (Gateway.Instance.MyStore.Bkz.Equals(bkz))
                {
                    return;
                }
                IsStoreChanging = true;


                // The analytics event is logged before the prompt, so it records every deep link
                // to a different store, whether or not the switch is accepted.
                TortaRex.Analytics.Instance.OnCustomEvent(CustomEvents.WeeklyOffersWhatsAppDeepLink, new System.Collections.Generic.Dictionary<string, string>
                {
                    { CustomEventProperties.StoreBKZ ?? "", bkz }
                });

                StoreChange = true;

                string answerYes = LanguageManager.Instance.GetResource("ViewsWeeklyOffersPageDeeplinkStoreChangeAnswerYes");
                // The action sheet's cancel text is the "no" answer and its only button is the
                // "yes" answer. Comparing the result with answerYes decides the switch.
                string result = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(
                    LanguageManager.Instance.GetResource("ViewsWeeklyOffersPageDeeplinkStoreChangeTitle"),
                    LanguageManager.Instance.GetResource("ViewsWeeklyOffersPageDeeplinkStoreChangeAnswerNo"),
                    null,
                    null,
                    answerYes);

                if (result.Equals(answerYes))
                {
                    // The subscription is made before GetAllStores is called, so a
                    // StoresReceivedEvent raised by that call is not missed.
                    StoresReceivedSub = MessageBus.Instance.Subscribe<StoresReceivedEvent>((e) =>
                     {
                         if (e != null && e.Stores != null && e.Stores.Any())
                         {
                             // The matching store is chosen by Bkz. If the received list has no
                             // such store, nothing is saved and the current store stays.
                             var correctStore = e.Stores.Where(s => s.Bkz == bkz).FirstOrDefault();
                             if (correctStore != null)
                             {
                                 Gateway.Instance.Storage.SaveMyStore(correctStore);
                             }
                         }
                         // The handler removes itself after the first delivery, whether or not a
                         // matching store was found, so later store lists do not change the
                         // selection.
                         MessageBus.Instance.UnSubscribe(StoresReceivedSub);
                     });

                    Gateway.Instance.Store.GetAllStores();
                }
                // Cleared as soon as the request is issued, not when the stores arrive.
                IsStoreChanging = false;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }


        /// <summary>
        /// Ads come from Gateway.CurrentOfferAdvertisements rather than from any event payload.
        /// Only the first item is shown as CurrentAdvertisement.
        /// </summary>
        private void InitializeAdvertisements()
        {
            string tag = $"{this}.InitializeAdvertisements";
            try
            {
                CurrentAdvertisements = Gateway.Instance.CurrentOfferAdvertisements;

                if (CurrentAdvertisements.Items.Count != 0)
                {
                    IsAdsAvailable = true;
                    // Notifies again after each assignment, so bindings re-read the value even
                    // when the assigned value equals the stored one.
                    RaisePropertyChanged("IsAdsAvailable");
                    CurrentAdvertisement = CurrentAdvertisements.Items[0];
                    RaisePropertyChanged("CurrentAdvertisement");
                }
                else
                {
                    IsAdsAvailable = false;
                    RaisePropertyChanged("IsAdsAvailable");
                    CurrentAdvertisement = null;
                    RaisePropertyChanged("CurrentAdvertisement");
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Rebuilds the category list with a synthetic all-offers entry first, followed by the
        /// downloaded categories. Selection is reset to that entry every time.
        /// </summary>
        public void InitializeAllOffersCategories()
        {
            string tag = $"{this}.InitializeAllOffersCategories";
            try
            {
                // This entry stands for the unfiltered list. SetOffersCategoryById recognizes the
                // same Id and then runs ResetFilter instead of a category download.
                Category catAllOffers = new Category
                {
                    Title = (string)Application.Current.Resources["ViewsWeeklyOffersPageDefaultCategoryTitle"],
                    TitleLabel = (string)Application.Current.Resources["ViewsWeeklyOffersPageDefaultCategoryTitle"],
                    IsSelectedItem = true,
                    Id = "00000000"
                };

                // Selected before the label is built, because SetCategoryFilterLabelText reads
                // SelectedCategory rather than its argument.
                SelectedCategory = catAllOffers;

                SetCategoryFilterLabelText(SelectedCategory.Title);

                if (Gateway.Instance.AllOffersCategories == null)
                {
                    // Storage keeps no categories: they are downloaded here (PrepareContent runs
                    // this off the main thread) without the reload of their
                    // AllOffersCategoriesLoadedEvent, so PrepareContent's ResetFilter loads once.
                    MessageBus.Instance.UnSubscribe(AllOffersCategoriesLoadedSub);
                    Gateway.Instance.WeeklyOffers.DownloadAllOfferCategories().Wait();
                    AllOffersCategoriesLoadedSub = MessageBus.Instance.Subscribe<AllOffersCategoriesLoadedEvent>(OnAllOffersCategoriesLoaded);
                }

                var categories = new List<Category>();
                categories.Add(catAllOffers);
                // Downloaded categories follow the all-offers entry, ordered by their Pos value.
                categories.AddRange(Gateway.Instance.AllOffersCategories.OrderBy(c => c.Pos));

                OffersCategories = categories;
                SelectedCategory = catAllOffers;

                // The list always holds the all-offers entry, so a count above one means at least
                // one real category exists.
                if (categories.Count > 1)
                {
                    HasCategories = true;
                }
                else
                {
                    HasCategories = false;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Starts the all-offers list over at page 1 in a new collection. This is used after
        /// catalog builds, category reloads and a return to the all-offers entry.
        /// </summary>
        public void ResetFilter()
        {
            string tag = $"{this}.ResetFilter";
            try
            {
                AllOffersProducts = new ObservableCollection<Product>();

                CurrentCatalogProductsPage = 1;
                CurrentCatalogProductsTreshold = 2;
                // LoadOffersForPage is async void and is not awaited, so this returns before any
                // products arrive.
                LoadOffersForPage(CurrentCatalogProductsPage);

                // Points the view's list at the same collection the download fills, so products
                // appear when LoadOffersForPage adds them on the main thread.
                CurrentCatalogProducts = AllOffersProducts;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Downloads one page of offers for the current store and appends them to
        /// AllOffersProducts. Pages at or below zero are ignored.
        /// </summary>
        public async void LoadOffersForPage(int page)
        {
            string tag = $"{this}.LoadOffersForPage";
            try
            {
                if (page <= 0)
                {
                    return;
                }
                Track.Info(tag, $"Loading offers for page {page}");
                var language = "";
                // English keeps the full culture name, e.g. "en-GB", while other languages send
                // only the two-letter code, e.g. "de" for "de-DE".
                if (Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("en"))
                {
                    language = Gateway.Instance.CurrentCulture.Name;
                }
                else
                {
                    language = Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName;
                }
                var offers = await OffersApi.Instance.GetOffers(Gateway.Instance.MyStore.Bkz, page, language);
                if (offers != null && offers.Result != null)
                {
                    // Products are added on the main thread because the collection is bound to the
                    // view.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var model in offers.Result.Angebote)
                        {
                            AllOffersProducts.Add(new Product(model));
                        }

                        // Ends the refresh path that PrepareContent starts: the flag is cleared
                        // and the loading dialog closed once the fresh page is in.
                        if (Gateway.Instance.OffersRequireRefresh)
                        {
                            Gateway.Instance.OffersRequireRefresh = false;
                            LoadingDialog.HideDialog();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

        }

        /// <summary>
        /// Switches the list to one category's products, or back to all offers for an empty Id or
        /// the all-offers Id.
        /// </summary>
        public async void SetOffersCategoryById(string id)
        {
            string tag = $"{this}.SetOffersCategoryById";
            try
            {
                if (!string.IsNullOrEmpty(id) && !id.Equals("00000000"))
                {
                    var products = await Gateway.Instance.WeeklyOffers.DownloadSingleCategoryProducts(id);
                    // If the download returns no products, the selection, list and ad stay as they
                    // were.
                    if (products != null && products.Any())
                    {
                        SelectedCategory = OffersCategories.Where(c => c.Id.Equals(id)).FirstOrDefault();
                        SetCategoryFilterLabelText(SelectedCategory.Title);
                        // Clears the collection shared with AllOffersProducts. A later ResetFilter
                        // creates a new one rather than reusing it.
                        CurrentCatalogProducts.Clear();
                        foreach (var product in products)
                        {
                            CurrentCatalogProducts.Add(product);
                        }
                        // Page 0 is the value LoadOffersForPage rejects, so the category list is
                        // not extended by paging.
                        CurrentCatalogProductsPage = 0;

                        // A category with its own ad image shows it as a banner in place of the
                        // catalog ad. Otherwise the previous ad stays.
                        if (!string.IsNullOrEmpty(SelectedCategory.MobileAdImage))
                        {
                            IsAdsAvailable = true;
                            RaisePropertyChanged("IsAdsAvailable");
                            CurrentAdvertisement = new AdvertisementModel
                            {
                                Layout = FeedItemLayoutVariant.Banner,
                                ImageUrl = SelectedCategory.MobileAdImage
                            };

                            RaisePropertyChanged("CurrentAdvertisement");
                        }

                    }

                    // This is logged with whatever SelectedCategory holds, which is the previous
                    // selection when the download returned nothing.
                    TortaRex.Analytics.Instance.OnCustomEvent(CustomEvents.WeeklyOffersCategoryChanged, new System.Collections.Generic.Dictionary<string, string>
                    {
                        { CustomEventProperties.WeeklyOffersCategory ?? "", SelectedCategory.Title }
                    });
                }
                else
                {
                    // A new all-offers category is built here instead of reusing the list's entry,
                    // then the catalog ads and page-1 products are restored.
                    SelectedCategory = new Category
                    {
                        Title = (string)Application.Current.Resources["ViewsWeeklyOffersPageDefaultCategoryTitle"],
                        TitleLabel = (string)Application.Current.Resources["ViewsWeeklyOffersPageDefaultCategoryTitle"],
                        IsSelectedItem = true,
                        Id = "00000000"
                    };

                    SetCategoryFilterLabelText(SelectedCategory.Title);
                    InitializeAdvertisements();
                    ResetFilter();
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void SetCategoryFilterLabelText(string text)
        {
            // Composed from the category-label resource, a colon and SelectedCategory.Title, so
            // SelectedCategory must be set before calling.
            CategoryFilterLabelText = (string)Application.Current.Resources["ViewsWeeklyOffersPageCategoryText"] + ": " + SelectedCategory.Title;
        }

        #region Commands

        public ICommand CarouselViewPositionChangedCommand => new Command(CarouselViewPositionChangedCommandAction);

        void CarouselViewPositionChangedCommandAction(object obj)
        {
            string tag = $"{this}.CarouselViewPositionChangedCommandAction";
            try
            {
                // Only a CarouselView parameter is used; anything else is ignored.
                if (!(obj is CarouselView carouselView))
                {
                    return;
                }
                CurrentPagePosition = carouselView.Position;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public ICommand CurrentCatalogProductsTresholdReachedCommand => new Command(CurrentCatalogProductsTresholdReachedAction);

        void CurrentCatalogProductsTresholdReachedAction(object obj)
        {
            string tag = $"{this}.CurrentCatalogProductsTresholdReachedAction";

            // While busy, the threshold value is left unchanged.
            if (IsBusy)
            {
                return;
            }

            // Sets the threshold to -1; ResetFilter puts it back to 2. This action loads no
            // further page itself.
            CurrentCatalogProductsTreshold = -1;
        }

        // The tap always acts on the first item of CurrentAdvertisements, not on
        // CurrentAdvertisement. If the list is empty, nothing happens.
        public ICommand OnAdsItemTapped => new Command(() => OnAdsItemTappedAction(CurrentAdvertisements?.Items?.FirstOrDefault()));

        /// <summary>
        /// The tap on an ad; the PAYBACK overview's ads use it too.
        /// </summary>
        public static async void OnAdsItemTappedAction(AdvertisementModel advertisementModel)
        {
            // The tag uses the type name because this method is static and has no instance.
            string tag = $"{typeof(WeeklyOffersPageViewModel)}.OnAdsItemTappedAction";
            try
            {
                if (advertisementModel == null)
                {
                    return;
                }


                // Dispatches on FeedItemType: web links open in the browser, deep links go through
                // ServiceManager, and external links go to the system launcher. Redeemable
                // discounts open the promotion page, or the login page first. Any other type does
                // nothing, and each branch logs analytics before navigating.
                if (advertisementModel.FeedItemType == FeedItemType.Link)
                {
                    TortaRex.Analytics.Instance.OnNavigateTo($"Browser: {advertisementModel.Link}", advertisementModel.Position);
                    await Xamarin.Essentials.Browser.OpenAsync(advertisementModel.Link);
                }
                else if (advertisementModel.FeedItemType == FeedItemType.DeepLink)
                {
                    TortaRex.Analytics.Instance.OnNavigateTo($"DeepLink: {advertisementModel.Link}", advertisementModel.Position);
                    // The link holds a target name that ServiceManager turns into a deep-link Uri
                    // before processing it.
                    ServiceManager.Instance.ProcessDeeplink(ServiceManager.Instance.GetDeeplinkUriByTarget(advertisementModel.Link));
                }
                else if (advertisementModel.FeedItemType == FeedItemType.ExternalLink)
                {
                    TortaRex.Analytics.Instance.OnNavigateTo($"AppLink: {advertisementModel.Link}", advertisementModel.Position);
                    await Xamarin.Essentials.Launcher.OpenAsync(advertisementModel.Link);
                }
                else if (advertisementModel.FeedItemType == FeedItemType.DiscountRedeemable)
                {
                    var feedItemId = advertisementModel.Id;
                    if (Gateway.Instance.Identity.IsLoggedIn)
                    {
                        TortaRex.Analytics.Instance.OnNavigateTo($"PromotionPage", advertisementModel.Position);
                        await Shell.Current.GoToAsync($"/PromotionPage?FeedItemId={feedItemId}", true);
                    }
                    else
                    {
                        TortaRex.Analytics.Instance.OnNavigateTo($"LoginPage", advertisementModel.Position);
                        // The login page receives the promotion route with the feed item Id, e.g.
                        // Id 42 becomes "PromotionPage?FeedItemId=42".
                        await Shell.Current.Navigation.PushAsync(new LoginPage($"PromotionPage?FeedItemId={feedItemId}"));
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public ICommand OpenCategorySelectionCommand => new Command(OpenCategorySelectionAction);

        void OpenCategorySelectionAction()
        {
            string tag = $"{this}.OpenCategorySelectionAction";
            try
            {
                // The action sheet is shown on the main thread because it is UI, and the selection
                // is handled after it closes.
                Device.BeginInvokeOnMainThread(async () =>
                                               {
                                                   var result = await UserDialogs.Instance.ActionSheetAsync(
                                                                                                            (string)Application.Current.Resources["ViewsWeeklyOffersPageActionSheetCategoryTitle"],
                                                                                                            (string)Application.Current.Resources["ViewsWeeklyOffersPageActionSheetCategoryCancel"],
                                                                                                            null,
                                                                                                            null,
                                                                                                            OffersCategories.Select(c => c.Title)
                                                                                                                            .ToArray());

                                                   // An empty result or the fixed literal ends the
                                                   // selection without changes.
                                                   if (!string.IsNullOrEmpty(result) && !result.Equals("Abbrechen"))
                                                   {
                                                       // Chooses by title, so when titles repeat, the first
                                                       // match in OffersCategories wins.
                                                       var category = OffersCategories.Where(c => c.Title.Equals(result)).FirstOrDefault();
                                                       if (category != null)
                                                       {
                                                           SetOffersCategoryById(category.Id);
                                                       }
                                                   }
                                               });
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }




        #endregion

        #region Event actions
        /// <summary>
        /// Syncs the carousel with a page chosen elsewhere and optionally goes back one screen.
        /// </summary>
        public async void OnCatalogPageSelected(CatalogPageSelectedEvent e)
        {
            string tag = $"{this}.{nameof(OnCatalogPageSelected)}";
            try
            {
                // Page numbers arrive 1-based and the carousel position is 0-based, e.g. page 3
                // sets position 2 and label 3.
                CurrentPagePosition = e.PageNumber - 1;
                if (e.IsToGoBack)
                {
                    TortaRex.Analytics.Instance.OnNavigateTo($"GoBack", null);
                    await Shell.Current.Navigation.PopAsync();
                }

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public void OnAdsReceived(AdsReceivedEvent obj)
        {
            string tag = $"{this}.{nameof(OnAdsReceived)}";
            try
            {
                // The event payload is read but not used; ads are reloaded from Gateway instead.
                _ = obj.AdsReceivedData;

                InitializeAdvertisements();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public void OnConnectivityChanged(object sender, EventArgs e)
        {
            string tag = $"{this}.{nameof(OnConnectivityChanged)}";
            try
            {
                Console.WriteLine("1");
                // Every connectivity change re-evaluates IsOnline; going offline also hides the
                // loading dialog.
                CheckInternetConnectivity();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnAllOffersCategoriesLoaded(AllOffersCategoriesLoadedEvent e)
        {
            string tag = $"{this}.OnAllOffersCategoriesLoaded";
            try
            {
                // Categories are rebuilt first, which resets the selection to all offers. Ads and
                // the page-1 list then match that unfiltered state.
                InitializeAllOffersCategories();
                InitializeAdvertisements();
                ResetFilter();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnNavigatedEvent(NavigatedEvent e)
        {
            string tag = $"{this}.OnNavigatedEvent";
            try
            {
                // Events without a target are ignored.
                if (e == null || string.IsNullOrEmpty(e.Target))
                {
                    return;
                }

                // Only navigation to the product details page sets StoreChange; other targets
                // leave it as is.
                if (e.Target.Equals("ProductDetailsPage"))
                {
                    StoreChange = true;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion
    }
}
