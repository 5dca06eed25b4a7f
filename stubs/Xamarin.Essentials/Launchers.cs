// Stand-in for Xamarin.Essentials: what the app hands to the system (browser, other apps, mail, phone,
// clipboard, share, maps) is shown to the user by the host through StandIn.RequestShown; permissions are granted
// unless the setting DEVICE_PERMISSIONS is "denied".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public enum BrowserTitleMode
    {
        Default = 0,
        Show = 1,
        Hide = 2
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchOptions options) => OpenAsync(new Uri(uri), options?.LaunchMode ?? BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode mode) => OpenAsync(new Uri(uri), mode);

        public static Task OpenAsync(Uri uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode mode)
        {
            StandIn.Show("browser: " + uri);
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            StandIn.Show("open: " + uri);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always true in this stub; the real Launcher.CanOpenAsync answers whether an installed
        /// app can handle the URI.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(true);
    }

    public enum EmailBodyFormat
    {
        PlainText = 0,
        Html = 1
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            StandIn.Show("mail to " + string.Join(", ", message?.To ?? new List<string>()) + ": " + message?.Subject);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            StandIn.Show("dial: " + number);
        }
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            StandIn.Show("copied: " + text);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Subject { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            StandIn.Show("share: " + request?.Text);
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            StandIn.Show(string.Format(CultureInfo.InvariantCulture, "map: {0} at {1:0.#####},{2:0.#####}",
                options?.Name, location.Latitude, location.Longitude));
            return Task.CompletedTask;
        }
    }

    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }

        /// <summary>
        /// One status for every permission type, taken from DEVICE_PERMISSIONS, and RequestAsync
        /// never prompts; the real Permissions check and ask per permission.
        /// </summary>
        private static PermissionStatus Status =>
            Environment.GetEnvironmentVariable("DEVICE_PERMISSIONS") == "denied" ? PermissionStatus.Denied : PermissionStatus.Granted;

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(Status);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(Status);
    }

    /// <summary>A device feature (such as location) is switched off.</summary>
    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    /// <summary>The app lacks a permission it needs.</summary>
    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }
}
