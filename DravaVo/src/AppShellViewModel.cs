using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using EventBus;
using EventBus.Interfaces;
using TortaRex;
using Real.MELBENO.Schemas.Generated;
using VelreVel.AppBackend.Model;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Alerts.Views;
using DravaVo.Features.BarcodeScanner.Views;
using DravaVo.Features.Language;
using DravaVo.Features.OnBoarding.Views;
using DravaVo.Features.StoreDetail.Views;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.StoreInfo.Models;
using VelvaRia.Storage;
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.StoreReview;
using VelvaRia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppTheme = Xamarin.Essentials.AppTheme;

namespace DravaVo
{
	/// <summary>
	/// View model behind the app shell flyout. It keeps the greeting, the chosen store and its
	/// offer flag current by listening to message bus events, and it runs the menu commands.
	/// </summary>
	public class AppShellViewModel : ViewModelBase
	{
        private ISubscription<MyStoreChangedEvent> MyStoreChangedSub;
        private ISubscription<AppLifecycleEventFinishedLaunching> FinishedLaunchingSub;
        private ISubscription<AppLifecycleEventResume> ResumeSub;
        private ISubscription<StoreUpdateEvent> StoreUpdateSub;
        private ISubscription<TrackingTransparencyCheckEvent> TrackingCheckSub;
        private ISubscription<LanguageResourcesLoadedEvent> LangResourcesLoadedSub;
        private ISubscription<UserStateChangedEvent> UserStateChangedEventSub { get; set; }
        private ISubscription<UpdateAvailableEvent> UpdateAvailableEventSub { get; set; }

        private Store _myStore;
        public Store MyStore
        {
            get { return _myStore; }
            set => SetProperty(ref _myStore, value);
        }
        
        private string _greetingsText;

        public string GreetingsText
        {
            get { return _greetingsText; }
            set => SetProperty(ref _greetingsText, value);
        }

        private bool _hasOffers = false;

        public bool HasOffers
        {
            get { return _hasOffers; }
            set { SetProperty(ref _hasOffers, value); }
        }

        public string AppVersionString => "App Ver. " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")";

        public bool IsLoggedIn => Gateway.Instance.Identity.IsLoggedIn;

        public AppShellViewModel()
        {
            // Tracking has to run before Initialize, because UpdateCurrentStoreInfo reads
            // VersionTracking.IsFirstLaunchEver.
            VersionTracking.Track();
            Initialize();
        }

        public void Initialize()
        {
            var TAG = this + ".Initialize";

            try
            {
                // Commands are created first so the bindings have them even if a later step throws
                // into the catch below.
                SetupCommands();

                UserStateChangedEventSub =
                    MessageBus.Instance.Subscribe<UserStateChangedEvent>(OnUserStateChanged);
                SetGreetingMessage();

                // The store is copied here, before the offer check and the store refresh below,
                // since both read MyStore and throw without it.
                MyStore = Gateway.Instance.MyStore;
                MyStoreChangedSub = MessageBus.Instance.Subscribe<MyStoreChangedEvent>(OnMyStoreChanged);
                _updateNoticeDisplayed = false;
                FinishedLaunchingSub = MessageBus.Instance.Subscribe<AppLifecycleEventFinishedLaunching>(OnLaunchOrResume);
                ResumeSub = MessageBus.Instance.Subscribe<AppLifecycleEventResume>(OnLaunchOrResume);
                StoreUpdateSub = MessageBus.Instance.Subscribe<StoreUpdateEvent>(OnStoreUpdateReceived);
                UpdateAvailableEventSub =
                    MessageBus.Instance.Subscribe<UpdateAvailableEvent>(OnUpdateAvailable);
                TrackingCheckSub = MessageBus.Instance.Subscribe<TrackingTransparencyCheckEvent>(OnTrackingTransparencyCheck);
                LangResourcesLoadedSub = MessageBus.Instance.Subscribe<LanguageResourcesLoadedEvent>(OnLanguageResourcesLoaded);

                // Unspecified is only a placeholder; RecordCurrentTheme overwrites it a few lines down
                // with the current theme.
                _appTheme = AppTheme.Unspecified;

                // With no store chosen, MyStore is null and this throws inside CheckHasOffers, so
                // HasOffers keeps its last value.
                CheckHasOffers();
                RecordCurrentTheme();
                UpdateCurrentStoreInfo();
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        private void SetupCommands()
        {
            var TAG = this + ".Initialize";

            try
            {
                StoreCommand = new Command(StoreAction);
                BarcodescannerCommand = new Command(BarcodescannerAction);
                RateAppCommand = new Command(RateAppAction);
                OpenJobsCommand = new Command(OpenJobsAction);
                BackCommand = new Command(BackCommandAction);
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        public ICommand StoreCommand { get; private set; }

        public async void StoreAction()
        {
            var TAG = this + ".StoreAction";

            try
            {
                // Closing the flyout is queued to the main thread, so it may run after the modal
                // push has started.
                Device.BeginInvokeOnMainThread(() =>
               {
                   Shell.Current.FlyoutIsPresented = false;
               });

                Analytics.Instance.OnNavigateTo("StoreDetailPage");
                await Shell.Current.Navigation.PushModalAsync(new StoreDetailPage());

            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }

        }

        public ICommand BarcodescannerCommand { private set; get; }

        private async void BarcodescannerAction()
        {
            var TAG = this + ".BarcodescannerAction";

            try
            {
                Shell.Current.FlyoutIsPresented = false;

                // Android is asked again whenever the status is not granted. iOS asks only while
                // the status is Unknown and otherwise offers the settings page, because the system
                // prompt is not shown twice there.
                Plugin.Permissions.Abstractions.PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // android only
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // The request is awaited with .Result on a pool thread, so the permission
                        // dialog does not block the UI thread.
                        await Task.Run(() =>
                        {
                            status = CrossPermissions.Current.RequestPermissionAsync<CameraPermission>().Result;
                        });
                    }

                    // iOS only
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // Permission not yet requested
                        if (status == Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                        {
                            //Do request
                            await Task.Run(() =>
                            {
                                status = CrossPermissions.Current.RequestPermissionAsync<CameraPermission>().Result;
                            });
                        }

                        // Denied or restricted
                        else
                        {
                            if (await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["AppShellBarcodeCameraPermissionPromptTitle"], (string)Application.Current.Resources["AppShellBarcodeCameraPermissionPromptMessage"], (string)Application.Current.Resources["AppShellBarcodeCameraPermissionPromptAnswerSettings"], (string)Application.Current.Resources["AppShellBarcodeCameraPermissionPromptAnswerCancel"]))
                            {
                                CrossPermissions.Current.OpenAppSettings();
                            }
                        }
                    }
                }

                // The scanner opens only when the status is granted after the request. The
                // settings route never sets it to granted, so the user has to tap again on return.
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    Analytics.Instance.OnNavigateTo("BarcodeScannerPage");
                    await Shell.Current.Navigation.PushModalAsync(new BarcodeScannerPage(""), true);
                }
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        public ICommand RateAppCommand { private set; get; }

        private async void RateAppAction()
        {
            var TAG = this + ".RateAppAction";

            try
            {
                Shell.Current.FlyoutIsPresented = false;

                Analytics.Instance.OnNavigateTo("AppReview");

                // Huawei devices on Android get the app gallery link instead of the in-app review
                // prompt.
                if (Device.RuntimePlatform == Device.Android && DeviceInfo.Manufacturer.ToLower().Equals("huawei"))
                {
                    Browser.OpenAsync("https://short.example/app-gallery");
                }
                else
                {
                    CrossStoreReview.Current.RequestReview();
                }
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        public ICommand OpenJobsCommand { private set; get; }

        private void OpenJobsAction()
        {
            var TAG = this + ".OpenJobsAction";

            try
            {
                Shell.Current.FlyoutIsPresented = false;
                Browser.OpenAsync("https://jobs.shop.example/");
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        public ICommand BackCommand { private set; get; }

        private async void BackCommandAction()
        {
            var TAG = this + ".BackCommandAction";

            try
            {
                await Shell.Current.Navigation.PopAsync(true);
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        public void SetGreetingsText(string name)
        {
            var TAG = this + ".SetGreetingsText";

            try
            {
                var greetingsStr = "";
                // Hours run 0 to 23. The three checks overwrite each other in order: 6-11 morning,
                // 12-17 midday, 18-23 and 0-5 evening. For example, 14 passes the first two checks
                // and then fails the third.
                var currentTime = DateTime.Now.TimeOfDay.Hours;

                if (currentTime >= 6)
                {
                    greetingsStr = LanguageManager.Instance.GetResource("AppShellGreetingMorning");
                }

                if (currentTime >= 12)
                {
                    greetingsStr = LanguageManager.Instance.GetResource("AppShellGreetingMidDay");
                }

                if (currentTime >= 18 || currentTime < 6)
                {
                    greetingsStr = LanguageManager.Instance.GetResource("AppShellGreetingEvening");
                }

                // The name arrives with a leading space or as an empty string, giving for example
                // "Greeting Anna!" or "Greeting!".
                GreetingsText = greetingsStr + name + "!";
                RaisePropertyChanged("GreetingsText");
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        public void RecordCurrentTheme()
        {
            var TAG = this + ".RecordCurrentTheme";

            try
            {
                // OnLaunchOrResume compares against it to spot a theme change.
                _appTheme = AppInfo.RequestedTheme;
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        public void SetGreetingMessage()
        {
            var TAG = this + ".SetGreetingMessage";

            try
            {
                var user = Gateway.Instance.Identity.User;

                // An offline user who is not logged in still gets greeted by name. The name is
                // dropped only while online and logged out, or when there is no user.
                if (user == null || (!Gateway.Instance.Identity.IsLoggedIn && Gateway.Instance.IsOnline))
                {
                    SetGreetingsText("");
                }
                else
                {
                    SetGreetingsText(" " + user.GivenName);
                }
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        private void OnUserStateChanged(UserStateChangedEvent obj)
        {
            var TAG = this + ".OnUserStateChanged";

            try
            {
                // Same rule as SetGreetingMessage, applied to the user sent with the event.
                if (obj.User == null || (!obj.IsLoggedIn && Gateway.Instance.IsOnline))
                {
                    SetGreetingsText("");
                }
                else
                {
                    SetGreetingsText(" " + obj.User.GivenName);
                }
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        private void OnMyStoreChanged(MyStoreChangedEvent e)
        {
            var TAG = this + ".OnMyStoreChanged";

            try
            {
                // If the assignment fails, the outer steps still run, but MyStore may then be the
                // old store or null.
                try
                {
                    MyStore = e.Store;
                }
                catch (Exception ex)
                {
                    Track.Exception(TAG, ex);
                }

                CheckHasOffers();
                RecordCurrentTheme();

                // The toast reads MyStore after the assignment, so it names the new store.
                Toast.MakeText($"{Application.Current.Resources["AppShellToastWelcomeText"]} {MyStore.Name}!", 3);
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        private void OnLaunchOrResume(AppLifecycleEventStart e)
        {
            var TAG = this + ".OnLaunchOrResume";

            try
            {
                if (MyStore != null)
                {
                    // Localised opening-hour texts are used only once the resources have loaded;
                    // otherwise the German defaults below apply.
                    if (Application.Current.Resources.Any() && Application.Current.Resources.ContainsKey("ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"))
                    {
                        MyStore.SetCurrentDayOpeningHours((string)Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"], (string)Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoOpenTillClosingText"], (string)Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoTodayClosedText"]);
                    }
                    else
                    {
                        MyStore.SetCurrentDayOpeningHours("Heute bis", "Uhr geöffnet", "Heute geschlossen");
                    }

                    // SetCurrentDayOpeningHours changes the store object in place, so the binding
                    // is told about it by hand.
                    RaisePropertyChanged("MyStore");
                }

                // The theme and greeting are refreshed on the main thread because time of day and
                // theme can change while the app is in the background.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (AppInfo.RequestedTheme != _appTheme)
                    {
                        RecordCurrentTheme();
                    }

                    SetGreetingMessage();
                });

                LanguageManager.Instance.TrackCurrentLanguage();
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public void CheckHasOffers()
        {
            var TAG = this + ".CheckHasOffers";

            try
            {
                // Bkz identifies the store. A store is treated as having offers unless it is
                // listed without them.
                if (Gateway.Instance.StoreUpdate.StoreWithoutOffers(MyStore.Bkz))
                {
                    HasOffers = false;
                }
                else
                {
                    HasOffers = true;
                }
            }
            catch (Exception e)
            {
                Track.Exception(TAG, e);
            }
        }

        private void OnStoreUpdateReceived(StoreUpdateEvent e)
        {
            // This tag is shared with CheckHasOffers, so logged errors from this handler show
            // under that name.
            var TAG = this + ".CheckHasOffers";

            try
            {
                // An update for any other store leaves HasOffers as it is.
                if (e.Bkz.Equals(MyStore.Bkz) && e.IsNotAdvertising)
                {
                    HasOffers = false;
                }
                else if (e.Bkz.Equals(MyStore.Bkz))
                {
                    HasOffers = true;
                }

                // A closed store sends the user back to onboarding to pick another. Offline they
                // only see an alert, since onboarding needs the network.
                if (e.Bkz.Equals(MyStore.Bkz) && e.IsClosed)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {

                        Analytics.Instance.OnNavigateTo("OnBoardingPage");

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Shell.Current.Navigation.PushModalAsync(new OnBoardingPage());
                        });
                    }
                    else
                    {

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Application.Current.MainPage.DisplayAlert((string)Application.Current.Resources["AppShellOfflineAlertTitle"], (string)Application.Current.Resources["AppShellOfflineAlertMessage"], (string)Application.Current.Resources["ViewsBaseDefaultOkButtonText"]);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        private static object _syncRoot = new Object();
        private bool _updateNoticeDisplayed;
        private AppTheme _appTheme;

        private async void OnUpdateAvailable(UpdateAvailableEvent obj)
        {
            var TAG = this + ".OnUpdateAvailable";

            try
            {
                if (obj != null)
                {
                    var versionInfo = obj.VersionInfo;
                    // Both build strings have to be whole numbers; otherwise int.Parse throws and
                    // no notice is shown.
                    var localVersionNumber = int.Parse(AppInfo.BuildString);
                    var updateVersionNumber = int.Parse(versionInfo.BuildNumber);

                    // The lock and the flag make sure only one notice is shown per view model,
                    // even when launch and resume both send update events.
                    lock (_syncRoot)
                    {
                        if ((updateVersionNumber > localVersionNumber) && (_updateNoticeDisplayed == false))
                        {
                            _updateNoticeDisplayed = true;

                            // Mandatory has to hold a value, or reading .Value throws.
                            if (versionInfo.Mandatory.Value)
                            {
                                Analytics.Instance.OnNavigateTo("MandatoryUpdate");

                                // iOS below 14 uses shell routing instead of a modal push for the
                                // mandatory update page.
                                if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major < 14)
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await Shell.Current.GoToAsync("/MandatoryUpdate");
                                    });
                                }
                                else
                                {
                                    if (Device.RuntimePlatform == Device.Android)
                                    {
                                        // This blocks the calling thread for one second while
                                        // holding the lock, before the page is queued.
                                        System.Threading.Thread.Sleep(1000); // 1s delay on android
                                    }

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await Shell.Current.Navigation.PushModalAsync(new MandatoryUpdatePage());
                                    });
                                }

                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        var actionSheetConfig = new ActionSheetConfig();

                                        if (Device.RuntimePlatform == Device.Android)
                                        {
                                            actionSheetConfig.Message = "";
                                            actionSheetConfig.Title = "Version " + versionInfo.VersionNumber + " verfügbar! Jetzt aktualisieren?";
                                        }
                                        else
                                        {
                                            actionSheetConfig.Title = "Update verfügbar";
                                            actionSheetConfig.Message = "Version " + versionInfo.VersionNumber + " ist verfügbar! Möchtest Du jetzt aktualisieren?";
                                        }

                                        actionSheetConfig.Options.Add(new ActionSheetOption("Ja", (() =>
                                        {
                                            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Manufacturer.ToLower().Equals("huawei"))
                                            {
                                                Browser.OpenAsync("https://short.example/app-gallery");
                                            }

                                            if (Device.RuntimePlatform == Device.Android && !DeviceInfo.Manufacturer.ToLower().Equals("huawei"))
                                            {
                                                CrossStoreReview.Current.OpenStoreListing("<android-app-id>");
                                            }

                                            if (Device.RuntimePlatform == Device.iOS)
                                            {
                                                CrossStoreReview.Current.OpenStoreListing("<ios-app-id>");
                                            }

                                        }), null));
                                        actionSheetConfig.Cancel = new ActionSheetOption("Nein", null, null);
                                        UserDialogs.Instance.ActionSheet(actionSheetConfig);
                                    }
                                    catch (Exception ex)
                                    {
                                        Track.Exception(TAG, ex);
                                    }

                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        private void OnTrackingTransparencyCheck(TrackingTransparencyCheckEvent e)
        {
            var TAG = this + ".OnTrackingTransparencyCheck";

            try
            {
                // Once a tracking choice has been stored, the sheet is not shown again.
                if (StorageService.Instance.GetTrackingState())
                {
                    return;
                }

                var actionSheetConfig = new ActionSheetConfig();

                actionSheetConfig.Message = "";
                actionSheetConfig.Title = (string)Application.Current.Resources["AppShellTrackingActionSheetTitle"];

                // Each choice maps to an ATT status: third-party tracking to Authorized,
                // first-party only to Restricted, and cancel to Denied.
                actionSheetConfig.Options.Add(new ActionSheetOption((string)Application.Current.Resources["AppShellTrackingActionSheetThirdParty"], (() =>
                {
                    MessageBus.Instance.Publish<TrackingTransparencyPermissionEvent>(new TrackingTransparencyPermissionEvent(CrossATTStatus.Authorized, false));
                }), null));

                actionSheetConfig.Options.Add(new ActionSheetOption((string)Application.Current.Resources["AppShellTrackingActionSheetFirstParty"], (() =>
                {
                    MessageBus.Instance.Publish<TrackingTransparencyPermissionEvent>(new TrackingTransparencyPermissionEvent(CrossATTStatus.Restricted, false));
                }), null));

                actionSheetConfig.Cancel = new ActionSheetOption((string)Application.Current.Resources["AppShellTrackingActionSheetDisable"], (() =>
                {
                    MessageBus.Instance.Publish<TrackingTransparencyPermissionEvent>(new TrackingTransparencyPermissionEvent(CrossATTStatus.Denied, false));
                }), null);

                UserDialogs.Instance.ActionSheet(actionSheetConfig);
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }
        
        private void OnLanguageResourcesLoaded(LanguageResourcesLoadedEvent e)
        {
            string TAG = this + ".OnLanguageResourcesLoaded";

            try
            {
                SetGreetingMessage();
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }
        
        private void UpdateCurrentStoreInfo()
        {
            string TAG = this + ".UpdateCurrentStoreInfo";

            try
            {
                // The value is DateTime.Now ticks written as a decimal string.
                var lastRefreshTimeStr = Gateway.Instance.Storage.LocalDrive.LoadGeneralItem("last_store_refresh");

                if (!string.IsNullOrEmpty(lastRefreshTimeStr))
                {
                    var ticks = long.Parse(lastRefreshTimeStr);
                    var lastStoreRefreshTime = new DateTime(ticks);

                    // A refresh runs at most once every 7 days. For example, a value saved 8 days
                    // ago triggers one.
                    if (lastStoreRefreshTime < DateTime.Now.Subtract(TimeSpan.FromDays(7)))
                    {
                        // The refresh is not awaited, and the timestamp is saved straight away, so
                        // a refresh that fails still counts as done for the next 7 days.
                        Task.Factory.StartNew(() =>
                        {
                            Gateway.Instance.Store.RefreshCurrentStore();
                        });

                        Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("last_store_refresh", $"{DateTime.Now.Ticks}");
                    }
                }
                else
                {
                    // On the very first launch no refresh runs and no timestamp is saved, so the
                    // 7-day cycle starts on a later launch.
                    if (VersionTracking.IsFirstLaunchEver == false)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            Gateway.Instance.Store.RefreshCurrentStore();
                        });

                        Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("last_store_refresh", $"{DateTime.Now.Ticks}");
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }
    }
}
