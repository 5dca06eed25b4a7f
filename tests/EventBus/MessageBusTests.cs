using EventBus;
using EventBus.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;

namespace Tests.EventBus
{
    public class MessageBusTests
    {
        private class Ping : IMessage
        {
            public bool IsOnMainThread { get; set; }
        }

        private class Pong : IMessage
        {
            public bool IsOnMainThread { get; set; }
        }

        [Fact]
        public void HandlerUnsubscribingAndPublishingDuringPublishLeavesOthersCalled()
        {
            var bus = MessageBus.Instance;
            var calls = new List<string>();
            // Set to null first so the lambda can capture the subscription that Subscribe returns.
            ISubscription<Ping> first = null;
            first = bus.Subscribe<Ping>(m =>
            {
                calls.Add("first");
                bus.UnSubscribe(first);
                bus.Publish(new Pong());
            });
            var pong = bus.Subscribe<Pong>(m => calls.Add("pong"));
            var second = bus.Subscribe<Ping>(m => calls.Add("second"));

            bus.Publish(new Ping());
            bus.Publish(new Ping());
            // The bus is a singleton, so subscriptions are removed to keep them out of other
            // tests.
            bus.UnSubscribe(second);
            bus.UnSubscribe(pong);

            // The first Ping delivers first, then the Pong it published, then second; by the
            // second Ping, first has already unsubscribed.
            Assert.Equal(new[] { "first", "pong", "second", "second" }, calls);
        }

        [Fact]
        public void ClearSubscriptionsDropsOnlyThatTypeAndNullUnsubscribeIsHarmless()
        {
            var bus = MessageBus.Instance;
            int pings = 0, pongs = 0;
            // This subscription is not kept; ClearSubscriptions alone must remove it.
            bus.Subscribe<Ping>(m => pings++);
            var pong = bus.Subscribe<Pong>(m => pongs++);

            // A null subscription must not throw or remove anything.
            bus.UnSubscribe<Ping>(null);
            bus.ClearSubscriptions(typeof(Ping));
            bus.Publish(new Ping());
            bus.Publish(new Pong());
            bus.UnSubscribe(pong);

            Assert.Equal((0, 1), (pings, pongs));
        }

        [Fact]
        public async Task MainThreadMessageRunsOnHostMainThread()
        {
            // The thread drains the queue and stands in for the main thread, and the dispatcher
            // posts work onto it.
            var queue = new System.Collections.Concurrent.BlockingCollection<System.Action>();
            var main = new Thread(() => { foreach (var a in queue.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            main.Start();
            StandIn.MainThreadDispatcher = queue.Add;
            var threads = new List<Thread>();
            var sub = MessageBus.Instance.Subscribe<Ping>(m => { lock (threads) threads.Add(Thread.CurrentThread); });
            try
            {
                await Task.Run(() => MessageBus.Instance.Publish(new Ping { IsOnMainThread = true }));
                // Delivery to the main thread goes through the queue, so it is awaited by polling.
                Assert.True(Wait.For(() => threads.Count == 1));
                var publisher = await Task.Run(() => { MessageBus.Instance.Publish(new Ping()); return Thread.CurrentThread; });
                // Without IsOnMainThread, the handler runs synchronously on the publishing thread.
                Assert.Equal(new[] { main, publisher }, threads);
            }
            finally
            {
                MessageBus.Instance.UnSubscribe(sub);
                StandIn.MainThreadDispatcher = null;
                queue.CompleteAdding();
            }
        }
    }
}
