/*
 * Code-behind for a weekly offers page that takes three Shell query values (category id, catalog
 * page number and store code) and passes them to its view model. A value is applied at once if the
 * page is already showing, or stored until the next OnAppearing. The _hasAppeared flag decides
 * which path a value takes: OnAppearing sets it and OnDisappearing clears it. Category and page
 * values are cleared once used, so they are not applied again. The view model's StoreChange flag
 * discards a pending store code. The page also reports analytics, shows a scroll-to-top control
 * and sends back presses to the dashboard.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using EventBus;
using DravaVo.Base.Views;
using DravaVo.Features.WeeklyOffers.ViewModels;
using DravaVo.Resources;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.WeeklyOffers.Models;

using Xamarin.Forms;
using Xamarin.Forms.Extensions.Svg;

namespace DravaVo.Features.WeeklyOffers.Views
{
    [QueryProperty (nameof (CategoryId), "categoryId")]
    [QueryProperty (nameof (PageNumber), "pageNumber")]
    [QueryProperty (nameof (NewBkz), "bkz")]
    public partial class WeeklyOffersPage : BaseContentPage
    {
        private string _categoryId;
        private string _pageNumber;
        private string _newBkz;
        /// <summary>
        /// Read from BindingContext after InitializeComponent; it stays null if the context is of
        /// another type.
        /// </summary>
        private WeeklyOffersPageViewModel viewModel;
        /// <summary>
        /// True only between OnAppearing and OnDisappearing; the query setters use it to choose
        /// between applying a value now and leaving it for OnAppearing.
        /// </summary>
        private bool _hasAppeared;

        #region Properties

        public string CategoryId
        {
            get => _categoryId;
            set
            {
                _categoryId = value;
                if (_hasAppeared)
                {
                    // The page is already visible, so the category is applied here and cleared so
                    // that OnAppearing does not apply it again.
                    viewModel.SetOffersCategoryById(CategoryId);
                    _categoryId = null;
                }
            }
        }

        public string PageNumber
        {
            get => _pageNumber;
            set
            {
                _pageNumber = value;
                // Before the page appears, the value is only stored, and OnAppearing later calls
                // GoToCatalogPage.
                if (_hasAppeared && !string.IsNullOrEmpty(PageNumber))
                {
                    GoToCatalogPage();
                }
            }
        }

        public string NewBkz
        {
            get => _newBkz;
            set
            {
                _newBkz = value;
                // A pending StoreChange discards the incoming code and is reset, so it affects
                // only this one assignment.
                if (viewModel.StoreChange)
                {
                    _newBkz = null;
                    viewModel.StoreChange = false;
                }

                // Skipped while the view model reports that a store change is already in progress.
                if (_hasAppeared && !string.IsNullOrEmpty(NewBkz)  && !viewModel.IsStoreChanging)
                {
                    viewModel.ReceivedNewStoreBkz(_newBkz);
                }
            }
        }

        #endregion Properties

        #region life time

        public WeeklyOffersPage()
        {
            var tag = $"{this}.ctor";

            try
            {
                this.InitializeComponent();

                this.viewModel = this.BindingContext as WeeklyOffersPageViewModel;
                if (this.viewModel is null)
                {
                    Track.Warning(tag, "ViewModel is null");
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        protected override void OnAppearing()
        {
            var tag = $"{this}.OnAppearing";
            try
            {
                base.OnAppearing();
                this.viewModel.OnAppearing();

                TortaRex.Analytics.Instance.OnScreenView(GetType().Name, null);

                // Set before the pending values are handled, so assigning NewBkz below runs its
                // setter with the flag true; a null value still leads to no store call.
                _hasAppeared = true;
                if (this.viewModel.StoreChange)
                {
                    this.NewBkz = null;
                    this.viewModel.StoreChange = false;
                }

                // At most one stored value is applied per appearance, checked in the order
                // category, page, store code; the others stay stored.
                if (!string.IsNullOrEmpty(this.CategoryId))
                {
                    this.viewModel.SetOffersCategoryById(this.CategoryId);
                    this._categoryId = null;
                }
                else if (!string.IsNullOrEmpty(this.PageNumber))
                {
                    this.GoToCatalogPage();
                }
                else if (!string.IsNullOrEmpty(this.NewBkz)  && !viewModel.IsStoreChanging)
                {
                    viewModel.ReceivedNewStoreBkz(this.NewBkz);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        protected override void OnDisappearing()
        {
            TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name, null);
            _hasAppeared = false;
            // Same reset as in OnAppearing, but it writes the backing field, so the NewBkz setter
            // logic does not run.
            if (this.viewModel.StoreChange)
            {
                this._newBkz = null;
                this.viewModel.StoreChange = false;
            }
        }

        private void OnMoveToTopButtonClicked(object sender, EventArgs e)
        {
            var tag = $"{this}.OnMoveToTopButtonClicked";
            try
            {
                var items = this.ProductsCollectionView.ItemsSource as ObservableCollection<Product>;
                // An empty collection makes items[0] throw, and a source that is not an
                // ObservableCollection gives null; both cases end in the catch.
                this.ProductsCollectionView.ScrollTo(items[0], position: ScrollToPosition.End);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnCollectionViewScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            var tag = $"{this}.OnCollectionViewScrolled";
            try
            {
                // The control is shown and enabled once the first visible index reaches 5; for
                // example, index 4 hides it and index 5 shows it.
                this.MoveToTopControl.IsVisible = this.MoveToTopControl.IsEnabled = e.FirstVisibleItemIndex >= 5;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion life time

        #region Page event subscription

        public void OnBookIconTapped(object sender, EventArgs e)
        {
            var tag = $"{this}.OnBookIconTapped";
            try
            {
                TortaRex.Analytics.Instance.OnNavigateTo("WeeklyOffersOverviewPage", null);
                // The overview page gets this page's own view model instance.
                Shell.Current.Navigation.PushAsync(new WeeklyOffersOverviewPage(this.viewModel));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion Page event subscription

        #region overrides

        protected override bool OnBackButtonPressed()
        {
            var tag = $"{this}.OnBackButtonPressed";
            try
            {
                base.OnBackButtonPressed();
                TortaRex.Analytics.Instance.OnNavigateTo("DashboardPage", null);
                Shell.Current.GoToAsync($"//DashboardPage");
                // Returning true marks the back press as handled, so only the dashboard navigation
                // runs.
                return true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return false;
            }
        }
        #endregion

        #region Catalog Pages

        private void GoToCatalogPage()
        {
            var tag = $"{this}.GoToCatalogPage";
            try
            {
                Task.Factory.StartNew(() =>
                {
                    Track.Info(tag, $"Setting Catalog Page to: {this.PageNumber}");
                    var pageNumber = 0;
                    var pageText = this.PageNumber;
                    // Cleared before parsing, so the value is used only once, even when it is
                    // invalid.
                    this._pageNumber = null;
                    // Only positive integers go through; "0", "-3" or "abc" are dropped without
                    // any navigation.
                    if (Int32.TryParse(pageText, out pageNumber) && pageNumber > 0)
                    {
                        // Checks every 100 ms until the view model has loaded, then publishes
                        // once; returning false stops the timer. For example, if loading finishes
                        // by the third tick, the event goes out after about 300 ms.
                        Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                        {
                            if (this.viewModel.HasLoaded)
                            {
                                MessageBus.Instance.Publish(new CatalogPageSelectedEvent(pageNumber, false, true));
                            }
                            return !this.viewModel.HasLoaded;
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion Catalog Pages
    }
}
