namespace EventBus.Interfaces
{
    /// <summary>
    /// A message on the MessageBus; one with IsOnMainThread set is handled on the main thread.
    /// </summary>
    public interface IMessage
    {
        bool IsOnMainThread { get; set; }
    }
}
