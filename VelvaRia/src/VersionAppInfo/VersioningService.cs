/*
 * Checks whether the backend reports a newer build than the one installed and, if so, publishes an
 * update-available message on the message bus. Start attaches the reply handler and then requests
 * the latest version for this package and platform. The answer arrives through the event, not as a
 * return value. The handler stores the received version info on the shared gateway whatever the
 * comparison gives.
 */
using System;
using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using EventBus;
using Xamarin.Essentials;

namespace VelvaRia.VersionAppInfo
{
    public class VersioningService
    {
        /// <summary>
        /// Lock object that serialises the lazy creation of the shared instance in Instance.
        /// </summary>
        private static readonly object syncRoot = new object();
        private static VersioningService _instance = null;

        public static VersioningService Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new VersioningService();
                    }
                }
                return _instance;
            }
        }
        public VersioningService()
        {
        }

        public void Start()
        {
            var tag = $"{this}.Start";
            try
            {
                // The handler is attached before the request is sent. Each call to Start attaches
                // it once more, so calling Start twice would handle every reply twice.
                ApiEvents.Instance.Version.LatestVersionReceived += OnLatestVersionReceived;
                VersionApi.Instance.GetLatestVersion(AppInfo.PackageName, DeviceInfo.Platform.ToString());
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        void OnLatestVersionReceived(object sender, VersionReceivedEventArgs e)
        {
            var tag = $"{this}.OnLatestVersionReceived";
            try
            {
                // Both build strings must parse as whole numbers. A non-numeric value throws here
                // and is logged, skipping both the gateway update and the publish. Example: server
                // "120" and local "118" give 120 > 118, so the update event is published.
                var serverBuildNumber = int.Parse(e.VersionInfo.BuildNumber);
                var localBuildNumber = int.Parse(AppInfo.BuildString);
                Gateway.Instance.VersionInfoDetails = e.VersionInfo;
                if (serverBuildNumber > localBuildNumber)
                {
                    MessageBus.Instance.Publish(
                    new Events.UpdateAvailableEvent("", e.VersionInfo, false));
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
