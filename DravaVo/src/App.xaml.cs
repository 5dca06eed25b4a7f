/*
 * Bootstraps the Xamarin.Forms application. The constructor sends unhandled exceptions, unobserved
 * task exceptions, non-binding Forms log messages and SVG failures to Sentry, starts App Center
 * analytics, shows StartPage, applies a light or dark resource dictionary and subscribes to three
 * MessageBus events. The lifecycle overrides publish matching AppLifecycleEvent messages on the
 * shared MessageBus singleton and forward start, sleep and resume to ServiceManager and the
 * analytics instance. OnStart registers deep links, each as an AppLinkEntry plus a named URI in
 * ServiceManager. Incoming links arrive either from the platform through OnAppLinkRequestReceived
 * or as AppLifecycleEventAppLink bus messages. A separate handler re-initializes analytics from
 * the tracking-permission status, with an ID and tracking flag chosen by that status.
 */
using QualaLia.Models;
using DravaVo.Base;
using DravaVo.Base.Permissions;
using DravaVo.Features.Language;
using DravaVo.Features.Push;
using DravaVo.Features.StartPage.Views;
using DravaVo.Resources;
using DravaVo.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Extensions.Svg;
using Xamarin.Forms.Xaml;
using EventBus;
using EventBus.Interfaces;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.Models;
using VelvaRia.Storage;
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;
using OneSignalSDK.Xamarin;
using OneSignalSDK.Xamarin.Core;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Schemas;
using Xamarin.Forms.Internals;
using Sentry;

namespace DravaVo
{
    public partial class App : Application
    {
        /// <summary>
        /// Added as the appName key value to every deep link built in RegisterDeeplinks.
        /// </summary>
        public static string AppName = "SVCAPP";
        public static string AppTheme { get; set; }

        /// <summary>
        /// Handles returned by MessageBus.Subscribe in the constructor, kept as fields so they stay
        /// referenced for the App's lifetime.
        /// </summary>
        private ISubscription<AppLifecycleEventAppLink> AppLinkSub;
        private ISubscription<AppLifecycleEventStartupComplete> AppStartupCompleteSub;
        private ISubscription<TrackingTransparencyPermissionEvent> TrackingEventSub;

        public App()
        {
            // Hooked first in the constructor, so exceptions from the later initialization steps
            // are also reported; the as-cast yields null when the thrown object is not an
            // Exception.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                SentrySdk.CaptureException(e.ExceptionObject as Exception);
            };

            // Forwards Xamarin.Forms internal log output to Sentry as warnings, with the category
            // as a prefix; messages in the Binding category are filtered out, so binding
            // diagnostics are never sent.
            Xamarin.Forms.Internals.Log.Listeners.Add(new Xamarin.Forms.Internals.DelegateLogListener((category, message) =>
            {
                if (!category.Equals("Binding"))
                {
                    SentrySdk.CaptureMessage($"{category} {message}", level: SentryLevel.Warning);
                }
            }));

            // SetObserved marks the exception as handled once it has been reported, so the
            // runtime's unobserved-exception escalation policy does not apply to it.
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                SentrySdk.CaptureException(e.Exception);            
                e.SetObserved();
            };

            // SetTheme later assigns a new dictionary to Current.Resources, so any resources
            // InitializeComponent puts into Resources are replaced at that point.
            InitializeComponent();

            // Enables the experimental AppTheme, CarouselView and IndicatorView features; this
            // runs before StartPage is created.
            Device.SetFlags(new[] { "AppTheme_Experimental", "CarouselView_Experimental", "IndicatorView_Experimental" });

            SvgImage.RegisterAssembly();
            // SVG failures raised through ExceptionEvent are sent to Sentry like other exceptions.
            SvgImage.ExceptionEvent += (sender, e) =>
            {
                SentrySdk.CaptureException(e.SvgImageException);
            };

            // One semicolon-separated string carries the iOS and Android identifiers, and App
            // Center uses the entry for the running platform; only the Analytics service is
            // started.
            Microsoft.AppCenter.AppCenter.Start($"ios={DravaVo.Resources.AppCenter.ProjectIDLiveiOS};" +
                  $"android={DravaVo.Resources.AppCenter.ProjectIDLiveAndroid};",
                  typeof(Analytics));

            // Runs only on iOS and only on the first launch of each new build as reported by
            // VersionTracking; every later launch of that build skips clearing the launch-screen
            // cache.
            if (VersionTracking.IsFirstLaunchForCurrentBuild && Device.RuntimePlatform == Device.iOS)
                DependencyService.Get<ICrossUpdateHandler>().ClearLaunchScreenCache();

            // Sets PaybackManager to its live environment before the first page is created.
            PaybackManager.Environment = PaybackEnvironment.Live;

            base.MainPage = new StartPage();

            // Applies the theme for the OS appearance at launch; the handler below repeats this
            // each time the OS appearance changes.
            SetTheme(Current.RequestedTheme);

            // An OS theme switch is treated like a resume: AppLifecycleEventResume is published to
            // bus subscribers, then the resource dictionary is replaced and the language resources
            // are reloaded, in that order.
            Application.Current.RequestedThemeChanged += (s, a) =>
            {
                MessageBus.Instance.Publish<AppLifecycleEventResume>(new AppLifecycleEventResume("Resume Event Triggered"));
                SetTheme(a.RequestedTheme);
                LanguageManager.Instance.ReloadLanguageResources();
            };

            // OneSignal is configured in the constructor, so it is set up before OnStart runs.
            SetupOneSignal();

            LanguageManager.Instance.Init();

            // Connects app-link, startup-complete and tracking-permission bus events to the
            // private handlers further down.
            AppLinkSub = MessageBus.Instance.Subscribe<AppLifecycleEventAppLink>(OnAppLifecycleEventAppLink);
            AppStartupCompleteSub = MessageBus.Instance.Subscribe<AppLifecycleEventStartupComplete>(OnAppLifecycleEventStartupComplete);
            TrackingEventSub = MessageBus.Instance.Subscribe<TrackingTransparencyPermissionEvent>(OnTrackingTransparencyPermissionEvent);
        }

        /// <summary>
        /// Runs after the constructor. It shows the loading dialog, publishes the start event,
        /// starts services and analytics, registers deep links except on Huawei devices, loads the
        /// shopping lists and store updates, and publishes FinishedLaunching once after a delay.
        /// </summary>
        protected override void OnStart()
        {
            // BeginInvokeOnMainThread posts the call, so the dialog is shown after this point
            // rather than synchronously within it.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadingDialog.ShowDialog();
            });

            MessageBus.Instance.Publish<AppLifecycleEventStart>(new AppLifecycleEventStart("Start Event Triggered"));
            // Uses the same ServiceManager entry point that OnResume calls.
            ServiceManager.Instance.OnStartOrResume();

            // crash on launch during huawei review 05-01-2021
            if (Xamarin.Essentials.DeviceInfo.Manufacturer.ToUpper().Equals("HUAWEI") == false)
                RegisterDeeplinks();

            // Analytics starts with a fresh random GUID and tracking disabled on every start;
            // OnTrackingTransparencyPermissionEvent may call Init again later with an ID and flag
            // based on the permission status.
            TortaRex.Analytics.Instance.Init(Guid.NewGuid().ToString(), trackingAllowed: false);
            TortaRex.Analytics.Instance.OnStart();


            Gateway.Instance.ShoppingList.LoadShoppingListCollection();
            Gateway.Instance.StoreUpdate.LoadUpdates();

            // The callback returns false, which stops the timer, so FinishedLaunching is published
            // exactly once, 500 ms after OnStart schedules it, on the main thread.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {             
                MessageBus.Instance.Publish<AppLifecycleEventFinishedLaunching>(new AppLifecycleEventFinishedLaunching("Finished Launching Triggered"));
                return false;
            });
        }

        /// <summary>
        /// Publishes the sleep event before notifying analytics; an exception from either call is
        /// caught and passed to Track.Exception under a trace ID built from this instance's
        /// ToString, so it does not leave OnSleep.
        /// </summary>
        protected override void OnSleep()
        {
            string traceId = $"{this}.OnSleep";

            try
            {
                MessageBus.Instance.Publish<AppLifecycleEventSleep>(new AppLifecycleEventSleep("Sleep Event Triggered"));
                TortaRex.Analytics.Instance.OnSleep();

            }
            catch (Exception ex)
            {
                Track.Exception(traceId, ex);
            }
        }

        /// <summary>
        /// Resume order is: publish the bus event, resume the coupon center, restart services
        /// through the same OnStartOrResume used by OnStart, then notify analytics. An exception in
        /// one step skips the steps after it and is logged through Track.Exception.
        /// </summary>
        protected override void OnResume()
        {
            string traceId = $"{this}.OnResume";

            try
            {
                MessageBus.Instance.Publish<AppLifecycleEventResume>(new AppLifecycleEventResume("Resume Event Triggered"));

                Gateway.Instance.CouponCenter.Resume();                

                ServiceManager.Instance.OnStartOrResume();

                TortaRex.Analytics.Instance.OnResume();
            }
            catch (Exception ex)
            {
                Track.Exception(traceId, ex);
            }
        }

        /// <summary>
        /// Replaces the whole application resource dictionary: DarkTheme for Dark, and LightTheme
        /// for both Light and Unspecified. Any other enum value leaves Resources unchanged.
        /// </summary>
        private void SetTheme(OSAppTheme appTheme)
        {
            switch (appTheme)
            {
                case OSAppTheme.Dark:
                    Current.Resources = new DarkTheme();
                    break;
                case OSAppTheme.Light:
                    Current.Resources = new LightTheme();
                    break;
                case OSAppTheme.Unspecified:
                    Current.Resources = new LightTheme();
                    break;
            }
        }

        /// <summary>
        /// Verbose SDK logging with no on-screen alerts. RequiresPrivacyConsent is set before
        /// Initialize, so the SDK waits for consent before sending data, and location sharing is
        /// turned off.
        /// </summary>
        private void SetupOneSignal()
        {
            OneSignal.Default.LogLevel = OneSignalSDK.Xamarin.Core.LogLevel.Verbose;
            OneSignal.Default.AlertLevel = OneSignalSDK.Xamarin.Core.LogLevel.None;
            OneSignal.Default.RequiresPrivacyConsent = true;
            OneSignal.Default.Initialize("YOUR_ONESIGNAL_APP_ID");
            OneSignal.Default.ShareLocation = false;
        }

        /// <summary>
        /// Builds nine deep links. Each one has a title, a description, a URI, IsLinkActive false,
        /// the same thumbnail and three key values (contentType, appName, companyName). Every URI
        /// is registered with ServiceManager under its own name, but it is registered with the
        /// platform AppLinks only when isPlayServiceAvailable is true.
        /// </summary>
        private void RegisterDeeplinks()
        {
            // Play Services are queried only on Android; on every other platform the flag stays
            // true, so those platforms always register with AppLinks.
            bool isPlayServiceAvailable = true;
            if (Device.RuntimePlatform == "Android")
            {
                isPlayServiceAvailable = DependencyService.Get<ICrossGooglePlayServicesHandler>().ArePlayServicesAvailable();
            }

            var homeDeeplink = new AppLinkEntry
            {
                Title = "Vorteile & Services",
                Description = "Entdecke die vielen Vorteile und Services von Markthaus!",
                AppLinkUri = new Uri("https://www.markthaus.example/markt/"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            homeDeeplink.KeyValues.Add("contentType", "HOME");
            homeDeeplink.KeyValues.Add("appName", AppName);
            homeDeeplink.KeyValues.Add("companyName", "Markthaus GmbH");
            // The ServiceManager registration runs even when AppLinks registration is skipped
            // below, so the name-to-URI mapping exists on devices without Play Services too.
            ServiceManager.Instance.RegisterDeeplinkUri("Homepage", homeDeeplink.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(homeDeeplink);
            }


            var paybackDeeplink = new AppLinkEntry
            {
                Title = "PAYBACK Punkte sammeln bei Markthaus",
                Description = "PAYBACK und Markthaus bietet Dir eine ganze Menge",
                AppLinkUri = new Uri("https://www.markthaus.example/payback/"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            paybackDeeplink.KeyValues.Add("contentType", "PAYBACK");
            paybackDeeplink.KeyValues.Add("appName", AppName);
            paybackDeeplink.KeyValues.Add("companyName", "Markthaus GmbH");
            ServiceManager.Instance.RegisterDeeplinkUri("Payback", paybackDeeplink.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(paybackDeeplink);
            }


            var paybackEvoucherDeeplink = new AppLinkEntry
            {
                Title = "Digitale Einkaufsgutscheine",
                Description = "Zur Verrechnung mit deinem Einkaufswert an der Kasse\n\n",
                AppLinkUri = new Uri("https://www.markthaus.example/payback/einkaufsgutscheine/"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            // Shares contentType PAYBACK with the payback and eCoupon entries; only the
            // ServiceManager name PaybackEvoucher and the URI set these links apart.
            paybackEvoucherDeeplink.KeyValues.Add("contentType", "PAYBACK");
            paybackEvoucherDeeplink.KeyValues.Add("appName", AppName);
            paybackEvoucherDeeplink.KeyValues.Add("companyName", "Markthaus GmbH");
            ServiceManager.Instance.RegisterDeeplinkUri("PaybackEvoucher", paybackEvoucherDeeplink.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(paybackEvoucherDeeplink);
            }

            var paybackEcouponDeeplink = new AppLinkEntry
            {
                Title = "eCoupons",
                Description = "Noch mehr PAYBACK Punkte im Markt und auf markthaus.example mit Coupons sammeln",
                AppLinkUri = new Uri("https://www.markthaus.example/payback/ecoupon/"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            paybackEcouponDeeplink.KeyValues.Add("contentType", "PAYBACK");
            paybackEcouponDeeplink.KeyValues.Add("appName", AppName);
            paybackEcouponDeeplink.KeyValues.Add("companyName", "Markthaus GmbH");
            ServiceManager.Instance.RegisterDeeplinkUri("PaybackECoupons", paybackEcouponDeeplink.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(paybackEcouponDeeplink);
            }


            var loyaltyDeeplink = new AppLinkEntry
            {
                Title = "Treueaktion",
                Description = "Jetzt freischalten und digitale Treuemarken sammeln!",
                AppLinkUri = new Uri("https://www.markthaus.example/treue/"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            loyaltyDeeplink.KeyValues.Add("contentType", "TREUE");
            loyaltyDeeplink.KeyValues.Add("appName", AppName);
            loyaltyDeeplink.KeyValues.Add("companyName", "Markthaus GmbH");
            ServiceManager.Instance.RegisterDeeplinkUri("Loyalty", loyaltyDeeplink.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(loyaltyDeeplink);
            }


            var scannerDeeplink = new AppLinkEntry
            {
                Title = "Barcode Scanner",
                Description = "Jetzt informationen zu Produkten deines Markthaus Marktes erhalten!",
                AppLinkUri = new Uri("https://www.markthaus.example/markt/suche/"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            scannerDeeplink.KeyValues.Add("contentType", "BARCODE");
            scannerDeeplink.KeyValues.Add("appName", AppName);
            scannerDeeplink.KeyValues.Add("companyName", "Markthaus GmbH");
            ServiceManager.Instance.RegisterDeeplinkUri("Barcode", scannerDeeplink.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(scannerDeeplink);
            }

            var weekPamphlet = new AppLinkEntry
            {
                Title = "Wochenprospekt",
                Description = "Entdecke tolle Angebote in unserem aktuellen Wochenprospekt!",
                AppLinkUri = new Uri("https://www.markthaus.example/markt/wochenprospekte/"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            weekPamphlet.KeyValues.Add("contentType", "OFFERS");
            weekPamphlet.KeyValues.Add("appName", AppName);
            weekPamphlet.KeyValues.Add("companyName", "Markthaus GmbH");
            ServiceManager.Instance.RegisterDeeplinkUri("Offers", weekPamphlet.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(weekPamphlet);
            }

            var whatsAppOffers = new AppLinkEntry
            {
                Title = "Wochenprospekt über WhatsApp",
                Description = "Entdecke tolle Angebote in unserem aktuellen Wochenprospekt!",
                AppLinkUri = new Uri("https://www.markthaus.example/markt/whatsapp-bk"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            // Uses the same contentType OFFERS as weekPamphlet; ServiceManager keeps the two apart
            // by the names Offers and whatsAppOffers.
            whatsAppOffers.KeyValues.Add("contentType", "OFFERS");
            whatsAppOffers.KeyValues.Add("appName", AppName);
            whatsAppOffers.KeyValues.Add("companyName", "Markthaus GmbH");
            ServiceManager.Instance.RegisterDeeplinkUri("whatsAppOffers", whatsAppOffers.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(whatsAppOffers);
            }

            var couponDeeplink = new AppLinkEntry
            {
                Title = "Meine Coupons",
                Description = "Unsere Coupons! Einfach aktivieren und im Markthaus Markt einlösen.",
                AppLinkUri = new Uri("https://www.markthaus.example/coupons/"),
                IsLinkActive = false,
                Thumbnail = ImageSource.FromFile("real_app_logo.png")
            };

            couponDeeplink.KeyValues.Add("contentType", "COUPONS");
            couponDeeplink.KeyValues.Add("appName", AppName);
            couponDeeplink.KeyValues.Add("companyName", "Markthaus GmbH");
            ServiceManager.Instance.RegisterDeeplinkUri("Coupons", couponDeeplink.AppLinkUri.ToString());

            if (isPlayServiceAvailable)
            {
                Current.AppLinks.RegisterLink(couponDeeplink);
            }

        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            string traceId = $"{this}.OnAppLinkRequestReceived";
            base.OnAppLinkRequestReceived(uri);

            Track.Event(traceId, "DeepLink received: " + uri.ToString());

            if ((uri != null) && uri.ToString().StartsWith("real://"))
            {
                ServiceManager.Instance.OpenDeeplinkUri(uri.ToString());
            }
            else
            {
                ServiceManager.Instance.ProcessDeeplink(uri.ToString());
            }
        }

        /// <summary>
        /// Links delivered by the bus take the same route as platform links through
        /// OnAppLinkRequestReceived; a null event or a null Uri is ignored.
        /// </summary>
        private void OnAppLifecycleEventAppLink(AppLifecycleEventAppLink e)
        {
            if ((e != null) && (e.Uri != null))
            {
                OnAppLinkRequestReceived(e.Uri);
            }
        }

        /// <summary>
        /// Called for each TrackingTransparencyPermissionEvent from the bus. A null event returns
        /// at once; otherwise StorageService's tracking state is set to true before the status is
        /// examined, and exceptions go to Track.Exception.
        /// </summary>
        private void OnTrackingTransparencyPermissionEvent(TrackingTransparencyPermissionEvent e)
        {
            string traceId = $"{this}.OnTrackingTransparencyPermissionEvent";

            try
            {
                if (e == null) return;

                StorageService.Instance.SetTrackingState(true);

                // Authorized, NotDetermined and Denied all start analytics with a random ID; only
                // Authorized allows tracking. Unsupported uses the device identifier with tracking
                // allowed. Any other status skips Init.
                if (e.Permission == CrossATTStatus.Authorized || e.Permission == CrossATTStatus.NotDetermined)
                {
                    TortaRex.Analytics.Instance.Init(Guid.NewGuid().ToString(), trackingAllowed: e.Permission == CrossATTStatus.Authorized);
                }
                else if (e.Permission == CrossATTStatus.Denied)
                {
                    TortaRex.Analytics.Instance.Init(Guid.NewGuid().ToString(), trackingAllowed: false);
                }
                else if (e.Permission == CrossATTStatus.Unsupported)
                {
                    // In the Unsupported case the identifier comes from the platform
                    // IDeviceIdentifierService instead of a new GUID.
                    string deviceId = DependencyService.Get<IDeviceIdentifierService>().GetIdentifier();
                    TortaRex.Analytics.Instance.Init(deviceId, trackingAllowed: true);
                }

            }
            catch (Exception ex)
            {
                Track.Exception(traceId, ex);
            }
        }

        /// <summary>
        /// Schedules a one-shot permission check 1000 ms after startup completes, only on iOS 14 or
        /// later and on Android. Older iOS versions and other platforms skip it, leaving analytics
        /// as OnStart initialized it.
        /// </summary>
        private void OnAppLifecycleEventStartupComplete(AppLifecycleEventStartupComplete e)
        {
            string traceId = $"{this}.OnAppLifecycleEventStartupComplete";

            try
            {
                if (Device.RuntimePlatform == Device.iOS && (Xamarin.Essentials.DeviceInfo.Version.Major >= 14))
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                    {
                        // On iOS the check is dispatched to the main thread inside the timer
                        // callback; the Android branch calls it directly from the timer callback.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<ITrackingTransparency>().CheckTrackingPermission();
                        });

                        return false;
                    });
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                    {
                        DependencyService.Get<ITrackingTransparency>().CheckTrackingPermission();

                        return false;
                    });
                }
            }
            catch (Exception ex)
            {
                Track.Exception(traceId, ex);
            }
        }
    }
}
