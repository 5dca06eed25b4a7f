// Stand-in for Xamarin.Essentials (the served package is a reference assembly whose device features throw).
// StandIn is how the host (stubs/Device, the tests) plays the phone: where data is kept, the network state,
// the position, the main thread and the requests that the app hands to the system (browser, phone, mail, map).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class StandIn
    {
        private static string _dataFolder;
        private static NetworkAccess _networkAccess = Environment.GetEnvironmentVariable("DEVICE_OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet;

        /// <summary>Folder of the preferences and the secure storage; setting DEVICE_DATA names it.</summary>
        public static string DataFolder
        {
            get
            {
                if (_dataFolder == null)
                    _dataFolder = Environment.GetEnvironmentVariable("DEVICE_DATA")
                        ?? Path.Combine(Path.GetTempPath(), "device-data");
                Directory.CreateDirectory(_dataFolder);
                return _dataFolder;
            }
            set
            {
                _dataFolder = value;
                Preferences.Reload();
                SecureStorage.Reload();
            }
        }

        /// <summary>The network state; a change raises Connectivity.ConnectivityChanged.</summary>
        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                if (_networkAccess == value)
                    return;
                _networkAccess = value;
                Connectivity.RaiseChanged();
            }
        }

        /// <summary>The device's position; setting DEVICE_POSITION ("lat,lng") names it.</summary>
        public static Location Position { get; set; } = ParsePosition(Environment.GetEnvironmentVariable("DEVICE_POSITION"));

        /// <summary>Runs an action on the host's main thread; inline where the host sets none.</summary>
        public static Action<Action> MainThreadDispatcher { get; set; }

        /// <summary>Tells whether the caller runs on the host's main thread.</summary>
        public static Func<bool> IsMainThread { get; set; }

        /// <summary>Raised with a line that says what the app asked of the system (open a page, dial, mail, map).</summary>
        public static event EventHandler<string> RequestShown;

        public static void Show(string request)
        {
            RequestShown?.Invoke(null, request);
        }

        /// <summary>The position that "lat,lng" names (the default position for null).</summary>
        public static Location ParsePosition(string value)
        {
            var parts = (value ?? "51.2368,6.7205").Split(',');
            return new Location(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
