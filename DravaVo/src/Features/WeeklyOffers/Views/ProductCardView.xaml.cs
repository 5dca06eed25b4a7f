/*
 * Fills a Xamarin.Forms card from a Product in its binding context and handles the card's taps.
 * Each time the context changes, the price is split into units and cents, the image is loaded from
 * the product's picture address or a local placeholder, and the share button is set up. Tapping
 * add publishes an add-to-shopping-list event on the message bus and logs an analytics event.
 * Tapping the product pushes a details page and then announces the navigation. Every handler logs
 * exceptions through Track.
 */
using DravaVo.Components.Views;
using DravaVo.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.WeeklyOffers.Models;
using EventBus;

namespace DravaVo.Features.WeeklyOffers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCardView : ContentView
    {
        public ProductCardView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            var tag = $"{this}.OnBindingContextChanged";

            try
            {
                base.OnBindingContextChanged();

                // The price is set first, so an exception here skips the image and share setup
                // that follow.
                SetPrice();

                var product = BindingContext as Product;

                ImageSource source = null;

                // A missing product or an empty picture address both fall back to the placeholder
                // file; the share button is then left as it was.
                if(product == null || string.IsNullOrEmpty(product.BildStandard))
                {
                    source = ImageSource.FromFile("placeholder_error.png");
                }
                else
                {
                    // The remote image is cached for five days (TimeSpan days, hours, minutes,
                    // seconds); a malformed address throws from the Uri constructor.
                    source = new UriImageSource()
                    {
                        Uri = new Uri(product.BildStandard),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(5, 0, 0, 0)
                    };

                    ShareProductButton.Subject = product.BildStandard;
                    // The share text is the title, a line break, then a fixed link.
                    ShareProductButton.Text = product.Titel + Environment.NewLine + "https://www.shop.example/markt/wochenprospekte/ ";
                    ShareProductButton.Title = product.Titel;
                    ShareProductButton.Reference = product.Id;
                }

                ProductCardImage.Source = source;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void SetPrice()
        {
            // With no Product bound, the price labels keep their previous text.
            var product = BindingContext as Product;   
            
            if (product == null)
                return;
            
            // A Preis such as "12.99" gives units "12" and cents "99". A Preis without "." leaves
            // the cents empty, and a null Preis throws. The exception reaches the catch in
            // OnBindingContextChanged.
            var price = product.Preis.Split(".");
            var priceInUnits = price[0];
            var priceInCents = price.Length > 1 ? price[1] : string.Empty;

            PriceInUnits.Text = priceInUnits;
            PriceInCents.Text = priceInCents;
        }

        public void OnAddProductToShoppingListTapped(object sender, EventArgs e)
        {
            var tag = $"{this}.OnAddProductToShoppingListTapped";

            try
            {
                var product = BindingContext as Product;

                if (product == null)
                {
                    Track.Warning(tag, "product is null");
                    return;
                }

                // Subscribers on the bus perform the actual add; this view only announces it.
                MessageBus.Instance.Publish(new AddProductToShoppingListEvent(product));
                TortaRex.Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistAddToList);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public async void OnProductTapped(object sender, EventArgs e)
        {
            var tag = $"{this}.OnProductTapped";
            try
            {
                // A context that is not a Product makes the tap do nothing.
                if (!(BindingContext is Product product))
                    return;

                await Shell.Current.Navigation.PushAsync(new ProductDetailsPage(product));

                // The navigation event is published only after the push completes, and not at all
                // if the push throws.
                MessageBus.Instance.Publish(new NavigatedEvent(nameof(ProductDetailsPage), false));
                
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
