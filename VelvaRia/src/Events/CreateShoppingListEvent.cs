using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class CreateShoppingListEvent : IMessage
    {
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// Carries nothing beyond the main-thread flag.
        /// </summary>
        public CreateShoppingListEvent(bool main)
        {
            IsOnMainThread = main;
        }
    }
}
