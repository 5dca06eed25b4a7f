/*
 * Bus message carrying a generated-schema User, whether that user is logged in, and a flag for
 * whether it was published on the main thread.
 */
using EventBus.Interfaces;
using Real.MELBENO.Schemas.Generated;

namespace VelvaRia.Events
{
    public class UserStateChangedEvent : IMessage
    {
        #region Properties
        public Real.MELBENO.Schemas.Generated.User User { get; set; }
        public bool IsLoggedIn { get; set; }
        public bool IsOnMainThread { get; set; }
        #endregion
        #region Ctor
        public UserStateChangedEvent (User user, bool isLoggedIn, bool main)
        {
            User = user; 
            IsLoggedIn = isLoggedIn;
            IsOnMainThread = main;
        }
        #endregion
    }
}
