using Real.MELBENO.Schemas.Generated;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class DataReceivedEvent : IMessage
    {
        public string Description { get; set; }
        public User User { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// user is stored as given; nothing here checks it for null.
        /// </summary>
        public DataReceivedEvent(string desc, User user, bool main)
        {
            Description = desc;
            User = user;
            IsOnMainThread = main;
        }
    }
}
