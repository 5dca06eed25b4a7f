/*
 * Keeps one shared flag in a lazily created singleton. The coupon center view model sets it before
 * opening an outside browser page and clears it in OnDisappearing.
 */
namespace DravaVo.Features.CouponCenter.Helpers
{
    public class NavigationHelper
    {
        private static NavigationHelper _instance;

        private static object _syncroot = new object();

        private bool _isNavigatingInternal;

        private NavigationHelper() { }

        public static NavigationHelper Instance
        {
            get
            {
                // The lock is taken on every read, so the instance is created only once even when
                // several threads ask for it at the same time.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new NavigationHelper();
                    }
                }
                return _instance;
            }
        }

        public bool IsNavigatingInternal
        {
            set { _isNavigatingInternal = value; }
            get { return _isNavigatingInternal; }
        }
    }
}
