/*
 * Bus message carrying a validation failure description and a flag for whether it was published on
 * the main thread.
 */
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class UserValidationFailedEvent : IMessage
    {
        #region Properties
        public string Description { get; set; }
        public bool IsOnMainThread { get; set; }
        #endregion
        #region Ctor
        public UserValidationFailedEvent (string desc, bool main)
        {
            Description = desc;
            IsOnMainThread = main;
        }
        #endregion
    }
}
