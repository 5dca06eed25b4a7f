/*
 * Exposes one shared facade that forwards app lifecycle, navigation, notification, authentication
 * and custom events to a single AnalyticsManager. Init must run first because it creates that
 * manager, and every event method throws InvalidOperationException while no manager exists.
 * SetUserProperties and SetAppUserId change the manager at once, on the caller's thread. Each
 * On... event method instead queues the matching manager call with Task.Factory.StartNew and
 * returns without waiting, so event work runs on the thread pool in no guaranteed order. A queued
 * task reads the manager's state only when it runs, not when it was queued.
 */
using TortaRex.Implementation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TortaRex
{
    public class Analytics
    {
        /// <summary>
        /// Created lazily by Instance and stays null until that property is first read.
        /// </summary>
        private static Analytics _instance = null;
        /// <summary>
        /// Set only by Init and replaced by each later Init call. It is null before Init, which is
        /// the case each event method's guard tests.
        /// </summary>
        private AnalyticsManager _am;
        /// <summary>
        /// Lock object that guards creation of _instance, so two threads reading Instance at the
        /// same moment cannot build two facades.
        /// </summary>
        private static readonly object _syncRoot = new object();
        public static Analytics Instance
        {
            get
            {
                // The lock is taken on every read, not just the first, so each access costs one
                // lock acquisition even after the instance exists.
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new Analytics();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Builds a fresh manager on each call, so a second Init discards the user properties and
        /// app user id set earlier. Tasks already queued read _am only when they run, so they may
        /// send through the new manager. Setting TrackingAllowed also switches the App Center
        /// analytics module on or off through the manager's setter.
        /// </summary>
        public void Init(string userId, bool trackingAllowed)
        {
            _am = new AnalyticsManager();
            // Resets the app user id, which keeps this value until SetAppUserId replaces it.
            _am.AppUserId = "";
            _am.UserId = userId;
            _am.TrackingAllowed = trackingAllowed;
        }


        /// <summary>
        /// Rebuilds the manager's user property set from these three values on the caller's thread.
        /// A null or empty value leaves its key out, so passing an empty age removes any age that
        /// was sent before. Events queued after this call returns carry the new values.
        /// </summary>
        public void SetUserProperties(string userId, string gender, string age)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _am.UserId = userId;
            _am.UserGender = gender;
            _am.UserAge = age;

            _am.UpdateUserProperites();
        }

        public void OnStart()
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            // The discarded task is never awaited, so its completion and any fault go unobserved
            // here. The manager method catches its own exceptions and reports them to Sentry.
            _ = Task.Factory.StartNew(() => _am.OnStart());
        }

        public void OnSleep()
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.OnSleep());
        }

        public void OnResume()
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.OnResume());
        }

        public void OnNavigateTo(string screenName, string? campaignName = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            // The lambda captures screenName and campaignName, so the task sends the values they
            // had when this method was called.
            _ = Task.Factory.StartNew(() => _am.TrackNavigateTo(screenName, campaignName));

        }

        public void OnNavigateFrom(string screenName, string? campaignName = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackNavigateFrom(screenName, campaignName));
        }

        public void OnScreenView(string screenName, string? campaignName = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackScreenView(screenName, campaignName));
        }

        public void OnNotificationReceived(string title, string message, string action = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackNotificationReceived(title, message, action));
        }

        public void OnNotificationBackgroundReceived(string title, string message, string action = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackNotificationBackgroundReceived(title, message, action));
        }

        /// <summary>
        /// Opened and dismissed events carry only a title and an optional user action, with no
        /// message text.
        /// </summary>
        public void OnNotificationOpened(string title, string useraction = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackNotificationOpened(title, useraction));
        }

        public void OnNotificationDismissed(string title, string? useraction = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackNotificationDismissed(title, useraction));
        }

        public void OnNotificationForegroundReceived(string title, string message, string? action = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackNotificationForegroundReceived(title, message, action));
        }

        public void OnCustomEvent(string customTag, Dictionary<string, string> customProperties = null)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            // customProperties is captured by reference and is enumerated only when the task runs,
            // so any change the caller makes to the dictionary after this call can still reach the
            // event.
            _ = Task.Factory.StartNew(() => _am.TrackCustomEvent(customTag, customProperties));
        }

        public void OnLogin()
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackUserLogin());
        }

        public void OnProviderLogin(string provider)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackUserProviderLogin(provider));
        }

        public void OnRegister()
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackUserRegistered());
        }

        public void OnProviderRegister(string provider)
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackUserProviderRegistered(provider));
        }

        public void OnTokenRefreshed()
        {
            if (_am == null)
                throw new InvalidOperationException("Not initialized, please call Analytics.Init() first.");

            _ = Task.Factory.StartNew(() => _am.TrackUserTokenRefreshed());
        }

        /// <summary>
        /// Writes straight to the manager without the initialization guard, so a call made before
        /// Init throws NullReferenceException. Every event posted after this call carries the new
        /// id.
        /// </summary>
        public void SetAppUserId(string appUserId)
        {
            _am.AppUserId = appUserId;
        }
    }
}
