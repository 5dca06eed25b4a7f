/*
 * A process-wide singleton that groups one event holder per API area. All holders are created
 * together in the private constructor, so API clients and subscribers reach the same instances
 * through ApiEvents.Instance.
 */
using VelreVel.AppBackend.Events.Models;
using System;

namespace VelreVel.AppBackend.Events
{
    public class ApiEvents
    {
        private static object _syncroot = new object();

        private static ApiEvents _instance;

        public static ApiEvents Instance
        {
            get
            {
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new ApiEvents();
                    }
                }

                return _instance;
            }
        }


        public VersionApiEvents Version { get; }

        public PushApiEvents Push { get; }
        public FeedApiEvents Feed { get; }
        public CouponApiEvents Coupon { get; }
        public AppUserApiEvents AppUser { get; }
        public AdEvents Advertisements { get; }
        /// <summary>
        /// Unlike its siblings, this property has a setter. Replacing it leaves handlers attached
        /// to the old StoreEvents out of events raised through the new one.
        /// </summary>
        public StoreEvents Stores { get; set; }
        public NoticeApiEvents AppNotice { get; }

        private ApiEvents()
        {
            Advertisements = new AdEvents();
            AppUser = new AppUserApiEvents();
            Feed = new FeedApiEvents();
            Coupon = new CouponApiEvents();
            Push = new PushApiEvents();
            Stores = new StoreEvents();
            Version = new VersionApiEvents();
            AppNotice = new NoticeApiEvents();
        }
    }
}
