using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class AppUserUpdatedEvent : IMessage
    {
        public bool IsNewUser { get; set; }
        public bool IsLogout { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// With no arguments both flags are false; IsOnMainThread stays false unless set.
        /// </summary>
        public AppUserUpdatedEvent(bool isNewUser = false, bool isLogout = false)
        {
            IsNewUser = isNewUser;
            IsLogout = isLogout;
        }
    }
}
