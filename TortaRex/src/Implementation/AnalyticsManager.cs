/*
 * Builds and sends analytics events. Each Track method merges the current user properties with
 * device and app defaults, adds its own keys and hands the result to TrackAnalyticsEvent. That
 * sender drops the event when there is no internet access, passes it to App Center only when
 * TrackingAllowed is true, and posts it through AnalyticsClient whatever that flag is. The
 * constructor fills the defaults later on the main thread, and user properties change only when
 * UpdateUserProperites runs, so an event fired early may lack either set. Every method catches its
 * own exceptions and reports them to Sentry instead of throwing to the caller.
 */
using Microsoft.AppCenter.Analytics;
using TortaRex.Api;
using Sentry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TortaRex.TrackingKeys;
using Xamarin.Essentials;

namespace TortaRex.Implementation
{
    public class AnalyticsManager
    {
        /// <summary>
        /// Passed as its own argument on every AnalyticsClient post, next to UserId.
        /// </summary>
        public string AppUserId { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Gender and age reach events only once UpdateUserProperites copies them into
        /// _userProperties; setting these properties alone changes nothing that is sent.
        /// </summary>
        public string UserGender { get; set; }
        public string UserAge { get; set; }

        private bool _trackingAllowed = false;
        public bool TrackingAllowed
        {
            get => _trackingAllowed;
            set
            {
                _trackingAllowed = value;
                // The returned task is not awaited, so the module may finish switching after the
                // setter returns. The flag also gates TrackEvent calls in TrackAnalyticsEvent but
                // not posts to AnalyticsClient.
                Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(value);
            }
        }

        /// <summary>
        /// Holds the user id, gender and age entries that have non-empty values. When events are
        /// built, these entries win over defaults that share a key.
        /// </summary>
        private ConcurrentDictionary<string, string> _userProperties;
        
        /// <summary>
        /// Depends on _userProperties having been assigned, which the constructor does as its first
        /// step.
        /// </summary>
        private bool HasUserProperites => _userProperties.Count > 0;

        /// <summary>
        /// Stays null until the main-thread callback queued by the constructor runs;
        /// GetDefaultProperties treats null as having no defaults.
        /// </summary>
        private ConcurrentDictionary<string, string> _defaultProperties;

        public AnalyticsManager()
        {
            try
            {
                _userProperties = new ConcurrentDictionary<string, string>();


                // Device and app info is read on the main thread. The callback is only queued, so
                // the constructor returns before the defaults exist, and events tracked in between
                // go out without them.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        _defaultProperties = new ConcurrentDictionary<string, string>();
                        _defaultProperties.TryAdd(Attributes.AppIdentifier, AppInfo.PackageName);
                        // Combines the version and build strings, so version "2.1" with build "45"
                        // becomes "2.1 (45)".
                        _defaultProperties.TryAdd(Attributes.AppVersion, AppInfo.VersionString + " (" + AppInfo.BuildString + ")");
                        _defaultProperties.TryAdd(Attributes.Platform, DeviceInfo.Platform.ToString());
                        _defaultProperties.TryAdd(Attributes.OSVersion, DeviceInfo.VersionString);
                        _defaultProperties.TryAdd(Attributes.DeviceManufacturer, DeviceInfo.Manufacturer);
                        _defaultProperties.TryAdd(Attributes.DeviceModel, DeviceInfo.Model);
                        _defaultProperties.TryAdd(Attributes.ScreenHeight, DeviceDisplay.MainDisplayInfo.Height.ToString() ?? "");
                        _defaultProperties.TryAdd(Attributes.ScreenWidth, DeviceDisplay.MainDisplayInfo.Width.ToString() ?? "");
                        _defaultProperties.TryAdd(Attributes.ScreenDensity, DeviceDisplay.MainDisplayInfo.Density.ToString() ?? "");
                    }
                    catch (Exception ex) { SentrySdk.CaptureException(ex); }
                });
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }

        }


        /// <summary>
        /// With null properties, only the name goes to both sinks; otherwise the same dictionary
        /// goes to App Center and to AnalyticsClient. Any exception, including one thrown by the
        /// post, is reported to Sentry and the event is lost.
        /// </summary>
        void TrackAnalyticsEvent(string name, Dictionary<string, string> properties = null)
        {
            try
            {
                // Only full internet access counts. With local, limited or no access the event is
                // dropped, not kept for a later retry.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    return;


                if (properties == null)
                {
                    if (TrackingAllowed) Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name);
                    AnalyticsClient.Instance.PostEvent(UserId, AppUserId, name, null);
                }
                else
                {
                    if (TrackingAllowed) Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties);
                    AnalyticsClient.Instance.PostEvent(UserId, AppUserId, name, properties);
                }
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        /// <summary>
        /// Returns a new dictionary on each call, so callers can add keys without touching the
        /// shared sets. Both concurrent sets are first copied to lists, so the merge works on a
        /// snapshot. For example, user {UserId} plus defaults {Platform, OSVersion} give three
        /// entries. If anything throws, it returns null, and the caller's next Add then throws
        /// inside the caller's own try, so that event is not sent.
        /// </summary>
        Dictionary<string, string> GetDefaultProperties()
        {
            try
            {
                Dictionary<string, string> newList = new Dictionary<string, string>();

                List<KeyValuePair<string, string>> userProps = new List<KeyValuePair<string, string>>();

                if (_userProperties != null && _userProperties.Any())
                    userProps = _userProperties.ToList();

                List<KeyValuePair<string, string>> defaultProps = new List<KeyValuePair<string, string>>();

                if (_defaultProperties != null && _defaultProperties.Any())
                    defaultProps = _defaultProperties.ToList();

                if (HasUserProperites)
                {
                    foreach (var tmp in userProps)
                    {
                        newList.Add(tmp.Key, tmp.Value);
                    }
                }

                if (defaultProps != null && defaultProps.Count > 0)
                {
                    foreach (var tmp in defaultProps)
                    {
                        // Skipping keys that are already present keeps user values ahead of
                        // defaults and avoids the ArgumentException that Add throws on a duplicate
                        // key.
                        if (!newList.ContainsKey(tmp.Key))
                        {
                            newList.Add(tmp.Key, tmp.Value);
                        }
                    }
                }

                return newList;
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
            return null;
        }


        #region [Events]
        /// <summary>
        /// When both version checks are true on the same launch, both the first-open and the
        /// app-update events are sent, and both come before the session-start event.
        /// </summary>
        public void OnStart()
        {
            try
            {
                TrackFirstOpen();
                TrackAppUpdate();
                TrackSessionStart();
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }



        /// <summary>
        /// TrackSessionEnd has an empty body, so going to sleep posts no event.
        /// </summary>
        public void OnSleep()
        {
            try
            {
                TrackSessionEnd();
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        /// <summary>
        /// Each resume counts as a new session start; the first-open and app-update checks run only
        /// from OnStart.
        /// </summary>
        public void OnResume()
        {
            try
            {
                TrackSessionStart();
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        #endregion

        /// <summary>
        /// Rebuilds the set from scratch, and clearing it first means a value set back to null or
        /// empty drops out instead of keeping its old entry. Clearing and re-adding are separate
        /// steps, so an event built at the same time may see only some of the keys.
        /// </summary>
        public void UpdateUserProperites()
        {
            try
            {
                _userProperties.Clear();
                if (!string.IsNullOrEmpty(UserId))
                {
                    _userProperties.TryAdd(Attributes.UserId, UserId);
                }

                if (!string.IsNullOrEmpty(UserGender))
                {
                    _userProperties.TryAdd(Attributes.UserGender, UserGender);
                }

                if (!string.IsNullOrEmpty(UserAge))
                {
                    _userProperties.TryAdd(Attributes.UserAge, UserAge);
                }
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }


        #region [App Lifecycle Events]
        public void TrackSessionStart()
        {
            try
            {
                var props = GetDefaultProperties();
                TrackAnalyticsEvent(General.SessionStart, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackSessionEnd()
        {
        }

        public void TrackFirstOpen()
        {
            try
            {
                // True only on the first launch that Xamarin.Essentials version tracking has
                // recorded for this install.
                if (VersionTracking.IsFirstLaunchEver)
                {
                    var props = GetDefaultProperties();
                    TrackAnalyticsEvent(General.FirstOpen, props);
                }
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackAppUpdate()
        {
            try
            {
                if (VersionTracking.IsFirstLaunchForCurrentVersion)
                {
                    var props = GetDefaultProperties();
                    TrackAnalyticsEvent(General.AppUpdate, props);
                }
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        #endregion


        #region [Navigation Events]

        public void TrackNavigateTo(string screenName, string campaignName = null)
        {
            try
            {
                var props = GetDefaultProperties();
                // Add throws ArgumentException if a user or default entry already uses the
                // ScreenName key. The catch then reports the error and the event is not sent; the
                // same holds for every later Add in these methods.
                props.Add(Attributes.ScreenName, screenName);

                // A null or empty campaign name leaves the key out instead of sending an empty
                // value.
                if (!string.IsNullOrEmpty(campaignName))
                {
                    props.Add(Attributes.CampaignName, campaignName);
                }

                TrackAnalyticsEvent(General.NavigateTo, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackNavigateFrom(string screenName, string campaignName = null)
        {
            try
            {
                var props = GetDefaultProperties();
                props.Add(Attributes.ScreenName, screenName);

                if (!string.IsNullOrEmpty(campaignName))
                {
                    props.Add(Attributes.CampaignName, campaignName);
                }

                TrackAnalyticsEvent(General.NavigateFrom, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackScreenView(string screenName, string campaignName = null)
        {
            try
            {
                var props = GetDefaultProperties();
                props.Add(Attributes.ScreenName, screenName);

                if (!string.IsNullOrEmpty(campaignName))
                {
                    props.Add(Attributes.CampaignName, campaignName);
                }

                TrackAnalyticsEvent(General.ScreenView, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        #endregion


        #region [Notification Events]
        public void TrackNotificationReceived(string title, string message, string action = null)
        {
            try
            {
                var props = GetDefaultProperties();
                // The notification title is sent under the campaign-name key. The message is
                // always added, even when it is null.
                props.Add(Attributes.CampaignName, title);
                props.Add(Attributes.Message, message);
                if (!string.IsNullOrEmpty(action))
                {
                    props.Add(Attributes.Action, action);
                }

                TrackAnalyticsEvent(General.NotificationReceived, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackNotificationBackgroundReceived(string title, string message, string action = null)
        {
            try
            {
                var props = GetDefaultProperties();
                props.Add(Attributes.CampaignName, title);
                props.Add(Attributes.Message, message);
                if (!string.IsNullOrEmpty(action))
                {
                    props.Add(Attributes.Action, action);
                }

                TrackAnalyticsEvent(General.NotificationBackgroundReceived, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackNotificationOpened(string title, string useraction = null)
        {
            try
            {
                var props = GetDefaultProperties();
                props.Add(Attributes.CampaignName, title);
                if (!string.IsNullOrEmpty(useraction))
                {
                    props.Add(Attributes.UserAction, useraction);
                }

                TrackAnalyticsEvent(General.NotificationOpened, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackNotificationDismissed(string title, string useraction = null)
        {
            try
            {
                var props = GetDefaultProperties();
                props.Add(Attributes.CampaignName, title);
                if (!string.IsNullOrEmpty(useraction))
                {
                    props.Add(Attributes.UserAction, useraction);
                }

                TrackAnalyticsEvent(General.NotificationDismissed, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackNotificationForegroundReceived(string title, string message, string action = null)
        {
            try
            {
                var props = GetDefaultProperties();
                props.Add(Attributes.CampaignName, title);
                props.Add(Attributes.Message, message);
                if (!string.IsNullOrEmpty(action))
                {
                    props.Add(Attributes.Action, action);
                }

                TrackAnalyticsEvent(General.NotificationForegroundReceived, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

    

        public void TrackCustomEvent(string customTag, Dictionary<string, string> customProperties = null)
        {
            try
            {
                var props = GetDefaultProperties();
                if (customProperties != null && customProperties.Count > 0)
                {
                    foreach (var item in customProperties)
                    {
                        // Custom keys go in through Add, so a key that equals a user or default
                        // key throws. The whole event is then dropped and reported to Sentry.
                        props.Add(item.Key, item.Value);
                    }
                }

                // customTag becomes the event name itself, not a property.
                TrackAnalyticsEvent(customTag, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        #endregion

        #region [Authentication Events]
        /// <summary>
        /// Sends only the merged user and default properties, with no extra keys; registration and
        /// token refresh work the same way.
        /// </summary>
        public void TrackUserLogin()
        {
            try
            {
                var props = GetDefaultProperties();
                TrackAnalyticsEvent(General.UserLogin, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }

        }

        public void TrackUserProviderLogin(string provider)
        {
            try
            {
                var props = GetDefaultProperties();
                // The provider goes under the login-provider key, for both login and registration
                // events.
                props.Add(Attributes.LoginProvider, provider);
                TrackAnalyticsEvent(General.UserProviderLogin, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackUserRegistered()
        {
            try
            {
                var props = GetDefaultProperties();
                TrackAnalyticsEvent(General.UserRegistered, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackUserProviderRegistered(string provider)
        {
            try
            {
                var props = GetDefaultProperties();
                props.Add(Attributes.LoginProvider, provider);
                TrackAnalyticsEvent(General.UserProviderRegistered, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        public void TrackUserTokenRefreshed()
        {
            try
            {
                var props = GetDefaultProperties();
                TrackAnalyticsEvent(General.UserTokenRefreshed, props);
            }
            catch (Exception ex) { SentrySdk.CaptureException(ex); }
        }

        #endregion
    }


}
