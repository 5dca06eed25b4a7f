// Stand-in for Microsoft.AppCenter (not served): it records what the app hands to it; the host shows it switched on or off.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }

        public static List<Type> Services { get; } = new List<Type>();

        /// <summary>
        /// Only records the secret and service types; unlike the real SDK, nothing is started or
        /// sent.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services.AddRange(services);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static readonly object _lock = new object();

        public static bool Enabled { get; private set; } = true;

        /// <summary>The events tracked while enabled, in order.</summary>
        public static List<(string name, IDictionary<string, string> properties)> TrackedEvents { get; } = new List<(string, IDictionary<string, string>)>();

        public static Task SetEnabledAsync(bool enabled)
        {
            Enabled = enabled;
            StandIn.Show("App Center analytics " + (enabled ? "on" : "off"));
            return Task.CompletedTask;
        }

        public static Task<bool> IsEnabledAsync() => Task.FromResult(Enabled);

        public static void TrackEvent(string name) => TrackEvent(name, null);

        public static void TrackEvent(string name, IDictionary<string, string> properties)
        {
            if (!Enabled)
                return;
            lock (_lock)
                TrackedEvents.Add((name, properties));
        }
    }
}
