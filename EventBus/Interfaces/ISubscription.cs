namespace EventBus.Interfaces
{
    /// <summary>
    /// A handler's subscription to messages of type T, handed back to MessageBus.UnSubscribe.
    /// </summary>
    public interface ISubscription<T> where T : IMessage
    {
    }
}
