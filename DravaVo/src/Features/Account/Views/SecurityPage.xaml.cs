/*
 * Code-behind for a security settings page: while it is shown, the Android soft keyboard resizes
 * the window, and on leaving it pans again. It also attaches the bound view model's events and
 * logs analytics on appear and disappear, and two tap handlers navigate by Shell route.
 */
using System;
using TortaRex;
using DravaVo.Base.Views;
using DravaVo.Features.Account.ViewModels;
using VelvaRia;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
    public partial class SecurityPage : BaseContentPage
    {
        public SecurityPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This mode applies to the whole application, which is why OnDisappearing sets Pan
            // back.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // If the binding context is not a SettingsPageViewModel, the keyboard mode still
            // changes but events and analytics are skipped.
            if (!(BindingContext is SettingsPageViewModel viewModel)) return;
        
            viewModel.SubscribeEvents();
            Analytics.Instance.OnScreenView(GetType().Name);
            
        }
    
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
        
            if (!(BindingContext is SettingsPageViewModel viewModel)) return;

            // Pairs with SubscribeEvents in OnAppearing.
            viewModel.UnsubscribeEvents();
            Analytics.Instance.OnNavigateFrom(GetType().Name);
        }

        /// <summary>
        /// This is an async void handler, so exceptions are caught and logged here, tagged with the
        /// page's ToString plus the method name.
        /// </summary>
        public async void OnChangePasswordTapped(object sender, EventArgs e)
        {
            string TAG = this + ".OnChangePasswordTapped";
            try
            {
                Analytics.Instance.OnNavigateTo("ChangePasswordPage");
                await Shell.Current.GoToAsync("ChangePasswordPage");
            } catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }
        
        public async void OnChangeEmailTapped(object sender, EventArgs e)
        {
            string TAG = this + ".OnChangeEmailTapped";
            try
            {
                Analytics.Instance.OnNavigateTo("ChangeEmailPage");
                await Shell.Current.GoToAsync("ChangeEmailPage");
            } catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }
    }
}
