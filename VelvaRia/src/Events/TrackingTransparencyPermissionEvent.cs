/*
 * Bus message carrying a CrossATTStatus permission value and whether it was published on the main
 * thread.
 */
using EventBus.Interfaces;
using VelvaRia.Models;

namespace VelvaRia.Events
{
    public class TrackingTransparencyPermissionEvent : IMessage
    {
        #region Properties
        public CrossATTStatus Permission { get; set; }
        public bool IsOnMainThread { get; set; }
        #endregion
        #region Ctor
        public TrackingTransparencyPermissionEvent (CrossATTStatus permission, bool mainThread)
        {
            Permission = permission;
            IsOnMainThread = mainThread;
        }
        #endregion
    }
}
