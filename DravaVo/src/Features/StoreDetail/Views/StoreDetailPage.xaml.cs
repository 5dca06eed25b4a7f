/*
 * Code-behind for the store detail modal page. It reports screen views and departures to
 * Analytics, closes the modal when the close control is tapped, and resizes service grids as their
 * width changes. Each handler catches its exceptions and passes them to VelvaRia.Track.Exception
 * with a label.
 */
using System;
using System.ComponentModel;
using TortaRex;
using DravaVo.Base.Views;
using DravaVo.Features.StoreDetail.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Extensions.Svg;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.StoreDetail.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreDetailPage : BaseContentPage
    {
        
        public StoreDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The screen view is logged only when a StoreDetailPageViewModel is bound, but leaving
            // the page is always logged.
            if (!(this.BindingContext is StoreDetailPageViewModel))
            {
                return;
            }
            Analytics.Instance.OnScreenView(this.GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Analytics.Instance.OnNavigateFrom(this.GetType().Name);
        }

        public void OnCloseTapped(object sender, EventArgs e)
        {
            var track = $"{this}.OnCloseTapped";
            try
            {
                Analytics.Instance.OnNavigateTo("GoBack");
                // Removes the top modal page, which returns the user to the page beneath.
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception e1)
            {
                VelvaRia.Track.Exception(track, e1);
            }
        }


        public void OnServicesGridPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var track = $"{this}.OnOtherServicesPropertyChanged";
            try
            {
                // Only Width changes are handled. The Height change caused by setting
                // HeightRequest returns early here.
                if (!(sender is Grid grid) || (e.PropertyName != "Width"))
                {
                    return;
                }
                // Keeps a 2:1 aspect ratio, so a width of 360 gives a height request of 180.
                grid.HeightRequest = (grid.Width / 2);
            }
            catch (Exception e1)
            {
                VelvaRia.Track.Exception(track, e1);
            }
        }

        public void OnOtherServicesGridPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var track = $"{this}.OnOtherServicesGridPropertyChanged";
            try
            {
                if (!(this.BindingContext is StoreDetailPageViewModel viewModel))
                {
                    return;
                }

                if (!(sender is Grid grid) || e.PropertyName != "Width")
                {
                    return;
                }

                // Markthalle stores show the grid only when the families offering is available.
                // Other stores show it when partners or services are available.
                if ((viewModel.IsMarkthalle && viewModel.MarkthalleForFamiliesAvailable) ||
                    (!viewModel.IsMarkthalle && (viewModel.OtherPartnersAvailable || viewModel.OtherServicesAvailable)))
                {
                    grid.HeightRequest = (grid.Width / 2);
                }
                else
                {
                    // A height of zero collapses the grid when there is nothing to show.
                    grid.HeightRequest = 0;
                }
            }
            catch (Exception e1)
            {
                VelvaRia.Track.Exception(track, e1);
            }
        }
    }
}
