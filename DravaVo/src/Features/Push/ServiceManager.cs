/*
 * Keeps push, location and deep-link state in step with the app for the whole process, through one
 * lazily created shared instance. Creating it subscribes to the launch and user-updated events on
 * the message bus and to push subscription changes. Those handlers, and the start/resume hook,
 * check stored consent against what the SDKs and the OS report. They also copy the push player id
 * onto the backend app user and start the periodic geofence jobs. Deep links are registered as
 * target-to-URI pairs, matched with the query string removed, and then sent to
 * `NavigateToDeepLink`, which maps each target prefix to a Shell route on the main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EventBus;
using EventBus.Interfaces;
using TortaRex;
using Real.PAYBACK.Integration;
using Real.MELBENO;
using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Model;
using DravaVo.Base;
using DravaVo.Features.BarcodeScanner.Views;
using DravaVo.Features.Push.Helpers;
using DravaVo.Resources;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.Models;
using VelvaRia.Storage;
using VelvaRia.Storage.Models;
using VelvaRia.WeeklyOffers;
using VelvaRia.WeeklyOffers.Models;
using Shiny;
using Shiny.Jobs;
using Shiny.Locations;
using Shiny.Notifications;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;


using System.Collections.Generic;
using OneSignalSDK.Xamarin;
using OneSignalSDK.Xamarin.Core;
using System.Threading;

namespace DravaVo.Features.Push
{
    public class ServiceManager
    {
        /// <summary>
        /// Maps a lower-cased target name to its registered URI. It stays null until the first
        /// `RegisterDeeplinkUri` call, so each lookup method checks for null first, except
        /// `RemoveDeeplinkUri`.
        /// </summary>
        private Dictionary<string, string> _registeredUris;

        /// <summary>
        /// Set by the launch handler and never reset. On Android, `OpenDeeplinkUri` polls it so
        /// that navigation waits until launch has finished.
        /// </summary>
        private bool _hasFinishedLaunching;

        private static object _syncRoot = new Object();
        private static ServiceManager _instance = null;
        /// <summary>
        /// The lock makes sure only one instance is built even when threads race on first access.
        /// The event subscriptions exist only after this first access, so the instance has to be
        /// touched before the launch event is published for that event to reach it.
        /// </summary>
        public static ServiceManager Instance
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new ServiceManager();
                    }
                }

                return _instance;
            }
        }

        private ISubscription<AppLifecycleEventFinishedLaunching> AppFinishedLaunchingSub;
        private ISubscription<AppUserUpdatedEvent> AppUserUpdatedSub;

        /// <summary>
        /// The subscription objects are kept in fields, so the bus handlers live as long as the
        /// singleton. The push state handler is attached directly to the OneSignal default
        /// instance.
        /// </summary>
        private ServiceManager()
        {
            _hasFinishedLaunching = false;
            AppFinishedLaunchingSub = MessageBus.Instance.Subscribe<AppLifecycleEventFinishedLaunching>(OnAppLifecycleEventFinishedLaunch);
            AppUserUpdatedSub       = MessageBus.Instance.Subscribe<AppUserUpdatedEvent>(OnAppUserUpdated);

            OneSignal.Default.PushSubscriptionStateChanged += OnPushSubscriptionStateChanged;
        }

        /// <summary>
        /// Called from the app's start and resume paths. Any exception is logged and not rethrown,
        /// so a failure here never breaks start or resume.
        /// </summary>
        public void OnStartOrResume()
        {
            var tag = this + ".OnStartOrResume";
            try
            {
                if(!IsOneSignalConsentValid())
                {
                    RecoverOneSignal();
                }
                // On non-Android platforms the named weekly geofence job is run once per new
                // build. On Android, job scheduling goes through `AndroidJobHandler` from the
                // launch handler instead. The fresh `CancellationToken` is never cancelled.
                if (VersionTracking.IsFirstLaunchForCurrentBuild && DeviceInfo.Platform != DevicePlatform.Android)
                    ShinyHost.Resolve<IJobManager>().Run("WeeklyGeofenceCallJobs", new CancellationToken());
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Runs once when the bus reports that launch has finished. It repairs location consent,
        /// syncs the push player id, starts Android jobs in the background and logs the monitored
        /// geofences.
        /// </summary>
        private void OnAppLifecycleEventFinishedLaunch(AppLifecycleEventFinishedLaunching e)
        {
            var tag = this + ".OnAppLifecycleEventFinishedLaunch";
            try
            {
                // Set first so that a deep link waiting on Android can proceed even if a later
                // step in this handler throws.
                _hasFinishedLaunching = true;

                // A consent mismatch, or the first launch of a new build, triggers a new location
                // access request (see `IsLocationConsentValid`).
                if(!IsLocationConsentValid())
                {
                    RecoverLocation();
                }

                // This player-id sync also appears in `OnAppUserUpdated` and
                // `OnPushSubscriptionStateChanged`. If no app user is loaded yet, it looks one up
                // by player id. Otherwise it writes the id onto the loaded user and saves.
                if(OneSignal.Default.PushSubscriptionState != null && !string.IsNullOrEmpty(OneSignal.Default.PushSubscriptionState.userId))
                {
                    if (Gateway.Instance.AppUser.Data == null)
                    {
                        Gateway.Instance.AppUser.GetViaOneSignalPlayerId(OneSignal.Default.PushSubscriptionState.userId);
                    }
                    else
                    {
                        Gateway.Instance.AppUser.Data.OneSignalPlayerId = OneSignal.Default.PushSubscriptionState.userId;
                        Gateway.Instance.AppUser.SaveChanges();
                    }
                }
                // The Android job check runs only where Google Play Services are available, and
                // not for the one excluded manufacturer. It is started with `Task.Run`, so the
                // launch handler does not wait for storage reads or job starts.
                if (DeviceInfo.Platform == DevicePlatform.Android && !(DeviceInfo.Manufacturer.ToUpper().Equals("HUAWEI")) && DependencyService.Get<ICrossGooglePlayServicesHandler>().ArePlayServicesAvailable())
                {
                    Task.Run(AndroidJobHandler);
                }

                // `.Result` blocks until Shiny returns the monitored regions. The log gets the
                // count followed by each identifier on its own CRLF-terminated line. With two
                // regions "a" and "b", that gives "2\r\na\r\nb\r\n".
                var geofences = ShinyHost.Resolve<IGeofenceManager>().GetMonitorRegions().Result;
                var radarIds = "";
                if(geofences != null && geofences.Any())
                {
                    foreach(var geo in geofences)
                    {
                        radarIds += geo.Identifier + "\r\n";
                    }
                }
                
                Track.Info(tag, $"Geofences Montiored: {geofences?.Count()}\r\n{radarIds}");
            }
            catch (Exception ex)
            {
                Track.Exception( tag, ex );
            }
        }

        /// <summary>
        /// Reacts to every app-user change on the bus. The player-id sync runs only for a new user
        /// or a logout. The analytics user id and the one-time onboarding event are handled on
        /// every call.
        /// </summary>
        private void OnAppUserUpdated(AppUserUpdatedEvent e)
        {
            var tag = this + ".OnAppUserUpdated";

            try
            {
                //1. Update OneSignal UserId in AppBackend AppUser when a new user was created
                if(e.IsNewUser || e.IsLogout)
                {
                    // Same sync as in the launch handler, but limited to user creation and logout,
                    // where the backend user record has just been replaced.
                    if (OneSignal.Default.PushSubscriptionState != null && !string.IsNullOrEmpty(OneSignal.Default.PushSubscriptionState.userId))
                    {
                        if (Gateway.Instance.AppUser.Data == null)
                        {
                            Gateway.Instance.AppUser.GetViaOneSignalPlayerId(OneSignal.Default.PushSubscriptionState.userId);
                        }
                        else
                        {
                            Gateway.Instance.AppUser.Data.OneSignalPlayerId = OneSignal.Default.PushSubscriptionState.userId;
                            Gateway.Instance.AppUser.SaveChanges();
                        }
                    }
                }

                //2. Update Analytics with AppUser Context
                if (Gateway.Instance.AppUser.Data != null)
                {
                        // Analytics gets the backend user id only once user data is loaded, so
                        // earlier updates leave it unset.
                        Analytics.Instance.SetAppUserId(Gateway.Instance.AppUser.Data.Id);
                }

                //3. Report initial store as onboarding_complete event
                var onboardingCompleted = Gateway.Instance.Storage.LocalDrive.LoadGeneralItem(CustomEvents.InitialStoreSelected);
                //old users have some kind of inconsistency. in order to avoid crashes, we check if the value loaded.
                if (!string.IsNullOrEmpty(onboardingCompleted) && Gateway.Instance.MyStore != null)
                {
                    var p = new Dictionary<string, string>()
                    {
                        {
                            CustomEventProperties.StoreBKZ, Gateway.Instance.MyStore.Bkz
                        }
                    };

                    Analytics.Instance.OnCustomEvent(CustomEvents.InitialStoreSelected, p);
                    // The stored flag is deleted after reporting, so the initial-store event is
                    // sent at most once per stored flag. If `MyStore` is still null, the flag is
                    // kept and a later user update reports it.
                    Gateway.Instance.Storage.LocalDrive.DeleteGeneralItem(CustomEvents.InitialStoreSelected);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Returns true only when the stored value is exactly the lower-case string "true". A
        /// missing item, any other value or a storage exception all count as not complete.
        /// </summary>
        public bool IsOnBoardingComplete()
        {
            var tag = this + ".IsOnBoardingComplete";
            try
            {
                var complete = Gateway.Instance.Storage.LocalDrive.LoadGeneralItem("onboarding_completed");
                if(!string.IsNullOrEmpty(complete) && complete.Equals("true"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return false;
        }

        /// <summary>
        /// Persists the flag that `IsOnBoardingComplete` reads. Until it is written,
        /// `IsLocationConsentValid` skips its check entirely.
        /// </summary>
        public void SetOnBoardingComplete()
        {
            var tag = this + ".SetOnBoardingComplete";
            try
            {
                Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("onboarding_completed", "true");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Valid means the stored consent and both SDK flags (privacy consent and push enabled)
        /// agree: all three true or all three false. Example: stored consent true, privacy consent
        /// true, push disabled gives false. Mixed states and exceptions also return false.
        /// </summary>
        public bool IsOneSignalConsentValid()
        {
            var tag = this + ".ValidateOneSignalConsentStatus";
            try
            {
                var consentGiven = Gateway.Instance.Storage.GetOneSignalConsent();

                Track.Info(tag, $"Consent given: {consentGiven}");
                if (consentGiven && OneSignal.Default.PrivacyConsent && OneSignal.Default.PushEnabled)
                {
                    Track.Success(tag, "SDK Status and Consent match.");
                    return true;
                }
                else if (!consentGiven && !OneSignal.Default.PrivacyConsent && !OneSignal.Default.PushEnabled)
                {
                    // The user declined and the SDK is fully off, which is also treated as
                    // consistent.
                    Track.Success(tag, "SDK Status and Consent match.");
                    return true;
                }
                else
                {
                    Track.Failed(tag, "SDK Status and Consent do not match.");
                }

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

            return false;
        }

        /// <summary>
        /// Repairs only one direction of mismatch. When stored consent is true, it turns on
        /// whichever SDK flags are off. When stored consent is false, it returns without changing
        /// the SDK, even if the SDK is on.
        /// </summary>
        private void RecoverOneSignal()
        {
            var tag = this + ".RecoverOneSignal";
            try
            {
                if (!Gateway.Instance.Storage.GetOneSignalConsent())
                {
                    return;
                }

                if (!OneSignal.Default.PrivacyConsent)
                {
                    OneSignal.Default.PrivacyConsent = true;
                }
                if (!OneSignal.Default.PushEnabled)
                {
                    OneSignal.Default.PushEnabled = true;
                }

                // Calls the subscription handler directly, so the player id is synced right away
                // instead of waiting for the SDK to raise the event.
                OnPushSubscriptionStateChanged(this, OneSignal.Default.PushSubscriptionState);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// `async void`: the caller gets control back at the first await and cannot observe
        /// completion. Send failures are caught and logged here.
        /// </summary>
        public async void SetOneSignalTag(string key, string value)
        {
            var tag = this + ".SetOneSignalTag";
            try
            {
                await OneSignal.Default.SendTag(key, value);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Ignores the `state` argument and reads the current SDK subscription state instead.
        /// Because of this, calling it from `RecoverOneSignal` with any state has the same effect.
        /// </summary>
        private void OnPushSubscriptionStateChanged(object sender, PushSubscriptionState state)
        {
            var tag = this + ".OnPushSubscriptionStateChanged";
            try
            {
                if (OneSignal.Default.PushSubscriptionState != null && !string.IsNullOrEmpty(OneSignal.Default.PushSubscriptionState.userId))
                {
                    if (Gateway.Instance.AppUser.Data == null)
                    {
                        Gateway.Instance.AppUser.GetViaOneSignalPlayerId(OneSignal.Default.PushSubscriptionState.userId);
                    }
                    else
                    {
                        Gateway.Instance.AppUser.Data.OneSignalPlayerId = OneSignal.Default.PushSubscriptionState.userId;
                        Gateway.Instance.AppUser.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Compares stored location consent with the OS "location always" permission. Granted with
        /// consent, or not granted without consent, is a match. Mixed states, the first launch of a
        /// new build and exceptions return false, which makes the launch handler call
        /// `RecoverLocation`.
        /// </summary>
        public bool IsLocationConsentValid()
        {
            var tag = this + ".IsLocationConsentValid";
            try
            {
                // Before onboarding is complete, there is no consent decision to check against, so
                // it reports valid and no permission request happens.
                if (!IsOnBoardingComplete()) return true;

                var consentGiven = Gateway.Instance.Storage.GetRadarConsent();

                Track.Info(tag, $"Consent given: {consentGiven}");
                // Any new build forces a re-check. The consent value is still logged above before
                // returning.
                if(VersionTracking.IsFirstLaunchForCurrentBuild)
                    return false;

                // Runs the permission check on the thread pool and blocks on it. This lets a
                // synchronous method use the async Essentials API.
                var status = Task.Run(() => Permissions.CheckStatusAsync<Permissions.LocationAlways>()).Result;
                if (status == Xamarin.Essentials.PermissionStatus.Granted && consentGiven)
                {
                    Track.Info(tag, "System Status and Consent match");
                    return true;
                }
                else if (status != Xamarin.Essentials.PermissionStatus.Granted && !consentGiven)
                {
                    Track.Info(tag, "System Status and Consent match");
                    return true;
                }
                else
                {
                    Track.Info(tag, "System Status and Consent do not match");
                }

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

            return false;
        }
        /// <summary>
        /// Asks Shiny for geofence access. When the answer is anything other than `Available`,
        /// stored consent is cleared, so the next consent check sees a "not granted, no consent"
        /// match. It never sets consent to true.
        /// </summary>
        private void RecoverLocation()
        {
            var tag = this + ".IsRadarConsentValid";
            try
            {
                var shinygeo = ShinyHost.Resolve<IGeofenceManager>();
                var locationstatus = Task.Run(() => shinygeo.RequestAccess()).Result;
                if (locationstatus != AccessState.Available)
                {
                    Gateway.Instance.Storage.SetRadarConsent(false);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        
        /// <summary>
        /// Blocks on the backend geofence call. A failure is logged and null is returned, so
        /// callers must handle null as well as an empty sequence.
        /// </summary>
        public System.Collections.Generic.IEnumerable<VelreVel.AppBackend.Model.GeofenceRegion> GetAllGeofences()
        {
            var tag = this + ".GetAllGeofences";
            try
            {
                return Task.Run(GeofenceApi.Instance.GetGeofences).Result;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                return null;
            }
        }

        /// <summary>
        /// Entered, exited and lingered share one pattern: log the event, queue a backend geofence
        /// event with the app user id, then send an analytics event. If `AppUser.Data` is null,
        /// reading `Id` throws, and neither the backend event nor the analytics event is sent.
        /// </summary>
        public void OnGeofenceEntered(string regionIdentifier, string geofenceId)
        {
            var tag = this + ".OnGeofenceEntered";
            try
            {
                Track.Event(tag, "Entered: " + geofenceId);

                //queue up geofence Entered event for backend
                 GeofenceApi.Instance.SendGeofenceEvent(Gateway.Instance.AppUser.Data.Id, geofenceId, VelreVel.AppBackend.Model.GeofenceState.Entered);

                // The region identifier goes to analytics, while the backend gets the geofence id.
                Analytics.Instance.OnCustomEvent(CustomEvents.GeofenceEntered, new Dictionary<string, string>() { [CustomEventProperties.GeofenceRegionIdentifier ?? ""] = regionIdentifier });

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Same as `OnGeofenceEntered`, but sends the `Exited` state and the exit analytics event.
        /// </summary>
        public void OnGeofenceExited(string regionIdentifier, string geofenceId)
        {
            var tag = this + ".OnGeofenceExited";
            try
            {
                Track.Event(tag, "Exited: " + geofenceId);
                
                //queue up geofence exited event for backend
                 GeofenceApi.Instance.SendGeofenceEvent(Gateway.Instance.AppUser.Data.Id, geofenceId, VelreVel.AppBackend.Model.GeofenceState.Exited);

                Analytics.Instance.OnCustomEvent(CustomEvents.GeofenceExited, new Dictionary<string, string>() { [CustomEventProperties.GeofenceRegionIdentifier ?? ""] = regionIdentifier });

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Same as `OnGeofenceEntered`, but sends the `Lingered` state and the linger analytics
        /// event.
        /// </summary>
        public void OnGeofenceLingered(string regionIdentifier, string geofenceId)
        {
            var tag = this + ".OnGeofenceLingered";
            try
            {
                Track.Event(tag, "Lingered: " + geofenceId);

                //queue up geofence lingered event for backend
                 GeofenceApi.Instance.SendGeofenceEvent(Gateway.Instance.AppUser.Data.Id, geofenceId, VelreVel.AppBackend.Model.GeofenceState.Lingered);
                
                Analytics.Instance.OnCustomEvent(CustomEvents.GeofenceLingered, new Dictionary<string, string>() { [CustomEventProperties.GeofenceRegionIdentifier ?? ""] = regionIdentifier });

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Decides which Android job to start from tick timestamps stored under the helper's keys.
        /// The weekly job takes priority, and at most one of the two jobs starts per call.
        /// </summary>
        private void AndroidJobHandler()
        {
            var tag = this + ".AndroidJobHandler";
            try
            {
                AndroidJobHelper androidJobHelper = new AndroidJobHelper();
                LocalDrive local = Gateway.Instance.Storage.LocalDrive;

                var lastWeeklyTime = local.LoadGeneralItem(androidJobHelper.WeeklyStorageKey);
                var lastDailyTime = local.LoadGeneralItem(androidJobHelper.DailyStorageKey);

                //start off the very first jobs for fresh installed users on a device
                if (string.IsNullOrEmpty(lastWeeklyTime))
                {
                    //run the weekly location job here
                    androidJobHelper.RunWeeklyJob();
                    // On a fresh install only the weekly job starts. The daily job waits for a
                    // later launch.
                    return;
                }

                if (!string.IsNullOrEmpty(lastWeeklyTime))
                {
                    // The stored value is parsed as `DateTime` ticks. A value that is not a number
                    // throws `FormatException`, which is logged, and then no job starts. Example:
                    // weekly stored 8 days ago runs the weekly job and returns. Weekly stored 3
                    // days ago with daily stored 25 hours ago skips the weekly job and runs the
                    // daily one.
                    var parsedTicks = long.Parse(lastWeeklyTime);
                    var storeTime = new DateTime(parsedTicks);

                    //run the weekly job when the time is up
                    if (DateTime.Now >= storeTime.AddDays(7))
                    {
                        //run the weekly location job here
                        androidJobHelper.RunWeeklyJob();
                        return;
                    }
                }

                // The daily job is due once 24 hours have passed since its stored time, or right
                // away if no time was ever stored. It is reached only when the weekly job did not
                // run.
                if (!string.IsNullOrEmpty(lastDailyTime))
                {
                    var parsedTicks = long.Parse(lastDailyTime);
                    var storeTime = new DateTime(parsedTicks);
                    if (DateTime.Now >= storeTime.AddHours(24))
                    {
                        androidJobHelper.RunDailyJob();
                    }
                }
                else
                {
                    androidJobHelper.RunDailyJob();
                }

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

        }

        #region Deeplinking

        /// <summary>
        /// Builds a Xamarin.Forms app link entry from the item. It always uses the bundled logo
        /// file as the thumbnail and adds three fixed key-value entries.
        /// </summary>
        public AppLinkEntry GetAppLink(DeepLinkItem deepLinkItem)
        {
            return new AppLinkEntry
            {
                Title = deepLinkItem.Title,
                Description = deepLinkItem.Description,
                AppLinkUri = deepLinkItem.AppLinkUri,
                IsLinkActive = deepLinkItem.IsLinkActive,
                Thumbnail = ImageSource.FromFile("real_app_logo.png"),
                KeyValues =
                {
                    { "contentType", deepLinkItem.KeyValuesContentType },
                    { "appName", deepLinkItem.KeyValuesAppName },
                    { "companyName", deepLinkItem.KeyValuesCompanyName },
                },
            };
        }

        /// <summary>
        /// Registered URIs are converted back to their target and navigated to. Unregistered URIs
        /// are handled only if they start with the URI registered for "Offers" and carry a `#`
        /// anchor, which is then matched against the offer categories. Anything else is logged and
        /// ignored.
        /// </summary>
        public void ProcessDeeplink(string uri)
        {
            var tag = this + ".ProcessDeeplink";
            try
            {
                Track.Info(tag, "Received Uri: "+uri);

                if (IsDeeplinkUriRegistered(uri))
                {
                    // Navigation is queued to the main thread. `NavigateToDeepLink` also queues
                    // its own main-thread work.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        NavigateToDeepLink(GetDeeplinkTargetByUri(uri));
                    });
                }
                else
                {
                    // If no "Offers" target was registered, the lookup returns null and
                    // `StartsWith` throws. The outer catch logs that.
                    if (uri.StartsWith(GetDeeplinkUriByTarget("Offers")) && uri.Contains('#'))
                    {
                        var indexOfUri = uri.LastIndexOf('#');
                        // The anchor keeps its leading `#`. For "…/offers#fruit" it is "#fruit",
                        // so a category's `Anchor` must include the `#` to match.
                        var anchor = uri.Substring(indexOfUri);

                        if (Gateway.Instance.AllOffersCategories != null && Gateway.Instance.AllOffersCategories.Any())
                        {
                            // The first category with an equal anchor wins and its id becomes the
                            // target. For example, id 12 navigates to "offers/12". If no category
                            // matches, nothing happens.
                            VelvaRia.WeeklyOffers.Models.Category foundCategory = Gateway.Instance.AllOffersCategories.Where(c => c.Anchor != null && c.Anchor.Equals(anchor)).FirstOrDefault();
                            if(foundCategory != null)
                            {
                                NavigateToDeepLink("offers/" + foundCategory.Id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// The first registration for a target wins. Targets are compared case-insensitively,
        /// because they are lower-cased on insert and lookup. A second call for "Offers" after
        /// "offers" is silently ignored, even with a different URI.
        /// </summary>
        public void RegisterDeeplinkUri(string target, string uri)
        {
            var tag = this + ".RegisterDeeplinkUri";
            try
            {
                if(_registeredUris == null)
                {
                    _registeredUris = new Dictionary<string, string>();
                }
                if (_registeredUris.ContainsKey(target.ToLower()))
                {
                    return;
                }

                _registeredUris.Add(target.ToLower(), uri);
                Track.Event(tag, "Registered Deeplink: [" + target + "] " + uri);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public bool IsDeeplinkUriRegistered(string uri)
        {
            var tag = this + ".IsDeeplinkUriRegistered";
            try
            {
                if (_registeredUris == null)
                {
                    return false;
                }
                var tmpUrl = "";
                Uri tmpURI = new Uri(uri);
                if (string.IsNullOrEmpty(tmpURI.Query))
                {
                    tmpUrl = uri;
                }
                else
                {
                    // `Replace` removes every occurrence of the query text, not only the trailing
                    // one.
                    tmpUrl= uri.Replace(tmpURI.Query, "");
                }
                return _registeredUris.ContainsValue(tmpUrl);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

            return false;
        }

        /// <summary>
        /// An unknown target makes the indexer throw `KeyNotFoundException`. That is caught, and
        /// null is returned, the same as when nothing has been registered.
        /// </summary>
        public string GetDeeplinkUriByTarget(string target)
        {
            var tag = this + ".GetDeeplinkUriByTarget";
            try
            {
                if (_registeredUris == null)
                {
                    return null;
                }
                return _registeredUris[target.ToLower()];
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null;
        }

        public string GetDeeplinkTargetByUri(string uri)
        {
            var tag = this + ".GetDeeplinkTargetByUri";
            try
            {
                if (_registeredUris == null)
                {
                    return null;
                }
                var tmpUrl = "";
                Uri tmpURI = new Uri(uri);
                if (string.IsNullOrEmpty(tmpURI.Query))
                {
                    tmpUrl = uri;
                }else
                {
                    tmpUrl = uri.Replace(tmpURI.Query, "");
                }
                // `First` throws when no value matches, which returns null. `ProcessDeeplink` only
                // calls this after checking registration. If several targets share one URI, the
                // first dictionary entry is used.
                return _registeredUris.Where(u=>u.Value.Equals(tmpUrl)).First().Key+tmpURI.Query;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return null; 
        }

        /// <summary>
        /// Called before any registration, the dictionary is still null. The resulting exception is
        /// logged and nothing else happens.
        /// </summary>
        public void RemoveDeeplinkUri(string target)
        {
            var tag = this + ".RemoveDeeplinkUri";
            try
            {
                _registeredUris.Remove(target.ToLower());
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public void OpenDeeplinkUri(string uri)
        {
            var tag = this + ".OpenDeeplinkUri";
            try
            {
                if (uri.StartsWith("real://"))
                {
                    var target = uri.Replace("real://", "").TrimEnd('/');

                    if (Device.RuntimePlatform == "Android")
                    {
                        // On Android the link can arrive before launch has finished. The timer
                        // checks the launch flag every second, keeps running while the callback
                        // returns true, and navigates once, after which it returns false and
                        // stops.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            if (_hasFinishedLaunching)
                            {
                                NavigateToDeepLink(target);
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        });

                    }
                    else
                    {
                        NavigateToDeepLink(target);   
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

        }

        /// <summary>
        /// Targets are matched by prefix in a fixed order: homepage, payback, loyalty, barcode,
        /// anything containing "offers", coupons, language, settings. A target that matches no
        /// branch, or matches one without meeting its inner conditions, does nothing. All routing
        /// runs on the main thread, and exceptions are caught inside the queued lambda, because the
        /// outer try cannot see them.
        /// </summary>
        private async void NavigateToDeepLink(string target)
        {
            var tag = this + ".NavigateToDeepLink";
            try
            {
                if (string.IsNullOrEmpty(target))
                {
                    Track.Warning(tag, "Target parameter is empty");
                    return;
                }

                // The check is case-insensitive, but `Replace` only rewrites the lower-case
                // spelling of the prefix to "offers".
                if(target.ToLower().StartsWith("whatsappoffers"))
                {
                    target = target.Replace("whatsappoffers", "offers");
                }

                Track.Event(tag, "Navigate to: " + target);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (target.ToLower().StartsWith("homepage"))
                        {
                            Analytics.Instance.OnNavigateTo("DashboardPage");
                            await Shell.Current.GoToAsync("//DashboardPage");
                            return;
                        }
                        
                        if (target.ToLower().StartsWith("payback"))
                        {
                            // Both sub-pages need a signed-in user who is also a `PaybackManager`
                            // member. Otherwise they fall back to the overview page, as does any
                            // other target starting with "payback".
                            if (target.ToLower().Equals("paybackevoucher"))
                            {
                                if (UserManager.Instance.Token != null && PaybackManager.Instance.IsPbUser)
                                {
                                    Analytics.Instance.OnNavigateTo("PaybackVoucherPage");
                                    await Shell.Current.GoToAsync("//PaybackOverviewPage/PaybackVoucherPage");
                                    return;
                                }
                                Analytics.Instance.OnNavigateTo("PaybackOverviewPage");
                                await Shell.Current.GoToAsync("//PaybackOverviewPage");
                                return;
                            }
                            
                            if (target.ToLower().Equals("paybackecoupons"))
                            {
                                if (UserManager.Instance.Token != null && PaybackManager.Instance.IsPbUser)
                                {
                                    Analytics.Instance.OnNavigateTo("PaybackEcouponsPage");
                                    await Shell.Current.GoToAsync("//PaybackOverviewPage/PaybackECouponsPage");
                                    return;
                                }
                                Analytics.Instance.OnNavigateTo("PaybackOverviewPage");
                                await Shell.Current.GoToAsync("//PaybackOverviewPage");
                                return;
                            }

                            Analytics.Instance.OnNavigateTo("PaybackOverviewPage");
                            await Shell.Current.GoToAsync("//PaybackOverviewPage");
                            return;
                        }
                        if (target.ToLower().StartsWith("loyalty"))
                        {
                            Analytics.Instance.OnNavigateTo("LoyaltyPage");
                            await Shell.Current.GoToAsync("//LoyaltyPage");
                            return;
                        }
                        // Barcode is checked before the "offers" branch, so a barcode target that
                        // also contains "offers" still goes here.
                        if (target.ToLower().StartsWith("barcode"))
                        {
                            Plugin.Permissions.Abstractions.PermissionStatus hasCameraPermission =
                                await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                            if (hasCameraPermission != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                            {
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    await Task.Run(() =>
                                    {
                                        hasCameraPermission =
                                            CrossPermissions.Current.RequestPermissionAsync<CameraPermission>()
                                                .Result;
                                    });
                                }
                            }

                            // On iOS the request is made only while the status is still `Unknown`,
                            // meaning the user has not been asked yet. A denial that was already
                            // given is left alone. Android always re-requests inside the branch
                            // above.
                            if (hasCameraPermission != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                            {
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    if (hasCameraPermission == Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                                    {
                                        await Task.Run(() =>
                                        {
                                            hasCameraPermission =
                                                CrossPermissions.Current.RequestPermissionAsync<CameraPermission>()
                                                    .Result;
                                        });
                                    }
                                }
                            }

                            // If the camera permission still is not granted, the branch ends
                            // without navigating anywhere.
                            if (hasCameraPermission == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                            {
                                Analytics.Instance.OnNavigateTo("BarcodeScannerPage");
                                await Shell.Current.Navigation.PushModalAsync(new BarcodeScannerPage(""), true);
                                return;
                            }
                        }
                        else if (target.ToLower().Contains("offers")
                            && !Gateway.Instance.StoreUpdate.StoreWithoutOffers(Gateway.Instance.MyStore.Bkz))
                        {
                            // This branch uses `Contains` and runs before coupons, language and
                            // settings, so any target containing "offers" stops here. It is also
                            // skipped when the current store has no offers.
                            if (target.ToLower().Equals("offers"))
                            {
                                Analytics.Instance.OnNavigateTo("WeeklyOffersPage");
                                await Shell.Current.GoToAsync("//WeeklyOffersPage", true);
                                return;
                            }

                            if (target.ToLower().StartsWith("offers/"))
                            {
                                // The second path segment becomes a category id, unless it is a
                                // page-number query. For example, "offers/12" gives
                                // "//WeeklyOffersPage?categoryId=12", and "offers/?pageNumber=3"
                                // gives "//WeeklyOffersPage?pageNumber=3".
                                var sub = target.Split('/')[1];
                                if (sub.StartsWith("?pageNumber"))
                                {
                                    Track.Info(tag, "Offers Query: " + sub);
                                    Analytics.Instance.OnNavigateTo("WeeklyOffersPage");
                                    await Shell.Current.GoToAsync("//WeeklyOffersPage" + sub, true);
                                    return;
                                }

                                Analytics.Instance.OnNavigateTo("WeeklyOffersPage");
                                await Shell.Current.GoToAsync("//WeeklyOffersPage?categoryId=" + sub, true);
                                return;
                            }

                            // Here the query is attached directly, as in "offers?pageNumber=2".
                            // Removing "offers" leaves "?pageNumber=2", which is appended to the
                            // route.
                            if (target.ToLower().Contains("?pagenumber"))
                            {
                                var sub = target.Replace("offers", "");
                                Track.Info(tag, "Offers Query: " + sub);
                                Analytics.Instance.OnNavigateTo("WeeklyOffersPage");
                                await Shell.Current.GoToAsync("//WeeklyOffersPage" + sub, true);
                                return;
                            }
                            // A campaign-tagged offers link is routed with its whole query the
                            // same way. Other query strings under "offers" fall through without
                            // navigating.
                            if (target.ToLower().Contains("utm_campaign=hz-whatsapp"))
                            {
                                var sub = target.Replace("offers", "");
                                Track.Info(tag, "Offers Query: " + sub);
                                Analytics.Instance.OnNavigateTo("WeeklyOffersPage");
                                await Shell.Current.GoToAsync("//WeeklyOffersPage" + sub, true);
                                return;
                            }
                        }
                        else if (target.ToLower().StartsWith("coupons"))
                        {
                            // "coupons?c=123" activates campaign "123" and does not navigate.
                            // "coupons?c=" with nothing after it does nothing. A coupons target
                            // without "?c=" opens the coupon center.
                            if (target.Contains("?c="))
                            {
                                var campaignId = target.Replace("coupons?c=", "");
                                if (!string.IsNullOrWhiteSpace(campaignId))
                                {
                                    Track.Info(tag, "Coupon Campaign: " + campaignId);
                                    Dictionary<string, string> properties = new Dictionary<string, string>();
                                    properties.Add(CustomEventProperties.CampaignId, campaignId);
                                    Analytics.Instance.OnCustomEvent(CustomEvents.CouponCenterUniversalLinkActivation, properties);
                                    //Give a little delay time if User is not signed in yet
                                    if (Gateway.Instance.AppUser.Data == null)
                                    {
                                        // While no app user is loaded, the timer retries every 500
                                        // ms. Once a user exists it activates the coupon,
                                        // refreshes the coupons and returns false to stop.
                                        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                                        {
                                            if (Gateway.Instance.AppUser.Data == null)
                                            {
                                                return true;
                                            }
                                            else
                                            {
                                                CouponApi.Instance.ActivateCoupon(Gateway.Instance.AppUser.Data.Id, campaignId);
                                                // The timer callback returns a bool and cannot
                                                // await, so the activation call is started without
                                                // waiting. The fixed 500 ms sleep runs on the thread
                                                // that runs the timer callback before coupons are
                                                // re-checked.
                                                System.Threading.Thread.Sleep(500);
                                                Gateway.Instance.CouponCenter.CheckCoupons();
                                                return false;
                                            }
                                        });
                                    }
                                    else
                                    {
                                        await CouponApi.Instance.ActivateCoupon(Gateway.Instance.AppUser.Data.Id, campaignId);
                                        Gateway.Instance.CouponCenter.CheckCoupons();
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                // Any coupons target without a campaign parameter opens the coupon
                                // center under the dashboard route.
                                Analytics.Instance.OnNavigateTo("CouponCenterPage");
                                await Shell.Current.GoToAsync("//DashboardPage/CouponCenterPage");   
                                return;   
                            }
                        }
                        else if (target.ToLower().StartsWith("language"))
                        {
                            Analytics.Instance.OnNavigateTo("LangSwitcherPage");
                            await Shell.Current.GoToAsync("//DashboardPage/LangSwitcherPage");
                            return;
                        }
                        else if (target.ToLower().StartsWith("settings"))
                        {
                            Analytics.Instance.OnNavigateTo("SettingsPage");
                            await Shell.Current.GoToAsync("//DashboardPage/SettingsPage");
                            return;
                        }
                    }
                    catch(Exception ex)
                    {
                        Track.Exception(tag, ex);
                    }
                });

            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
        #endregion
    }
}
