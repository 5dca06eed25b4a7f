// Stand-in for Plugin.Permissions (not served): the device grants what the Essentials stand-in grants (DEVICE_PERMISSIONS).
using System;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }

    public class CameraPermission : BasePermission
    {
    }

    public class LocationPermission : BasePermission
    {
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>
        /// Every permission type gets the same status, because the type argument is ignored.
        /// </summary>
        private static PermissionStatus Status =>
            Environment.GetEnvironmentVariable("DEVICE_PERMISSIONS") == "denied" ? PermissionStatus.Denied : PermissionStatus.Granted;

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
            => Task.FromResult(Status);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            => Task.FromResult(Status);

        /// <summary>The stand-in answers at once, so no request waits for the system's result.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public bool OpenAppSettings()
        {
            Xamarin.Essentials.AppInfo.ShowSettingsUI();
            return true;
        }
    }
}
