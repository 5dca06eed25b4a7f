// Stand-in for Xamarin.Essentials: what the app reads of the device and the app, and its main thread.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum AppTheme
    {
        Unspecified = 0,
        Light = 1,
        Dark = 2
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => StandIn.NetworkAccess;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void RaiseChanged()
        {
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(StandIn.NetworkAccess));
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    /// <summary>
    /// These values are fixed here, whatever the host; Xamarin.Essentials reads platform, maker,
    /// model and OS version from the running device.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Manufacturer => "StandIn";

        public static string Model => "Device";

        public static Version Version => new Version(11, 0);

        public static string VersionString => Version.ToString();
    }

    public static class AppInfo
    {
        private static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string PackageName => Environment.GetEnvironmentVariable("APP_PACKAGE") ?? "com.shop.app";

        public static string VersionString => Environment.GetEnvironmentVariable("APP_VERSION") ?? "1.0.0";

        public static string BuildString => Environment.GetEnvironmentVariable("APP_BUILD") ?? "1";

        public static AppTheme RequestedTheme { get; set; } = Environment.GetEnvironmentVariable("DEVICE_THEME") == "dark" ? AppTheme.Dark : AppTheme.Light;

        public static void ShowSettingsUI()
        {
            StandIn.Show("system settings of " + PackageName);
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// This stub returns a fixed screen; Xamarin.Essentials reads the real display, and its
        /// DisplayInfo also carries orientation and rotation.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public static class MainThread
    {
        public static bool IsMainThread => StandIn.IsMainThread?.Invoke() ?? true;

        public static void BeginInvokeOnMainThread(Action action)
        {
            // Without a dispatcher, the action runs at once on the caller's thread;
            // Xamarin.Essentials queues it on the UI thread.
            if (StandIn.MainThreadDispatcher != null)
                StandIn.MainThreadDispatcher(action);
            else
                action();
        }
    }

    /// <summary>Counts the versions and builds that have been started, in the preferences.</summary>
    public static class VersionTracking
    {
        private static bool? _firstEver;
        private static bool? _firstVersion;
        private static bool? _firstBuild;

        public static void Track()
        {
            if (_firstEver != null)
                return;
            var versions = new List<string>((Preferences.Get("VersionTracking.Versions", string.Empty)).Split('|', StringSplitOptions.RemoveEmptyEntries));
            var builds = new List<string>((Preferences.Get("VersionTracking.Builds", string.Empty)).Split('|', StringSplitOptions.RemoveEmptyEntries));
            _firstEver = versions.Count == 0;
            _firstVersion = !versions.Contains(AppInfo.VersionString);
            _firstBuild = !builds.Contains(AppInfo.BuildString);
            if (_firstVersion.Value)
                versions.Add(AppInfo.VersionString);
            if (_firstBuild.Value)
                builds.Add(AppInfo.BuildString);
            Preferences.Set("VersionTracking.Versions", string.Join("|", versions));
            Preferences.Set("VersionTracking.Builds", string.Join("|", builds));
        }

        public static bool IsFirstLaunchEver
        {
            get
            {
                Track();
                return _firstEver.Value;
            }
        }

        public static bool IsFirstLaunchForCurrentVersion
        {
            get
            {
                Track();
                return _firstVersion.Value;
            }
        }

        public static bool IsFirstLaunchForCurrentBuild
        {
            get
            {
                Track();
                return _firstBuild.Value;
            }
        }
    }
}
