/*
 * Handles the consent step shown during onboarding and from inside the app.
 * AcceptAllConsentsCommand turns on OneSignal privacy consent and asks for push notifications.
 * Only when push is allowed does it go on to store OneSignal consent and ask for location. On
 * Android the user picks always, when-in-use or disabled from an action sheet; elsewhere "always"
 * is requested directly. It then navigates onward and reports the stored push and location
 * consents to analytics. IsOnboarding selects the navigation target for every command: the
 * NavigationPage stack during onboarding, the Shell otherwise. The constructor subscribes to
 * OneSignal push subscription changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using OneSignalSDK.Xamarin;
using TortaRex;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Account.Views;
using DravaVo.Features.OnBoarding.Views;
using DravaVo.Resources;
using VelvaRia;
using Shiny;
using Shiny.Locations;
using Xamarin.Essentials;
using Xamarin.Forms;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace DravaVo.Features.OnBoarding.ViewModels
{
	public class PermissionsPageViewModel : ViewModelBase
	{
		/// <summary>
		/// Set by the hosting page; true means Application.Current.MainPage is the onboarding
		/// NavigationPage rather than the Shell.
		/// </summary>
		private bool _isOnboarding;

		public bool IsOnboarding
		{
			get => _isOnboarding;
			set => SetProperty(ref _isOnboarding, value);
		}

		public PermissionsPageViewModel()
		{
			Initialize();
		}

		private void Initialize()
		{
			var tag = $"{this}.Initialize";

			try
			{
				SubscribeEvents();
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		private void SubscribeEvents()
		{
			OneSignal.Default.PushSubscriptionStateChanged += OnPushSubscriptionStateChanged;
		}

		public ICommand AcceptAllConsentsCommand => new Command(AcceptAllConsentsCommandAction);

		private async void AcceptAllConsentsCommandAction()
		{
			var tag = $"{this}.AcceptAllConsentsCommandAction";

			try
			{
				// Privacy consent is granted before the push prompt is shown.
				OneSignal.Default.PrivacyConsent = true;

				var notificationConsentState  = await OneSignal.Default.PromptForPushNotificationsWithUserResponse().ConfigureAwait(true);

				Track.Info(tag, $"OneSignal State: {notificationConsentState}");

				PermissionStatus status;

				// A Denied or NotDetermined answer skips all location handling, so the stored
				// location consent keeps its previous value.
				if (notificationConsentState != OneSignalSDK.Xamarin.Core.NotificationPermission.Denied &&
				    notificationConsentState != OneSignalSDK.Xamarin.Core.NotificationPermission.NotDetermined)
				{
						Gateway.Instance.Storage.SetOneSignalConsent(true);
						OneSignal.Default.PushEnabled = true;

						status = PermissionStatus.Unknown;

						var geofenceManager = ShinyHost.Resolve<IGeofenceManager>();

						// Only Android offers a choice of location level; the action sheet
						// compares the selected text against the localized option strings.
						if (Device.RuntimePlatform == Device.Android)
						{
							var alertTitle = (string) Application.Current.Resources["ViewsPermissionsPageActionSheetLocationAlwaysTitle"];

							var alwaysOption = (string) Application.Current.Resources["ViewsPermissionsPageActionSheetLocationAlwaysOptionAlways"];
							var whenInUseOption = (string) Application.Current.Resources["ViewsPermissionsPageActionSheetLocationAlwaysOptionWhenInUse"];
							var disableOption = (string) Application.Current.Resources["ViewsPermissionsPageActionSheetLocationAlwaysOptionDisable"];

							var options = new List<string>();

							options.Add(alwaysOption);
							options.Add(whenInUseOption);
							options.Add(disableOption);

							Page page;
							// The action sheet needs a host page: the onboarding root while
							// onboarding, otherwise the Shell's current page.
							if (IsOnboarding) page = Application.Current.MainPage;
							else page              = Shell.Current.CurrentPage;

							var selectedOption = await DependencyService.Get<ICustomActionSheet>().UseActionSheet(page, alertTitle, null, options.ToArray());

							if (selectedOption.Equals(alwaysOption))
							{
								// Location consent is stored as true before the permission outcome
								// is known, so it stays true even when the request is refused.
								Gateway.Instance.Storage.SetRadarConsent(true);

								status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();

								Track.Info(tag, $"Location Permission: {status}");

								if (status != PermissionStatus.Granted)
									{
										status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationAlways>();

										if (status != PermissionStatus.Granted)
										{
											Toast.MakeWarning((string) Application.Current.Resources["ViewsPermissionsPageWarningCheckPermissions"], 5);
										}
									}

								// Geofence access is awaited.
								await geofenceManager.RequestAccess();
							}
							else if (selectedOption.Equals(whenInUseOption))
							{
								Gateway.Instance.Storage.SetRadarConsent(false);

								status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();

								Track.Info(tag, $"Location Permission: {status}");

								if (status != PermissionStatus.Granted)
								{
									status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();

									if (status != PermissionStatus.Granted)
									{
										Toast.MakeWarning((string) Application.Current.Resources["ViewsPermissionsPageWarningCheckPermissions"], 5);
									}
								}
							}
							else
							{
								// Any choice other than the first two counts as disabling
								// location.
								Gateway.Instance.Storage.SetRadarConsent(false);
								status = PermissionStatus.Disabled;
							}
						}
						else
						{
							// Outside Android there is no choice: location consent is set and
							// "always" permission is requested, followed by geofence access.
							Gateway.Instance.Storage.SetRadarConsent(true);

							status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();

							Track.Info(tag, $"Location Permission: {status}");

							if (status != PermissionStatus.Granted)
								{
									status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationAlways>();

									if (status != PermissionStatus.Granted)
									{
										Toast.MakeWarning((string) Application.Current.Resources["ViewsPermissionsPageWarningCheckPermissions"], 5);
									}
								}

							await geofenceManager.RequestAccess();
						}

						Track.Info(tag, $"Location Permission: {status}");
					}

				Device.BeginInvokeOnMainThread(() =>
				{
					// The exact type is compared, so only a plain NavigationPage as main page gets
					// the next onboarding page; every other case closes the modal on the Shell.
					if (IsOnboarding && Application.Current.MainPage.GetType() == typeof(NavigationPage))
					{
						((NavigationPage) Application.Current.MainPage).Navigation.PushAsync(new OnBoardingPage(true));
					}
					else
					{
						Shell.Current.Navigation.PopModalAsync();
					}
				});

				// Analytics failures are swallowed here so they never reach the outer error
				// tracking.
				try
				{
					var data = new Dictionary<string, string>
					{
						{
							CustomEventProperties.StoreBKZ, Gateway.Instance.MyStore.Bkz
						}
					};
					// The events report the stored consent flags, which may come from an earlier
					// run when the location or push steps above were skipped.
					if (Gateway.Instance.Storage.GetOneSignalConsent())
					{
						Analytics.Instance.OnCustomEvent(CustomEvents.PushNotificationsEnabled, data);
					}
					else
					{
						Analytics.Instance.OnCustomEvent(CustomEvents.PushNotificationsDisabled, data);
					}

					if (Gateway.Instance.Storage.GetRadarConsent())
					{
						Analytics.Instance.OnCustomEvent(CustomEvents.LocationEnabled, data);
					}
					else
					{
						Analytics.Instance.OnCustomEvent(CustomEvents.LocationDisabled, data);
					}
				}
				catch (Exception)
				{ }
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		public ICommand OpenPrivacyPolicyCommand => new Command(OpenPrivacyPolicyCommandAction);

		private async void OpenPrivacyPolicyCommandAction()
		{
			var tag = $"{this}.OpenPrivacyPolicyCommandAction";

			try
			{
				Analytics.Instance.OnNavigateTo("WebViewPage?pageName=Datenschutz");

				Device.BeginInvokeOnMainThread(() =>
				{
					// During onboarding the policy opens in an in-app WebViewPage; otherwise it
					// opens in the system browser.
					if (IsOnboarding)
					{
						((NavigationPage) Application.Current.MainPage).Navigation.PushAsync(new WebViewPage("Datenschutz", true));
					}
					else
					{
						BrowserLaunchOptions options = new BrowserLaunchOptions
						{
							LaunchMode = BrowserLaunchMode.SystemPreferred,
							TitleMode  = BrowserTitleMode.Show
						};

						Browser.OpenAsync(LegalUrls.Privacy, options);
					}
				});
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		public ICommand OpenServiceSettingsCommand => new Command(OpenServiceSettingsCommandAction);

		private async void OpenServiceSettingsCommandAction()
		{
			var tag = $"{this}.OpenPrivacyPolicyAction";

			try
			{
				Analytics.Instance.OnNavigateTo("SettingsPage");

				Device.BeginInvokeOnMainThread(async () =>
				{
					if (IsOnboarding)
					{
						await((NavigationPage) Application.Current.MainPage).Navigation.PushAsync(new SettingsPage(true));
					}
					else
					{
						// The modal is closed first, and then the SettingsPage route is navigated
						// from the Shell.
						await Shell.Current.Navigation.PopModalAsync();
						await Shell.Current.GoToAsync("SettingsPage");
					}
				});
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		private void OnPushSubscriptionStateChanged(OneSignalSDK.Xamarin.Core.PushSubscriptionState current, OneSignalSDK.Xamarin.Core.PushSubscriptionState previous)
		{}
	}
}
