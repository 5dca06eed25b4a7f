/*
 * Builds the app's Shell. On construction it loads the XAML layout, then fills a map of route
 * names to page types and registers each entry with Shell routing, so pages can be reached by
 * name. The flyout handlers close the flyout and then navigate. The account handler branches on
 * login state, and the onboarding handler first checks connectivity and asks the user to confirm.
 * A binding-context handler copies the shell's context onto templated elements. The back-button
 * override lets the page currently shown in the active section handle back first. Each handler
 * catches exceptions and reports them through Track.Exception with a tag built from the shell's
 * string form.
 */
namespace DravaVo
{
    using TortaRex;
    using DravaVo.Base.ViewModels;
    using DravaVo.Features.Account.Views;
    using DravaVo.Features.CouponCenter.Views;
    using DravaVo.Features.Dashboard.Views;
    using DravaVo.Features.ImageGallery.Views;
    using DravaVo.Features.OnBoarding.Views;
    using DravaVo.Features.Payback.Views;
    using DravaVo.Features.ShoppingList.Views;
    using DravaVo.Features.StoreDetail.Views;
    using DravaVo.Features.WeeklyOffers.Views;
    using VelvaRia;
    using System;
    using System.Collections.Generic;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// AppShell : Shell
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Routes for Routing.
        /// </summary>
        private Dictionary<string, Type> routes = new Dictionary<string, Type>();

        /// <summary>
        /// Gets a value indicating whether is LoggedIn.
        /// </summary>
        public bool IsLoggedIn => Gateway.Instance.Identity.IsLoggedIn;

        /// <summary>
        /// Gets Routes.
        /// </summary>
        public Dictionary<string, Type> Routes => this.routes;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppShell"/> class.
        /// </summary>
        public AppShell()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent, so the route map is filled and registered once per
            // shell instance before any handler can navigate.
            this.RegisterRoutes();
        }

        /// <summary>
        /// Register Routes for Routing.
        /// </summary>
        private void RegisterRoutes()
        {
            // Each key is the route name used in navigation, and each value is the page type Shell
            // creates for that name; Dictionary.Add throws on a repeated key, so names must stay
            // unique.
            this.routes.Add("LoginPage", typeof(LoginPage));
            this.routes.Add("RegistrationPage", typeof(RegistrationPage));
            this.routes.Add("ProviderRegistrationPage", typeof(ProviderRegistrationPage));
            this.routes.Add("PasswordForgottenPage", typeof(PasswordForgottenPage));
            this.routes.Add("AccountPage", typeof(AccountPage));
            this.routes.Add("AccountOverviewPage", typeof(AccountOverviewPage));
            this.routes.Add("SettingsPage", typeof(SettingsPage));
            this.routes.Add("ImageGalleryPage", typeof(ImageGalleryPage));
            this.routes.Add("WebViewPage", typeof(WebViewPage));
            this.routes.Add("SecurityPage", typeof(SecurityPage));
            this.routes.Add("ChangePasswordPage", typeof(ChangePasswordPage));
            this.routes.Add("CustomerServicePage", typeof(CustomerServicePage));
            this.routes.Add("LegalPage", typeof(LegalPage));
            // The route name here differs from the page's type name, so navigation must use the
            // key "MandatoryUpdate".
            this.routes.Add("MandatoryUpdate", typeof(DravaVo.Features.Alerts.Views.MandatoryUpdatePage));
            this.routes.Add("PaybackLoginPage", typeof(PaybackLoginPage));
            this.routes.Add("PaybackECouponsPage", typeof(PaybackECouponsPage));
            this.routes.Add("PaybackVoucherPage", typeof(PaybackVoucherPage));
            this.routes.Add("PaybackRegistrationPage", typeof(PaybackRegistrationPage));
            this.routes.Add("PaybackConsentPage", typeof(PaybackConsentPage));
            this.routes.Add("ChangeEmailPage", typeof(ChangeEmailPage));
            this.routes.Add("PromotionPage", typeof(PromotionPage));
            this.routes.Add("CouponCenterPage", typeof(CouponCenterPage));
            this.routes.Add("StoreDetailPage", typeof(StoreDetailPage));
            this.routes.Add("PaybackAccountBindingPage", typeof(PaybackAccountBindingPage));
            this.routes.Add("LangSwitcherPage", typeof(Features.Language.Views.LangSwitcherPage));
            this.routes.Add("PermissionsPage", typeof(PermissionsPage));
            

            // Registration runs only over entries present at this point; anything added later
            // through Routes is not registered with Shell routing.
            foreach (var item in this.routes)
            {
                Routing.RegisterRoute(item.Key, item.Value);
            }
        }

        /// <summary>
        /// MyAccountClicked.
        /// </summary>
        /// <param name="sender"> object.</param>
        /// <param name="e"> event Args.</param>
        public async void MyAccountClicked(object sender, EventArgs e)
        {
            // The tag labels exceptions from this handler in Track.Exception.
            string tag = this?.ToString() + ".MyAccountClicked";

            try
            {
                if (this.IsLoggedIn)
                {
                    this.FlyoutIsPresented = false;
                    Analytics.Instance.OnNavigateTo("AccountOverviewPage");
                    // The leading "//" makes the route absolute: it resets to the DashboardPage
                    // item, then pushes the registered AccountOverviewPage route on top of it.
                    await Shell.Current.GoToAsync($"//DashboardPage/AccountOverviewPage");
                }
                else
                {
                    this.FlyoutIsPresented = false;
                    Analytics.Instance.OnNavigateTo("LoginPage");
                    // Switches to the dashboard without animation, then pushes a LoginPage created
                    // directly rather than through a registered route, so it lands on the
                    // dashboard's stack.
                    await Shell.Current.GoToAsync($"//DashboardPage", false);
                    await Shell.Current.Navigation.PushAsync(new LoginPage("DashboardPage"));
                }
            }
            catch (Exception x)
            {
                Track.Exception(tag, x);
            }
        }

        /// <summary>
        /// OnBoardingClicked.
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="e">event Args.</param>
        public async void OnBoardingClicked(object sender, EventArgs e)
        {
            string tag = this?.ToString() + ".OnBoardingClicked";

            try
            {
                // Any state other than full Internet access counts as offline. The alert is queued
                // to the main thread, and the handler returns without showing the store prompt.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["AppShellOfflineAlertTitle"], (string)Application.Current.Resources["AppShellOfflineAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                    });

                    return;
                }

                // The two-button DisplayAlert resolves to true only when the accept ("change")
                // button is tapped; cancel or dismissal skips onboarding.
                if (await this.DisplayAlert((string)Application.Current.Resources["AppShellChangeStorePromptTitle"], string.Empty, (string)Application.Current.Resources["AppShellChangeStorePromptAnswerChange"], (string)Application.Current.Resources["AppShellChangeStorePromptAnswerCancel"]))
                {
                    System.Console.WriteLine("in Onboardingcommand: " + System.Threading.Thread.CurrentThread.ManagedThreadId);
                    // The flyout change is marshalled to the main thread because the await above
                    // may resume elsewhere.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.FlyoutIsPresented = false;
                    });

                    Analytics.Instance.OnNavigateTo("OnBoardingPage");

                    // Modal presentation places onboarding above the whole Shell rather than on a
                    // section's navigation stack.
                    await Shell.Current.Navigation.PushModalAsync(new OnBoardingPage());
                }
            }
            catch (Exception x)
            {
                Track.Exception(tag, x);
            }
        }

        /// <summary>
        /// OnDashboardTemplateBindingContextChanged. This is to clear the error message <see href="https://github.com/xamarin/Xamarin.Forms/issues/10332">xamarin forms bug</see>
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="e">event Args.</param>
        public void OnTemplateBindingContextChanged(object sender, EventArgs e)
        {
            string tag = this?.ToString() + ".OnDashboardTemplateBindingContextChanged";

            try
            {
                // If sender is not a VisualElement, the cast yields null and the next line throws;
                // the catch below tracks it.
                VisualElement visualElement = sender as VisualElement;
                // Assigning the context raises this event again for the same element; this
                // comparison makes that second call do nothing.
                if (visualElement.BindingContext != this.BindingContext)
                {
                    visualElement.BindingContext = this.BindingContext;
                }
            }
            catch (Exception x)
            {
                Track.Exception(tag, x);
            }
        }

        /// <summary>
        /// OnBackButtonPressed.
        /// </summary>
        /// <returns> bool.</returns>
        protected override bool OnBackButtonPressed()
        {
            string tag = this?.ToString() + ".OnBackButtonPressed";

            try
            {
                // The "GoBack" event is logged on every press, whether or not a page handles it.
                Analytics.Instance.OnNavigateTo("GoBack");

                // The null-conditional chain yields null when there is no current shell, item or
                // section, which falls through to the base behaviour.
                ShellSection shellSection = Shell.Current?.CurrentItem?.CurrentItem;
                Page presentedPage = (shellSection as IShellSectionController)?.PresentedPage;

                if (presentedPage is not null)
                {
                    // A true result means the presented page consumed the press, so returning true
                    // stops the Shell's default back handling.
                    if (presentedPage.SendBackButtonPressed())
                    {
                        return true;
                    }
                }
            }
            catch (Exception x)
            {
                Track.Exception(tag, x);
            }

            // Reached when no page was presented, the page declined the press, or an exception was
            // caught.
            return base.OnBackButtonPressed();
        }
    }
}
