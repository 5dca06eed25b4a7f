namespace DravaVo.Base
{
    /// <summary>
    /// What EventParameterConverter hands to a command bound by EventToCommandBehavior: the element that
    /// raised the event.
    /// </summary>
    public class EventParameterObject
    {
        public object Sender { get; set; }
    }
}
