/*
 * Header for a product details screen. At construction it builds a validity line from the current
 * catalog's start and end dates and two resource strings. Whenever the binding context changes it
 * refreshes the price labels, product image and share button from the bound Product. A tap on the
 * add-to-list control publishes an event for the bound product and records an analytics event.
 * Each method catches its own exceptions and passes them to Track.Exception, so a failure leaves
 * the view partly filled instead of ending the call chain.
 */
using System;
using Xamarin.Forms;
using VelvaRia.WeeklyOffers.Models;
using Xamarin.Forms.Extensions.Svg;
using DravaVo.Resources;
using VelvaRia;
using TortaRex;

namespace DravaVo.Features.WeeklyOffers.Views
{
    public partial class ProductDetailsHeaderView : ContentView
    {
        string _validityDateOfCurrentCatalogString;

        public ProductDetailsHeaderView()
        {
            var TAG = $"{this}.ctor";
            try
            {
                // Both dates use the day.month.year pattern with two-digit day and month and a
                // four-digit year.
                var validFromString = Gateway.Instance.CurrentCatalog.ValidFromDate.ToString("dd.MM.yyyy") ?? "";
                var validUntilString = Gateway.Instance.CurrentCatalog.ValidUntilDate.ToString("dd.MM.yyyy") ?? "";
                // The text joins resource string 1, the start date, resource string 2 and the end
                // date, with one space between each part.
                _validityDateOfCurrentCatalogString = (string)Application.Current.Resources["ViewsProductDetailsPageValidityDateOfCurrentCatalogString1"] + " " + validFromString + " " + (string)Application.Current.Resources["ViewsProductDetailsPageValidityDateOfCurrentCatalogString2"] + " " + validUntilString;

                // If the catalog or resource lookup above throws, control jumps to the catch and
                // this call is skipped, so the view is never built.
                InitializeComponent();
                // The label exists only once InitializeComponent has run, so this assignment must
                // follow it.
                ValidityLabel.Text = _validityDateOfCurrentCatalogString;
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        protected override void OnBindingContextChanged()
        {
            var TAG = $"{this}.OnBindingContextChanged";
            try
            {
                base.OnBindingContextChanged();

                // SetPrice reads BindingContext on its own and does nothing unless it is a
                // Product, so it is not affected by the cast below.
                SetPrice();

                Product product = this.BindingContext as Product;

                ImageSource imageSource = null;
                if (string.IsNullOrEmpty(product.BildStandard))
                {
                    // Without an image URL the share button keeps whatever values it had before.
                    imageSource = ImageSource.FromFile("placeholder_error.png");
                }
                else
                {
                    imageSource = new UriImageSource
                    {
                        Uri = new Uri(product.BildStandard),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(5, 0, 0, 0) // five days
                    };
                    // The share button is filled only when there is an image URL, and its Subject
                    // is that URL.
                    ShareProductButton.Subject = product.BildStandard;
                    ShareProductButton.Text = product.Titel + Environment.NewLine + "https://www.weekly-offers.example/markt/wochenprospekte/ ";
                    ShareProductButton.Title = product.Titel;
                    ShareProductButton.Reference = product.Id;
                }

                ProductDetailImage.Source = imageSource;
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }

        }

        private void SetPrice()
        {
            var TAG = $"{this}.SetPrice";
            try
            {
                if (!(this.BindingContext is Product product))
                {
                    return;
                }

                // Takes the part before the first dot as whole units and the second part as cents,
                // e.g. "2.49" gives "2" and "49". A price with no dot gives an empty cents part.
                var splitPrice = product.Preis.Split(".");

                var priceInUnits = splitPrice[0];
                // Only the first two parts are used, so any text after a second dot is dropped.
                var priceInCents = splitPrice.Length > 1 ? splitPrice[1] : "";

                PriceInUnits.Text = priceInUnits;
                PriceInCents.Text = priceInCents;
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public void OnAddProductToShoppingListTapped(object sender, EventArgs e)
        {
            var TAG = $"{this}.OnAddProductToShoppingListTapped";
            try
            {
                Product product = this.BindingContext as Product;

                if (product == null)
                {
                    Track.Warning(TAG, "product is null");
                    return;
                }
                EventBus.MessageBus.Instance.Publish(new VelvaRia.Events.AddProductToShoppingListEvent(product, "", true, false));
                // This runs only if publishing did not throw, because an exception skips straight
                // to the catch.
                Analytics.Instance.OnCustomEvent(CustomEvents.ShoppinglistAddToList);
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

    }
}
