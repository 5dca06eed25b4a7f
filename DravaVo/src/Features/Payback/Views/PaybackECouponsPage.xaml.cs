/*
 * Page whose only behavior beyond its markup is reporting its appearance and disappearance to the
 * shared Analytics instance.
 */
using TortaRex;
using DravaVo.Base.Views;

namespace DravaVo.Features.Payback.Views
{
    public partial class PaybackECouponsPage : BaseContentPage
    {
        public PaybackECouponsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // GetType() yields the runtime type, so a subclass would report its own name here.
            Analytics.Instance.OnScreenView(this.GetType().Name, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Analytics.Instance.OnNavigateFrom(this.GetType().Name, null);
        }
    }
}
