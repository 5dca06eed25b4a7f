using DravaVo.Base.Views;
using DravaVo.Features.Account.ViewModels;
using TortaRex;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BaseContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page is opened from previousPage (a route), where the user returns after the sign-in.
        /// </summary>
        public LoginPage(string previousPage) : this()
        {
            // this() has already run InitializeComponent here. With any other binding context,
            // previousPage is dropped and the user is not sent back after sign-in.
            if (BindingContext is LoginPageViewModel viewModel)
            {
                viewModel.PreviousPage = previousPage;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Both the view model call and the analytics hit need a LoginPageViewModel as binding
            // context; otherwise the appearance is neither handled nor tracked.
            if (BindingContext is LoginPageViewModel viewModel)
            {
                viewModel.OnPageAppearingAction();
                Analytics.Instance.OnScreenView(GetType().Name);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is LoginPageViewModel viewModel)
            {
                viewModel.OnPageDisappearingAction();
                Analytics.Instance.OnNavigateFrom(GetType().Name);
            }
        }
    }
}
