// Stand-in for OneSignalSDK.Xamarin (not served): it records what the app sets and sends. Once initialised and (where
// required) consented to, the device gets a push player id, kept in the preferences, and the subscription change is raised.
using OneSignalSDK.Xamarin.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace OneSignalSDK.Xamarin.Core
{
    public enum LogLevel
    {
        None,
        Fatal,
        Error,
        Warn,
        Info,
        Debug,
        Verbose
    }

    public enum NotificationPermission
    {
        NotDetermined,
        Denied,
        Authorized,
        Provisional,
        Ephemeral
    }

    public class PushSubscriptionState
    {
        public string userId { get; set; }
    }

    public delegate void PushSubscriptionStateChangedDelegate(PushSubscriptionState current, PushSubscriptionState previous);
}

namespace OneSignalSDK.Xamarin
{
    public class OneSignal
    {
        private const string PlayerIdKey = "OneSignal.PlayerId";
        private bool _privacyConsent;

        public static OneSignal Default { get; } = new OneSignal();

        public event PushSubscriptionStateChangedDelegate PushSubscriptionStateChanged;

        public LogLevel LogLevel { get; set; }

        public LogLevel AlertLevel { get; set; }

        public bool RequiresPrivacyConsent { get; set; }

        public bool ShareLocation { get; set; }

        public string AppId { get; private set; }

        public bool PushEnabled { get; set; }

        public PushSubscriptionState PushSubscriptionState { get; private set; } = new PushSubscriptionState();

        /// <summary>The answer the user gives to the push prompt (the host may change it; DEVICE_PERMISSIONS=denied refuses).</summary>
        public NotificationPermission Permission { get; set; } = NotificationPermission.Authorized;

        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public bool PrivacyConsent
        {
            get => _privacyConsent;
            set
            {
                _privacyConsent = value;
                Subscribe();
            }
        }

        public void Initialize(string appId)
        {
            AppId = appId;
            Subscribe();
        }

        public Task<NotificationPermission> PromptForPushNotificationsWithUserResponse()
        {
            return Task.FromResult(Environment.GetEnvironmentVariable("DEVICE_PERMISSIONS") == "denied" ? NotificationPermission.Denied : Permission);
        }

        public Task SendTag(string key, string value)
        {
            // Tags are only kept in memory here; the real SDK sends them to OneSignal.
            lock (Tags)
                Tags[key] = value;
            return Task.CompletedTask;
        }

        private void Subscribe()
        {
            if (AppId == null || (RequiresPrivacyConsent && !_privacyConsent) || PushSubscriptionState.userId != null)
                return;
            var playerId = Preferences.Get(PlayerIdKey, null);
            if (playerId == null)
            {
                // The player id is a random GUID made on the device, not one assigned by
                // OneSignal's servers as in the real SDK.
                playerId = Guid.NewGuid().ToString();
                Preferences.Set(PlayerIdKey, playerId);
            }
            var previous = PushSubscriptionState;
            PushSubscriptionState = new PushSubscriptionState { userId = playerId };
            PushSubscriptionStateChanged?.Invoke(PushSubscriptionState, previous);
        }
    }
}
