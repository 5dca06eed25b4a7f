/*
 * Code-behind for a settings page whose switches (Payback, marketing consents, notifications,
 * geofence) are bound to a SettingsPageViewModel and handled here by Toggled events. Each handler
 * first reads the view model from BindingContext and returns quietly if it is missing, then checks
 * view-model flags to ignore toggles raised during initialization. Confirmation prompts can send
 * the switch back to the view model's value. The handler is detached while the switch is reset and
 * attached again afterwards, so the reset does not raise Toggled and run the handler a second
 * time. OnAppearing and OnDisappearing bracket the view model's lifetime by calling its
 * OnAppearing and UnsubscribeEvents.
 */
using System;
using Xamarin.Forms;
using DravaVo.Base;
using DravaVo.Base.Views;
using DravaVo.Features.Account.ViewModels;
using VelvaRia;
using APermissions = Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using DravaVo.Features.OnBoarding.Views;


namespace DravaVo.Features.Account.Views
{
    public partial class SettingsPage : BaseContentPage
    {
        /// <summary>
        /// Set only by the onboarding constructor; when true the page gets a gray background and a
        /// Next toolbar item.
        /// </summary>
        bool _isOnboarding = false;

        public SettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before the toolbar
        /// and background are changed.
        /// </summary>
        public SettingsPage(bool isOnboarding) : this()
        {
            _isOnboarding = isOnboarding;
            if (_isOnboarding == true)
            {
                BackgroundColor = (Color)Application.Current.Resources["GrayLightestColor"];
                 
                ToolbarItems.Add(new ToolbarItem(
                (string)Application.Current.Resources["ViewsSettingsPageToolbarItemNext"],
                null,
                () => {
                    // The toolbar action pushes onto the application's MainPage navigation stack
                    // rather than this page's own Navigation, and the push is marshalled to the UI
                    // thread.
                    Device.BeginInvokeOnMainThread(() => {
                        Application.Current.MainPage.Navigation.PushAsync(new OnBoardingPage(true));
                    });
                },
                ToolbarItemOrder.Default,
                0));
            }
        }

        protected override void OnAppearing()
        {
            var tag = $"{this}.OnAppearing";

            try
            {
                // base.OnAppearing runs first, so the view model is refreshed after the base page
                // has handled appearing.
                base.OnAppearing();

                // Without a SettingsPageViewModel there is nothing to refresh, so only a warning
                // is logged.
                if (!(BindingContext is SettingsPageViewModel vm))
                {
                    Track.Warning(tag, "vm is null");
                    return;
                }

                vm.OnAppearing();

                // When the signed-in identity lacks the Payback site permission, the view model's
                // flag and the switch are forced off even if the view model loaded true.
                if (vm.IsLoggedIn && !Gateway.Instance.Identity.User.SitePermissions.Payback)
                {
                    vm.User.SitePermissions.Payback = false;
                    // Detaching first keeps this reset from raising OnPaybackSwitchToggled and
                    // showing its prompts.
                    PaybackSwitch.Toggled -= OnPaybackSwitchToggled;
                    PaybackSwitch.IsToggled = false;
                    PaybackSwitch.Toggled += OnPaybackSwitchToggled;
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        protected override void OnDisappearing()
        {
            var tag = $"{this}.OnDisappearing";

            try
            {
                base.OnDisappearing();

                if (!(BindingContext is SettingsPageViewModel vm))
                {
                    return;
                }

                // Releases the view model's subscriptions each time the page leaves the screen;
                // OnAppearing calls vm.OnAppearing again when it returns.
                vm.UnsubscribeEvents();

                // fire navigateFrom Analytics
                TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name, null);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }




        /// <summary>
        /// async void event handler: everything runs inside try so an exception, including one
        /// after an await, is logged instead of leaving the handler.
        /// </summary>
        public async void OnPaybackSwitchToggled(object sender, EventArgs e)
        {
            var tag = $"{this}.OnPaybackSwitchToggled";

            try
            {
                if (!(BindingContext is SettingsPageViewModel vm))
                {
                    return;
                }

                // Toggles caused while the view model is still loading its values are ignored.
                if (vm.IsInitializing == true)
                {
                    return;
                }

                if (vm.User.SitePermissions.Payback == true)
                {
                    // With DigitaleTreue also set, the change is refused after an informational
                    // alert, and the switch is put back to the unchanged model value.
                    if (vm.User.SitePermissions.DigitaleTreue == true)
                    {
                        await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["ViewsSettingsPageDisablePaybackAlertTitle"], (string)Application.Current.Resources["ViewsSettingsPageDisablePaybackAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                        PaybackSwitch.Toggled -= OnPaybackSwitchToggled;
                        PaybackSwitch.IsToggled = vm.User.SitePermissions.Payback;
                        PaybackSwitch.Toggled += OnPaybackSwitchToggled;
                    }
                    else
                    {
                        // Cancelling restores the switch from the model value; confirming passes
                        // true on to the view model.
                        var isConfirmed = await Application.Current.MainPage.DisplayAlert(
                            (string)Application.Current.Resources["ViewsSettingsPageDisablePaybackServicesPromptTitle"],
                            (string)Application.Current.Resources["ViewsSettingsPageDisablePaybackServicesPromptMessage"],
                            (string)Application.Current.Resources["ViewsSettingsPageDisablePaybackServicesPromptAnswerDisable"],
                            (string)Application.Current.Resources["ViewsSettingsPageDisablePaybackServicesPromptAnswerCancel"]);
                        // DisplayAlert returns true for the accept button, here the disable
                        // answer.
                        if (isConfirmed == true)
                        {
                            vm.ChangePaybackServiceStatus(true);
                        }
                        else
                        {
                            PaybackSwitch.Toggled -= OnPaybackSwitchToggled;
                            PaybackSwitch.IsToggled = vm.User.SitePermissions.Payback;
                            PaybackSwitch.Toggled += OnPaybackSwitchToggled;
                        }
                    }
                }
                else
                {
                    // A model value of false reaches the view model without any prompt.
                    vm.ChangePaybackServiceStatus(false);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }




        /// <summary>
        /// Runs only once consents have been received and the toggle is not disabled; otherwise a
        /// toggle is ignored and the switch keeps its new position.
        /// </summary>
        public async void OnMarketingConsentsSwitchToggled(object sender, EventArgs e)
        {
            var tag = $"{this}.OnMarketingConsentsSwitchToggled";

            try
            {
                if (!(BindingContext is SettingsPageViewModel vm))
                {
                    return;
                }

                if (vm.IsMarketingConsentsReceived == false)
                {
                    return;
                }

                if (vm.IsMarketingConsentToggleDisabled == true)
                {
                    return;
                }

                // An accepted consent is revoked only after the user confirms; cancelling sets the
                // switch back to IsMarketingConsentsAccepted without re-entering this handler.
                if (vm.IsMarketingConsentsAccepted == true)
                {
                    var isConfirmed = await Application.Current.MainPage.DisplayAlert(
                        (string)Application.Current.Resources["ViewsSettingsPageRevokeMarketingPermissionPromptTitle"],
                        (string)Application.Current.Resources["ViewsSettingsPageRevokeMarketingPermissionPromptMessage"],
                        (string)Application.Current.Resources["ViewsSettingsPageRevokeMarketingPermissionPromptAnswerRevoke"],
                        (string)Application.Current.Resources["ViewsSettingsPageRevokeMarketingPermissionPromptAnswerCancel"]);
                    if (isConfirmed == true)
                    {
                        vm.ChangeMarketingConsentsStatus(true);
                    }
                    else
                    {
                        MarketingConsentsSwitch.Toggled -= OnMarketingConsentsSwitchToggled;
                        MarketingConsentsSwitch.IsToggled = vm.IsMarketingConsentsAccepted;
                        MarketingConsentsSwitch.Toggled += OnMarketingConsentsSwitchToggled;
                    }
                }
                else
                {
                    // When not yet accepted, the change is passed on only if no other switch
                    // change is in progress (IsSwitchToggling false); otherwise the switch is
                    // reverted.
                    if (vm.IsSwitchToggling == false)
                    {
                        vm.ChangeMarketingConsentsStatus(false);
                    }
                    else
                    {
                        MarketingConsentsSwitch.Toggled -= OnMarketingConsentsSwitchToggled;
                        MarketingConsentsSwitch.IsToggled = vm.IsMarketingConsentsAccepted;
                        MarketingConsentsSwitch.Toggled += OnMarketingConsentsSwitchToggled;
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }





        public async void OnNotificationSwitchSwitchToggled(object sender, EventArgs e)
        {
            var tag = $"{this}.OnNotificationSwitchSwitchToggled";

            try
            {
                
                if (!(BindingContext is SettingsPageViewModel vm))
                {
                    return;
                }

                // A toggle that arrives while initializing with IsReturning set clears IsReturning
                // and stops, so the flag covers only that one event.
                if (vm.IsInitializing == true && vm.IsReturning == true)
                {
                    vm.IsReturning = false;
                    return;
                }

                if (vm.IsInitializing == true)
                {
                    return;
                }

                // ChangeNotificationActive receives the same bool that selected the branch, and
                // the branch also picks the toast text resource.
                if (vm.IsNotificationActive == true)
                {
                    vm.ChangeNotificationActive(true);
                    Toast.MakeText((string)Application.Current.Resources["ViewsSettingsPageToastNotificationsDisabledText"], ToastDuration.Long);
                }
                else
                {
                    vm.ChangeNotificationActive(false);
                    Toast.MakeText((string)Application.Current.Resources["ViewsSettingsPageToastNotificationsEnabledText"], ToastDuration.Long);
                }

                // Cleared after the change is handed off, which lets
                // OnMarketingConsentsSwitchToggled accept a change again.
                vm.IsSwitchToggling = false;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }




        public async void OnGeofenceSwitchSwitchToggled(object sender, EventArgs e)
        {
            var tag = $"{this}.OnGeofenceSwitchSwitchToggled";

            try
            {
                
                if (!(BindingContext is SettingsPageViewModel vm))
                {
                    return;
                }

                // Same one-shot IsReturning handling as the notification switch.
                if (vm.IsInitializing == true && vm.IsReturning == true)
                {
                    vm.IsReturning = false;
                    return;
                }

                if (vm.IsInitializing == true)   
                {
                    return;
                }

                // No toast here, unlike the notification switch; the bool is passed on unchanged.
                if (vm.IsGeofenceActive == true)
                {
                    vm.ChangeGeofenceActive(true);
                }
                else
                {
                    vm.ChangeGeofenceActive(false);
                    
                }

                vm.IsSwitchToggling = false;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }




        void AboutOneSignal_Tapped(object sender, EventArgs e)
        {
            var tag = $"{this}.AboutOneSignal_Tapped";

            try
            {
                // The alert task is not awaited, so the handler returns while the alert is still
                // shown and the catch sees only synchronous exceptions.
                DisplayAlert((string)Application.Current.Resources["ViewsSettingsPageAboutNotificationsAlertTitle"], (string)Application.Current.Resources["ViewsSettingsPageAboutNotificationsAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }




        void AboutRadar_Tapped(object sender, EventArgs e)
        {
            var tag = $"{this}.AboutRadar_Tapped";

            try
            {
                // Same pattern as the notification info alert, with the geofence title and message
                // resources.
                DisplayAlert((string)Application.Current.Resources["ViewsSettingsPageAboutGeofenceAlertTitle"], (string)Application.Current.Resources["ViewsSettingsPageAboutGeofenceAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }




        void OpenSystemSettings_Tapped(object sender, EventArgs e)
        {
            var tag = $"{this}.OpenSystemSettings_Tapped";

            try
            {
                // Xamarin.Essentials opens this app's page in the operating system settings, where
                // the user can change permissions outside the app.
                AppInfo.ShowSettingsUI();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
