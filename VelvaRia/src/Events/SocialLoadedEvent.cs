/*
 * Message pairing a text description with social login provider data, plus the thread flag.
 */
using EventBus.Interfaces;
using VelvaRia.Identity.Models;

namespace VelvaRia.Events
{
    public class SocialLoadedEvent: IMessage
    {
        public string Description { get; set; }
        public SocialLoginProviderData SocialData { get; set; }

        // IMessage
        public bool IsOnMainThread { get; set; }

        /// <summary>
        /// Both values are stored as passed, without null checks.
        /// </summary>
        public SocialLoadedEvent(string desc, SocialLoginProviderData social, bool main)
        {
            Description = desc;
            SocialData = social;
            IsOnMainThread = main;
        }
    }
}
