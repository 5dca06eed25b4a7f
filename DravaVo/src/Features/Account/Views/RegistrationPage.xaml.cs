using DravaVo.Base.Views;
using DravaVo.Features.Account.ViewModels;
using TortaRex;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : BaseContentPage
    {
        public RegistrationPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Analytics.Instance.OnScreenView(GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only leaving is passed to the view model; appearing is tracked but not forwarded.
            // Navigate-from is tracked whatever the binding context.
            if (BindingContext is RegistrationPageViewModel viewModel)
            {
                viewModel.OnPageDisappearingAction();
            }
            Analytics.Instance.OnNavigateFrom(GetType().Name);
        }
    }
}
