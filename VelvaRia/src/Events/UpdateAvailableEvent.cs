/*
 * Bus message carrying a description text, the backend VersionInfo of an available update, and a
 * flag for whether it was published on the main thread.
 */
using EventBus.Interfaces;
using VelreVel.AppBackend.Model;

namespace VelvaRia.Events
{
    public class UpdateAvailableEvent : IMessage
    {
        #region Properties
        public string Description { get; set; }
        public VersionInfo VersionInfo { get; set; }
        public bool IsOnMainThread { get; set; }
        #endregion
        #region Ctor
        public UpdateAvailableEvent (string desc, VersionInfo versionInfo, bool main)
        {
            Description = desc; 
            VersionInfo = versionInfo;
            IsOnMainThread = main;
        }
        #endregion
    }
}
