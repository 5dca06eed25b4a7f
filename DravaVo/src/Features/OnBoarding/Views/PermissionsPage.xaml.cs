/*
 * Hands a page-level onboarding flag to its view model each time the page appears; the flag must
 * be set, by property or constructor, before the page is shown, because it is read only in
 * OnAppearing.
 */
using DravaVo.Base;
using DravaVo.Features.OnBoarding.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.OnBoarding.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermissionsPage : ContentPage
    {
        public bool IsOnboarding { get; set; }

        public PermissionsPage()
        {
            InitializeComponent();
        }

        public PermissionsPage(bool isOnboarding) : this()
        {
            IsOnboarding = isOnboarding;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Pushing the flag and hiding the loading dialog both happen only when the binding
            // context is a PermissionsPageViewModel; any other context leaves the dialog
            // untouched.
            if (BindingContext is PermissionsPageViewModel viewModel)
            {
                viewModel.IsOnboarding = IsOnboarding;

                LoadingDialog.HideDialog();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
