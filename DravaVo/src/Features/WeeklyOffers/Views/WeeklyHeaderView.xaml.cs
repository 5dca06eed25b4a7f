/*
 * Keeps a carousel of catalog pages in step with a WeeklyOffersPageViewModel taken from the
 * binding context. Swipes write the carousel position into the view model. Page-selected messages
 * from the message bus move the carousel. Tapping the catalog image navigates to an image gallery
 * page with the current page's image URL. The constructor subscribes to the bus and sets the
 * carousel height to the screen width in device-independent units.
 */
using System;
using EventBus;
using EventBus.Interfaces;
using DravaVo.Features.WeeklyOffers.ViewModels;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.WeeklyOffers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeeklyHeaderView : ContentView
    {
        /// <summary>
        /// Guard against starting a second navigation while one is running; every exit path of the
        /// tap handler clears it.
        /// </summary>
        bool isCatalogImageTapped { get; set; }
        ISubscription<CatalogPageSelectedEvent> CatalogPageSelectedSub;

        public WeeklyHeaderView()
        {
            string tag = $"{this}.ctor";

            try
            {
                CatalogPageSelectedSub = MessageBus.Instance.Subscribe<CatalogPageSelectedEvent>(OnCatalogPageSelected);

                InitializeComponent();

                // MainDisplayInfo.Width is in pixels, so dividing by Density gives units, e.g.
                // 1080 px at density 3 gives 360.
                WeeklyCarouselView.HeightRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            }
            catch(Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public async void OnCatalogImageTapped(object sender, EventArgs e)
        {
            string tag = $"{this}.OnCatalogImageTapped";

            try
            {
                if(isCatalogImageTapped)
                {
                    return;
                }

                // Set before the await so taps arriving during navigation return at the check
                // above.
                isCatalogImageTapped = true;

                var viewModel = this.BindingContext as WeeklyOffersPageViewModel;
                if(viewModel is null)
                {
                    isCatalogImageTapped = false;
                    return;
                }

                // Encoded so characters such as ? & = in the image URL cannot break the query
                // string; an out-of-range page index throws into the catch, which clears the
                // guard.
                string imageUrl = System.Web.HttpUtility.UrlEncode(viewModel.CurrentCatalog.Pages[viewModel.CurrentPagePosition].ImageUrl);

                await Shell.Current.GoToAsync($"ImageGalleryPage?image={imageUrl}");

                isCatalogImageTapped = false;
            }
            catch (Exception ex)
            {
                isCatalogImageTapped = false;
                Track.Exception(tag, ex);
            }
        }

        public async void OnCatalogPageSelected(CatalogPageSelectedEvent e)
        {
            string tag = $"{this}.OnCatalogPageSelected";

            try
            {
                if (!(this.BindingContext is WeeklyOffersPageViewModel viewModel))
                {
                    return;
                }

                // Event page numbers are one-based and carousel positions zero-based: page 3 maps
                // to position 2.
                WeeklyCarouselView.Position = e.PageNumber - 1;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        void WeeklyCarouselViewCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            string tag = $"{this}.WeeklyCarouselViewCurrentItemChanged";

            try
            {
                WeeklyOffersPageViewModel viewModel = base.BindingContext as WeeklyOffersPageViewModel;
                CarouselView carouselView = sender as CarouselView;

                if(carouselView is null || viewModel is null)
                {
                    return;
                }

                // Keeps the view model's position current so the tap handler opens the page being
                // shown.
                viewModel.CurrentPagePosition = carouselView.Position;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
