using System;
using EventBus.Interfaces;

namespace VelvaRia.Events
{
    public class AppLifecycleEventAppLink : IMessage
    {
        public Uri Uri { get; set; }
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// main becomes IsOnMainThread; the Uri is kept as given.
        /// </summary>
        public AppLifecycleEventAppLink(Uri uri, bool main)
        {
            Uri = uri;
            IsOnMainThread = main;
        }
    }
}
