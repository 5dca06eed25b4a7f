/*
 * Settings page code-behind that resolves its view model from the ElmeLix service container, binds
 * it, subscribes PaybackService to consents, and can push an onboarding page.
 */
using EventBus;
using Microsoft.Extensions.DependencyInjection;
using DravaVo.Base.Extensions;
using DravaVo.Base.Services;
using DravaVo.Base.Views;
using DravaVo.Features.OnBoarding.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BaseContentPage
    {
        public SettingsPage() {
            ViewModel = ElmeLix.Impl.Instance.Services.Resolve<SettingsPageVM>();
            // Set before InitializeComponent so the XAML bindings resolve against the view model
            // as they are built.
            BindingContext = ViewModel;
            InitializeComponent();

            ElmeLix.Impl.Instance.Services.Resolve<PaybackService>().SubscribeConsents();
        }

        private static void ShowOnBoarding() {
            // Navigation runs on the main thread; the cast throws unless MainPage is a
            // NavigationPage.
            Device.BeginInvokeOnMainThread(() =>
                ((NavigationPage)Application.Current.MainPage).Navigation.PushAsync(new OnBoardingPage(true)));
        }
    }
}
