using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class BottomSheetPositionChangedEvent : IMessage
    {
        public bool IsExpanded { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// Both values are required; nothing here has a default.
        /// </summary>
        public BottomSheetPositionChangedEvent(bool isExpanded, bool main)
        {
            IsExpanded = isExpanded;
            IsOnMainThread = main;
        }
    }
}
