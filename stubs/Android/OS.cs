// Stand-in for Mono.Android's Android.OS: Bundle, Build, the storage folders (below the Essentials stand-in's data
// folder) and the main thread. The main thread is a Looper that the host runs: either on its own thread
// (Looper.PrepareMainLooper, then Looper.Loop) or, when it asks Looper.MainLooper before that, on a thread
// started for it. Posted actions run there one at a time; async code awaited there comes back to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public bool ContainsKey(string key) => _values.ContainsKey(key);
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level of the Android version that the Essentials stand-in reports (11: R).</summary>
            public static BuildVersionCodes SdkInt => Xamarin.Essentials.DeviceInfo.Version.Major >= 11 ? BuildVersionCodes.R : BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = System.IO.Path.Combine(Xamarin.Essentials.StandIn.DataFolder, "storage", type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public sealed class Looper
    {
        [ThreadStatic]
        private static Looper _myLooper;
        private static Looper _mainLooper;
        private static readonly object _lock = new object();
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        private Looper(Thread thread)
        {
            Thread = thread;
        }

        public Thread Thread { get; }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        /// <summary>The main thread's looper; started on a thread of its own if the host prepared none.</summary>
        public static Looper MainLooper
        {
            get
            {
                lock (_lock)
                {
                    if (_mainLooper == null)
                    {
                        var thread = new Thread(() => Loop()) { IsBackground = true, Name = "main" };
                        _mainLooper = new Looper(thread);
                        thread.Start();
                    }
                    return _mainLooper;
                }
            }
        }

        public static Looper MyLooper() => _myLooper ?? (_mainLooper?.IsCurrentThread == true ? _mainLooper : null);

        /// <summary>Makes the calling thread the main thread; the host then calls Loop on it.</summary>
        public static void PrepareMainLooper()
        {
            lock (_lock)
            {
                if (_mainLooper != null)
                    throw new InvalidOperationException("The main Looper has already been prepared.");
                _mainLooper = _myLooper = new Looper(Thread.CurrentThread);
            }
        }

        /// <summary>Runs the calling thread's queue until Quit.</summary>
        public static void Loop()
        {
            var looper = MyLooper() ?? throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
            _myLooper = looper;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
            foreach (var action in looper._queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    AndroidEnvironment.Raise(ex);
                }
            }
        }

        public void Quit()
        {
            _queue.CompleteAdding();
        }

        internal bool Post(Action action)
        {
            try
            {
                _queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action) => Looper.Post(action);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(_ => Looper.Post(action), TaskScheduler.Default);
            return true;
        }
    }
}
