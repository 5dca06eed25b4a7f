using DravaVo.Base.Views;
using DravaVo.Features.Payback.ViewModels;
using TortaRex;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Payback.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaybackOverviewPage : BaseContentPage
    {
        public PaybackOverviewPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is PaybackOverviewPageViewModel viewModel)
            {
                // Attached before OnAppearing, so an answer to the token check it starts finds the
                // handlers in place.
                viewModel.SubscribeEvents();
                viewModel.OnAppearing();
                Analytics.Instance.OnScreenView(GetType().Name);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is PaybackOverviewPageViewModel viewModel)
            {
                // Detached on leaving, so PAYBACK events no longer refresh a page that is not
                // shown.
                viewModel.UnsubscribeEvents();
                Analytics.Instance.OnNavigateFrom(GetType().Name);
            }
        }
    }
}
