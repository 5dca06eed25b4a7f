/*
 * Bus message with no payload except a flag saying whether it was raised on the main thread.
 */
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class UpdateUserCompletedEvent : IMessage
    {
        #region Properties
        public bool IsOnMainThread { get; set; }
        #endregion
        #region Ctor
        public UpdateUserCompletedEvent (bool main)
        {
            IsOnMainThread = main;
        }
        #endregion
    }
}
