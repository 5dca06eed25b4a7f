using EventBus.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Essentials;

namespace EventBus
{
    /// <summary>
    /// In-process message bus: handlers subscribe to a message type and are called with each message of
    /// that type that is published. It keeps its handlers alive until they unsubscribe.
    /// </summary>
    public sealed class MessageBus
    {
        private static readonly object _instanceLock = new object();
        private static MessageBus _instance;

        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by the subscribed type T. Reads and writes happen only under _lock.
        /// </summary>
        private readonly Dictionary<Type, List<IDelivery>> _subscriptions = new Dictionary<Type, List<IDelivery>>();

        public static MessageBus Instance
        {
            get
            {
                // The instance is created lazily under a lock, so concurrent first calls share one
                // instance.
                lock (_instanceLock)
                {
                    if (_instance == null)
                        _instance = new MessageBus();
                    return _instance;
                }
            }
        }

        private MessageBus()
        {
        }

        public ISubscription<T> Subscribe<T>(Action<T> handler) where T : IMessage
        {
            // A new subscription on every call: subscribing the same handler twice delivers each
            // message twice.
            var subscription = new Subscription<T>(handler);
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(T), out var list))
                {
                    list = new List<IDelivery>();
                    _subscriptions[typeof(T)] = list;
                }
                list.Add(subscription);
            }
            return subscription;
        }

        public void UnSubscribe<T>(ISubscription<T> subscription) where T : IMessage
        {
            // A null handle or one not made here is ignored.
            if (subscription is not IDelivery delivery)
                return;
            lock (_lock)
            {
                if (_subscriptions.TryGetValue(typeof(T), out var list))
                    list.Remove(delivery);
            }
        }

        public void ClearSubscriptions(Type messageType)
        {
            lock (_lock)
            {
                // Drops every handler of that type. Their handles stay harmless on UnSubscribe.
                _subscriptions.Remove(messageType);
            }
        }

        /// <summary>
        /// Hands the message to the handlers subscribed when the publish starts; handlers may subscribe,
        /// unsubscribe and publish meanwhile.
        /// </summary>
        public void Publish<T>(T message) where T : IMessage
        {
            if (message == null)
                return;
            IDelivery[] snapshot;
            lock (_lock)
            {
                // Looked up by the runtime type, so handlers subscribed to a base type or
                // interface never receive derived messages.
                if (!_subscriptions.TryGetValue(message.GetType(), out var list) || list.Count == 0)
                    return;
                // Copied under the lock, then delivered outside it, so handlers can change
                // subscriptions or publish without deadlock or a changed list.
                snapshot = list.ToArray();
            }
            foreach (var delivery in snapshot)
            {
                // Marked messages are queued to the main thread and Publish returns before they
                // run. Others run in order on the publisher's thread.
                if (message.IsOnMainThread)
                    MainThread.BeginInvokeOnMainThread(() => Deliver(delivery, message));
                else
                    Deliver(delivery, message);
            }
        }

        private static void Deliver(IDelivery delivery, object message)
        {
            try
            {
                // A throwing handler is only traced, so the remaining handlers still receive the
                // message.
                delivery.Deliver(message);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"MessageBus: handler of {message.GetType().Name} failed: {ex}");
            }
        }

        private interface IDelivery
        {
            void Deliver(object message);
        }

        private sealed class Subscription<T> : ISubscription<T>, IDelivery where T : IMessage
        {
            private readonly Action<T> _handler;

            public Subscription(Action<T> handler)
            {
                _handler = handler;
            }

            public void Deliver(object message)
            {
                // Lists are keyed by typeof(T) and found by the message's runtime type, so the
                // message here is a T.
                _handler((T)message);
            }
        }
    }
}
