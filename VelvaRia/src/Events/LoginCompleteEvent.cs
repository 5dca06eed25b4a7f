using EventBus.Interfaces;

namespace VelvaRia.Events
{
    /// <summary>
    /// Only a flag, which is false unless set after construction.
    /// </summary>
    public class LoginCompleteEvent : IMessage
    {
        public bool IsOnMainThread { get; set; }
    }
}
