using DravaVo.Components.Views;
using DravaVo.Features.Account.Views;
using DravaVo.Features.ImageGallery.Views;
using DravaVo.Features.WeeklyOffers.ViewModels;
using DravaVo.Features.WeeklyOffers.Views;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Tests.ShoppingList;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.StoreInfo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Host = Tests.VelvaRia.App;

namespace Tests.WeeklyOffers
{
    /// <summary>The weekly offers screens (DravaVo) in a shell, on the host's main thread, against the server.</summary>
    public class WeeklyOffersTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test.
        /// </summary>
        public WeeklyOffersTests()
        {
            Screen.Start();
            Routing.RegisterRoute("ImageGalleryPage", typeof(ImageGalleryPage));
        }

        private static T Create<T>(Func<T> create)
        {
            T result = default;
            // Views and view models are touched only on the main thread; the result is read once
            // OnMain returns.
            Screen.OnMain(() => { result = create(); });
            return result;
        }

        /// <summary>The app's one offers page (its view model stays subscribed), shown again on each test's shell; Open waits for its leaflet, categories and first offers.</summary>
        private static readonly Lazy<WeeklyOffersPage> OffersPage = new Lazy<WeeklyOffersPage>(() => new WeeklyOffersPage());

        private static (WeeklyOffersPage, WeeklyOffersPageViewModel) Open()
        {
            // Forces the next load to refetch; Open then waits for this flag to clear again, so an
            // online test sees fresh offers rather than the previous test's data.
            Gateway.Instance.OffersRequireRefresh = true;
            var page = OffersPage.Value;
            Screen.OnMain(() =>
            {
                // The page is one shared instance reused by every test. It is told it disappeared
                // and is detached from the last test's shell so that Show can place it anew and it
                // appears afresh.
                page.SendDisappearing();
                page.Parent = null;
            });
            Screen.Show(page, modal: false);
            var vm = Assert.IsType<WeeklyOffersPageViewModel>(page.BindingContext);
            // Offline, no categories arrive and the flag is not cleared, so only HasLoaded is
            // awaited then.
            Assert.True(Wait.For(() => vm.HasLoaded && (!vm.IsOnline || vm.HasCategories && !Gateway.Instance.OffersRequireRefresh)));
            return (page, vm);
        }

        private static T Top<T>() where T : Page
        {
            // On timeout the message names the page that is on top instead.
            Assert.True(Wait.For(() => Shell.Current.Navigation.NavigationStack.Last() is T), $"on top: {Shell.Current.Navigation.NavigationStack.Last()}");
            return (T)Shell.Current.Navigation.NavigationStack.Last();
        }

        private static void LogOut()
        {
            if (Gateway.Instance.Identity.IsLoggedIn)
                Host.Next<LogoutEvent>(Gateway.Instance.Identity.Logout);
        }

        /// <summary>
        /// A main-thread snapshot, because the collection is changed on that thread while the test
        /// reads it.
        /// </summary>
        private static string[] Titles(WeeklyOffersPageViewModel vm) => Create(() => vm.CurrentCatalogProducts.Select(p => p.Titel).ToArray());

        [Fact]
        public void LeafletWithWeekHeaderAndPageCounterAndEachProductOnce()
        {
            // As on a new phone: no categories kept, and the page's first catalog.
            Gateway.Instance.AllOffersCategories = null;
            // The view model outlives tests, so its catalog is cleared for the page to load its
            // first catalog again.
            Screen.OnMain(() => ((WeeklyOffersPageViewModel)OffersPage.Value.BindingContext).CurrentCatalog = null);
            var (page, vm) = Open();
            // Monday of the current ISO week; adding 6 days gives that week's Sunday, the end of
            // the range in the header.
            var monday = ISOWeek.ToDateTime(ISOWeek.GetYear(DateTime.Today), ISOWeek.GetWeekOfYear(DateTime.Today), DayOfWeek.Monday);
            var texts = Screen.Texts(page);
            Assert.Contains($" KW {ISOWeek.GetWeekOfYear(DateTime.Today):00} - {monday:dd.MM.} - {monday.AddDays(6):dd.MM.yyyy}", texts);
            // The counter is three texts: the position, "/" and the page total, so the one before
            // "/" and the two after it are taken.
            Assert.Equal(new[] { $"{vm.CurrentPagePositionLabel}", "/", "4" }, texts.Skip(texts.IndexOf("/") - 1).Take(3));
            Assert.Equal(4, vm.PageImages.Count);
            Assert.True(Wait.For(() => Titles(vm).Length == 2));

            Screen.OnMain(page.FindByName<ProductsCollectionView>("ProductsCollectionView").SendRemainingItemsThresholdReached);
            // There is no state to wait for when nothing should change, so a fixed pause lets any
            // extra loading finish first.
            Thread.Sleep(500);
            Assert.Equal(new[] { "Bananen", "Äpfel Elstar" }, Titles(vm));
            // -1 disables the remaining-items threshold, so no further paging is asked for.
            Assert.Equal(-1, vm.CurrentCatalogProductsTreshold);
        }

        [Fact]
        public void OverviewJumpsToAPageAndTappingThePageOpensItInTheGallery()
        {
            var (page, vm) = Open();
            Screen.OnMain(() => page.OnBookIconTapped(null, EventArgs.Empty));
            var overview = Top<WeeklyOffersOverviewPage>();
            Assert.Equal(4, overview.FindByName<CollectionView>("WeeklyOffersOverviewCollectionView").ItemsSource.Cast<object>().Count());

            // Pages[2] is the third page, and the position label counts from 1.
            var item = Create(() => new PageItemView { BindingContext = vm.CurrentCatalog.Pages[2] });
            Screen.OnMain(() => item.OnPageTapped(null, EventArgs.Empty));
            Top<WeeklyOffersPage>();
            Assert.Equal(3, vm.CurrentPagePositionLabel);

            var header = Create(() => new WeeklyHeaderView { BindingContext = vm });
            Screen.OnMain(() => header.OnCatalogImageTapped(null, EventArgs.Empty));
            var gallery = Top<ImageGalleryPage>();
            Assert.True(Wait.For(() => gallery.FindByName<Image>("ImageControl").Source is UriImageSource));
            Assert.Equal("https://localhost:5080/catalog/images/hz_2.png", ((UriImageSource)gallery.FindByName<Image>("ImageControl").Source).Uri.ToString());
        }

        [Fact]
        public void CategorySheetShowsThatCategorysProductsAndBannerUnpaged()
        {
            var (_, vm) = Open();
            var header = Create(() => new WeeklyHeaderView { BindingContext = vm });
            var label = header.FindByName<Label>("CategoryFilterLabel");
            Assert.Equal("Kategorie: Alle Kategorien", label.Text);

            Screen.OnMain(() => ((TapGestureRecognizer)label.GestureRecognizers[0]).SendTapped(label));
            Screen.Answer("Kategorie wählen", "Getränke");
            Assert.True(Wait.For(() => label.Text == "Kategorie: Getränke"));
            Assert.Equal(new[] { "Mineralwasser", "Orangensaft" }, Titles(vm));
            Assert.Equal("http://localhost:5080/catalog/images/ad_102.png", vm.CurrentAdvertisement.ImageUrl);
            // The category view is unpaged: reaching the threshold must add nothing.
            vm.CurrentCatalogProductsTresholdReachedCommand.Execute(null);
            Thread.Sleep(300);
            Assert.Equal(2, Titles(vm).Length);
        }

        [Fact]
        public void UnknownCategoryOfALinkKeepsAllOffers()
        {
            var (page, vm) = Open();
            Assert.True(Wait.For(() => Titles(vm).Length == 2));
            Screen.OnMain(() => page.CategoryId = "999");
            Thread.Sleep(500);
            Assert.Equal(2, Titles(vm).Length);
            Assert.Equal("Kategorie: Alle Kategorien", vm.CategoryFilterLabelText);
        }

        [Fact]
        public void ProductDetailsAreSharedAndAddedToAShoppingList()
        {
            var (_, vm) = Open();
            Assert.True(Wait.For(() => Titles(vm).Length > 0));
            var card = Create(() => new ProductCardView { BindingContext = vm.CurrentCatalogProducts[0] });
            // 0.99 is split into a units label and a cents label.
            Assert.Equal(("0", "99"), (card.FindByName<Label>("PriceInUnits").Text, card.FindByName<Label>("PriceInCents").Text));

            Screen.OnMain(() => card.OnProductTapped(null, EventArgs.Empty));
            var details = Top<ProductDetailsPage>();
            var header = Screen.All(details).OfType<ProductDetailsHeaderView>().Single();
            var catalog = Gateway.Instance.CurrentCatalog;
            Assert.Equal($"Gültig vom {catalog.ValidFromDate:dd.MM.yyyy} bis {catalog.ValidUntilDate:dd.MM.yyyy}", header.FindByName<Label>("ValidityLabel").Text);

            string shown = null;
            EventHandler<string> onShown = (s, e) => shown = e;
            StandIn.RequestShown += onShown;
            Screen.OnMain(() => header.FindByName<ShareButton>("ShareProductButton").OnShareTapped(null, EventArgs.Empty));
            // Unsubscribed at once so later tests do not write into this local.
            StandIn.RequestShown -= onShown;
            Assert.StartsWith("share: Bananen" + System.Environment.NewLine + "https://", shown);

            var list = Gateway.Instance.ShoppingList.ShoppingListCollection.First();
            Screen.OnMain(() => header.OnAddProductToShoppingListTapped(null, EventArgs.Empty));
            Screen.Answer("Auf welche Liste?", list.Name);
            Assert.True(Wait.For(() => list.Entries.Any(e => e.Text == "Bananen")));
        }

        [Fact]
        public void GuestTappingThePromotionAdIsSentToLogin()
        {
            LogOut();
            var offerAds = Gateway.Instance.CurrentOfferAdvertisements;
            // The promotion ads take the place of the offer ads, so the tapped ad needs a login.
            // They are restored in finally because Gateway is shared by all tests.
            Gateway.Instance.CurrentOfferAdvertisements = Gateway.Instance.CurrentPaybackAdvertisements;
            try
            {
                var (_, vm) = Open();
                Screen.OnMain(() => vm.OnAdsItemTapped.Execute(null));
                Top<LoginPage>();
            }
            finally
            {
                Gateway.Instance.CurrentOfferAdvertisements = offerAds;
            }
        }

        [Fact]
        public void OfflineThePageShowsTheOfflineNoticeUntilBackOnline()
        {
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                var (page, vm) = Open();
                var header = Create(() => new WeeklyHeaderView { BindingContext = vm });
                var notice = Screen.All(header).OfType<Label>().Single(l => l.Text == Tests.App.AppSetup.Text("ViewsWeeklyHeaderViewOfflineNoticeLabelText"));
                // The label sits three levels inside the StackLayout whose visibility is toggled.
                Assert.True(notice.Parent.Parent.Parent is StackLayout s && s.IsVisible);

                StandIn.NetworkAccess = NetworkAccess.Internet;
                Assert.True(Wait.For(() => vm.IsOnline && !((VisualElement)notice.Parent.Parent.Parent).IsVisible));
            }
            finally
            {
                // Restored even when an assert fails, so later tests stay online.
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void StoreWithoutOffersShowsItsLeafletButNoOffers()
        {
            Gateway.Instance.Storage.SaveMyStore(new Store { Bkz = "1005" });
            try
            {
                // Saving the store reloads the catalog in the background; Open must not start
                // until it has changed.
                Assert.True(Wait.For(() => Gateway.Instance.CurrentCatalog?.Bkz == "1005"));
                var (_, vm) = Open();
                Assert.Equal(4, vm.PageImages.Count);
                Assert.Empty(Titles(vm));
            }
            finally
            {
                // The other tests expect store 1001's catalog, so it is set back and awaited.
                Gateway.Instance.Storage.SaveMyStore(new Store { Bkz = "1001" });
                Assert.True(Wait.For(() => Gateway.Instance.CurrentCatalog?.Bkz == "1001"));
            }
        }
    }
}
