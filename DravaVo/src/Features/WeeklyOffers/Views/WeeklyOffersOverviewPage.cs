/*
 * A Xamarin.Forms page that lists weekly offers in a collection view and reports entering and
 * leaving the screen to analytics. Scrolling past the fifth item reveals a move-to-top control,
 * and tapping it scrolls back to the first item. Scroll and click errors are caught and passed to
 * Track.Exception.
 */
using System;
using System.Collections.ObjectModel;
using TortaRex;
using DravaVo.Base.Views;
using VelvaRia;
using VelvaRia.WeeklyOffers.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.WeeklyOffers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeeklyOffersOverviewPage : BaseContentPage
    {
        public WeeklyOffersOverviewPage(object vm)
        {
            // With a null view model the page returns before InitializeComponent, so it gets
            // neither XAML content nor a binding context.
            if (vm == null)
            {
                return;
            }
            BindingContext = vm;
            InitializeComponent();
            Console.WriteLine(Title);
        }

        public void OnAppearing(object sender, EventArgs e)
        {
            Console.Write(this.WeeklyOffersOverviewCollectionView);
            Analytics.Instance.OnScreenView(GetType().Name, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Analytics.Instance.OnNavigateFrom(GetType().Name, null);
        }

        private void OnCollectionViewScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            string methodname = this + ".OnCollectionViewScrolled";
            try
            {
                // Visibility and enabled state change together: index 5 shows the control, index 4
                // hides it.
                this.MoveToTopControl.IsVisible = this.MoveToTopControl.IsEnabled = e.FirstVisibleItemIndex >= 5;
            }
            catch (Exception ex)
            {
                Track.Exception(methodname, ex);
            }
        }

        private void OnMoveToTopButtonClicked(object sender, EventArgs e)
        {
            string methodname = this + ".OnMoveToTopButtonClicked";
            try
            {
                // A different ItemsSource type or an empty list throws here and is reported by the
                // catch.
                ObservableCollection<PageModel> collection = WeeklyOffersOverviewCollectionView.ItemsSource as ObservableCollection<PageModel>;
                WeeklyOffersOverviewCollectionView.ScrollTo(collection[0], null, ScrollToPosition.End, true);
            }
            catch (Exception ex)
            {
                Track.Exception(methodname, ex);
            }
        }
    }
}
