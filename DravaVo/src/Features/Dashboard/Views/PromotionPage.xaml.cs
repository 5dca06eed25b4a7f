/*
 * Passes page appear, disappear and web navigation events to a PromotionPageViewModel held in
 * BindingContext, and logs screen entry and exit to TortaRex.Analytics. A missing binding context
 * skips the view model call but not the analytics call.
 */
using System;
using DravaVo.Base.Hybrid;
using DravaVo.Base.Views;
using DravaVo.Features.Dashboard.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DravaVo.Features.Dashboard.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromotionPage : BaseContentPage
    {
        public PromotionPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Base handling runs first, then the view model, then the screen-view log.
            base.OnAppearing();
            if (BindingContext != null)
            {
                // Any non-null BindingContext is expected to be a PromotionPageViewModel, since
                // the cast result is used directly.
                var vm = BindingContext as PromotionPageViewModel;
                vm.OnPageAppearing(EventArgs.Empty);
            }
            TortaRex.Analytics.Instance.OnScreenView(GetType().Name, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext != null)
            {
                var vm = BindingContext as PromotionPageViewModel;
                vm.OnPageDisappearing(EventArgs.Empty);
            }
            // Uses the same type-name key as the screen view logged on appearing.
            TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name, null);
        }

        void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (BindingContext != null)
            {
                var vm = BindingContext as PromotionPageViewModel;
                // Hands the navigation event arguments to the view model unchanged.
                vm.OnNavigated(e);
            }
        }
    }
}
