/*
 * Shows a product's details: the product constructor stores the product and binds it before
 * building the XAML, and both constructors log construction errors instead of throwing them.
 * Appearing and disappearing report to analytics under the page's class name.
 */
using System;
using TortaRex;
using DravaVo.Base.Views;
using VelvaRia;
using VelvaRia.WeeklyOffers.Models;

namespace DravaVo.Features.WeeklyOffers.Views
{
    public partial class ProductDetailsPage : BaseContentPage
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private Product _product;
        
        public ProductDetailsPage()
        {
            var log = $"{this}.ctor";
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                Track.Exception(log, e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Analytics.Instance.OnScreenView($"{GetType().Name}", null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Analytics.Instance.OnNavigateFrom($"{GetType().Name}", null);
        }

        public ProductDetailsPage(Product product)
        {
            var log = $"{this}.ctor";
            try
            {
                _product = product;
                // Set before InitializeComponent, so the XAML elements are created with the
                // product already as their binding source.
                BindingContext = _product;

                InitializeComponent();
            }
            catch (Exception e)
            {
                Track.Exception(log, e);
            }
        }

    }
}
