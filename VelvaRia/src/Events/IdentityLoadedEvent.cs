using VelvaRia.Identity.Models;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class IdentityLoadedEvent : IMessage
    {
        public string Description { get; set; }
        public AccessData accessData { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// IsOnMainThread is not set here, so it stays false unless assigned.
        /// </summary>
        public IdentityLoadedEvent(string desc, AccessData access)
        {
            Description = desc;
            accessData = access;
        }
    }
}
