/*
 * Event data wrapping a single VersionInfo, shared by the latest-version and requested-version
 * delegates.
 */
using VelreVel.AppBackend.Model;
using System;

namespace VelreVel.AppBackend.Events.Models
{
    public class VersionReceivedEventArgs
        : EventArgs
    {
        public VersionReceivedEventArgs(VersionInfo versionInfo)
        {
            VersionInfo = versionInfo;
        }

        public VersionInfo VersionInfo { get; set; }
    }
}
