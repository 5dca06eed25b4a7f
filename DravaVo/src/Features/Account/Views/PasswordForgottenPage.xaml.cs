using DravaVo.Base.Views;
using TortaRex;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordForgottenPage : BaseContentPage
    {
        public PasswordForgottenPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Tracked on every appearance under the class name, the same name OnDisappearing
            // reports as left.
            Analytics.Instance.OnScreenView(GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Analytics.Instance.OnNavigateFrom(GetType().Name);
        }
    }
}
