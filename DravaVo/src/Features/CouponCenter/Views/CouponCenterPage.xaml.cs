using DravaVo.Base.Views;
using DravaVo.Features.CouponCenter.ViewModels;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.CouponCenter.Views
{
    /// <summary>
    /// The signed-in user's coupons; the view model loads them each time the page appears.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CouponCenterPage : BaseContentPage
    {
        public CouponCenterPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is CouponCenterPageViewModel viewModel)
            {
                // Runs on every appearance, so coupons reload each time the page shows. Without a
                // CouponCenterPageViewModel, neither this nor the screen view happens.
                viewModel.OnAppearing();
                TortaRex.Analytics.Instance.OnScreenView(GetType().Name);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is CouponCenterPageViewModel viewModel)
            {
                // Pairs with OnAppearing, so each appearance gets one disappearing call.
                viewModel.OnDisappearing();
                TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name);
            }
        }
    }
}
