using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class PasswordRecoverySuccessfulEvent : IMessage
    {
        public bool IsOnMainThread { get; set; }

        public PasswordRecoverySuccessfulEvent(bool main)
        {
            IsOnMainThread = main;
        }
    }
}
