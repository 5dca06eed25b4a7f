/*
 * Keeps a process-wide coupon summary and turns coupon API replies into MessageBus events. The
 * lazily created singleton subscribes, on construction, to the API's coupon completion events and
 * to bus events for user data, logout, app launch and user updates. Those triggers call
 * CheckCoupons or GetCoupons, which send the current user id, or an empty id, to CouponApi.
 * Replies come back through OnCouponRequestCompleted and OnAvailableRequestCompleted, which merge
 * in still-valid persistent coupons and publish CouponsReceivedEvent or CouponsAvailableEvent.
 * _status is shared by the handlers: user data and logout rebuild it, and the availability handler
 * updates its count and timestamp. Each method logs exceptions through Track.Exception instead of
 * throwing them to its caller.
 */
using System;

using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelvaRia.Events;
using VelvaRia.CouponCenter.Models;

using EventBus;
using EventBus.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace VelvaRia.CouponCenter
{
	public class CouponCenterService
    {
        #region Properties
        static CouponCenterService _instance = null;
        static readonly object syncRoot = new object();
        /// <summary>
        /// Creates the single instance on first access under syncRoot, so two threads can't each
        /// construct one and subscribe the handlers twice; every access takes the lock.
        /// </summary>
        public static CouponCenterService Instance
        {
            get {
                lock (syncRoot) {
                    if (_instance == null) {
                        _instance = new CouponCenterService ();
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Handles returned by MessageBus.Subscribe, kept so UnsubscribeEvents can hand them back
        /// to UnSubscribe.
        /// </summary>
        ISubscription<DataReceivedEvent> UserInformationReceivedSub { get; set; }
        ISubscription<LogoutEvent> LogoutEventSub { get; set; }
        ISubscription<AppLifecycleEventFinishedLaunching> FinishedLaunchingSub { get; set; }
        ISubscription<AppUserUpdatedEvent> AppUserUpdateSub { get; set; }
        private CouponApi _api;
        /// <summary>
        /// Null until Start, OnUserDataReceived, OnLogout or OnAvailableRequestCompleted assigns
        /// it, so Status can return null before any of these has run.
        /// </summary>
        private CouponCenterStatusModel _status;
        public CouponCenterStatusModel Status { get { return _status; } }
        /// <summary>
        /// Locally held coupons merged into every published list and count; only entries whose
        /// ValidTill has not yet passed are used.
        /// </summary>
        private List<CouponDetailsModel> _persistentCoupons;
        public bool HasPersistentCoupons
        {
            get
            {
                // Compares ValidTill with local time, so a coupon valid until 18:00 still counts
                // at exactly 18:00 and drops out just after.
                return _persistentCoupons.Where(c => c.ValidTill >= DateTime.Now).Any();
            }
        }
        #endregion
        #region Ctor and Dtor
        /// <summary>
        /// Runs once through Instance; because it subscribes here, the handlers are live as soon as
        /// anything first touches Instance.
        /// </summary>
        private CouponCenterService ()
        {
            SubscribeEvents ();
            _api = CouponApi.Instance;
            _persistentCoupons = new List<CouponDetailsModel>();
            SetupPersistentCoupons();
        }
        /// <summary>
        /// Detaches the API and bus handlers if the instance is ever collected.
        /// </summary>
        ~CouponCenterService ()
        {
            _api = null;
            UnsubscribeEvents ();
        }
        #endregion
        #region Subscribe to events
        /// <summary>
        /// Wires both API coupon completion events and four bus subscriptions; an exception part
        /// way through is logged and leaves the later subscriptions unregistered.
        /// </summary>
        private void SubscribeEvents ()
        {
            var ctxt = $"{this?.ToString ()}.SubscribeEvents";
            try {
                ApiEvents.Instance.Coupon.RequestComplete += OnCouponRequestCompleted;
                ApiEvents.Instance.Coupon.AvailableRequestComplete += OnAvailableRequestCompleted;
                UserInformationReceivedSub = MessageBus.Instance.Subscribe<DataReceivedEvent> (OnUserDataReceived);
                LogoutEventSub = MessageBus.Instance.Subscribe<VelvaRia.Events.LogoutEvent> (OnLogout);
                FinishedLaunchingSub = MessageBus.Instance.Subscribe<AppLifecycleEventFinishedLaunching> (OnFinishedLaunching);
                AppUserUpdateSub = MessageBus.Instance.Subscribe<AppUserUpdatedEvent> (OnAppUserUpdatedEvent);
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        private void UnsubscribeEvents ()
        {
            var ctxt = $"{this?.ToString ()}.UnsubscribeEvents";
            try {
                ApiEvents.Instance.Coupon.RequestComplete -= OnCouponRequestCompleted;
                ApiEvents.Instance.Coupon.AvailableRequestComplete -= OnAvailableRequestCompleted;
                MessageBus.Instance.UnSubscribe<DataReceivedEvent> (UserInformationReceivedSub);
                MessageBus.Instance.UnSubscribe<LogoutEvent> (LogoutEventSub);
                MessageBus.Instance.UnSubscribe<AppLifecycleEventFinishedLaunching> (FinishedLaunchingSub);
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Resets _status to an empty status with no account, family flag off and zero coupons; it
        /// sends no request.
        /// </summary>
        public void Start ()
        {
            var ctxt = $"{this?.ToString ()}.Start";
            try {
                _status = new CouponCenterStatusModel {
                    AccountNumber = "",
                    IsMyFamily = false,
                    LastUpdate = new DateTime(),
                    CouponsAvailable = 0
                };
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        /// <summary>
        /// Refreshes only the available count; the coupon list itself is fetched separately through
        /// GetCoupons.
        /// </summary>
        public void Resume ()
        {
            var ctxt = $"{this?.ToString ()}.Resume";
            try {
                CheckCoupons ();
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        /// <summary>
        /// Publishes only the still-valid persistent coupons, with no server call, by running the
        /// list handler with null event args; with none valid it publishes an empty list flagged
        /// false.
        /// </summary>
        public void GetPersistentCoupons ()
        {
            OnCouponRequestCompleted(this, null);
        }
        public void GetCoupons ()
        {
            var ctxt = $"{this?.ToString ()}.GetCoupons";
            try {
                // English cultures are sent with their region, other languages by two-letter code:
                // en-US is sent as en-US, de-DE as de.
                string culture = "";
                if(Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("en"))
                {
                    culture = Gateway.Instance.CurrentCulture.Name;
                }
                else
                {
                    culture = Gateway.Instance.CurrentCulture.TwoLetterISOLanguageName;
                }
                // Without user data the request still goes out, with an empty id.
                if (Gateway.Instance.AppUser.Data != null) {
                    // No return value is read; results arrive through
                    // ApiEvents.Instance.Coupon.RequestComplete, handled by
                    // OnCouponRequestCompleted.
                    _api.GetCoupons (Gateway.Instance.AppUser.Data.Id, culture);
                }
                else {
                    _api.GetCoupons (string.Empty, culture);
                }
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        /// <summary>
        /// Asks only whether coupons are available; the reply is handled by
        /// OnAvailableRequestCompleted, which publishes the count.
        /// </summary>
        public void CheckCoupons ()
        {
            var ctxt = $"{this?.ToString ()}.CheckCoupons";
            try {
                if (Gateway.Instance.AppUser.Data != null) {
                    _api.HasCoupons (Gateway.Instance.AppUser.Data.Id);
                }
                else {
                    _api.HasCoupons (string.Empty);
                }
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        public void TrackCouponView(string couponId)
        { 
            var ctxt = $"{this?.ToString()}.TrackCouponView";
            try
            {
                // View events are sent only when user data is present; otherwise nothing is sent.
                if (Gateway.Instance.AppUser.Data != null)
                {
                    _api.SendCouponViewEvent (Gateway.Instance.AppUser.Data.Id, couponId);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(ctxt, ex);
            }
        }
        #endregion
        #region Response messages
        /// <summary>
        /// Builds a fresh list on each reply: still-valid persistent coupons first, then each
        /// server coupon wrapped in a CouponDetailsModel.
        /// </summary>
        private void OnCouponRequestCompleted (object sender, CouponDetailsEventArgs e)
        {
            var ctxt = $"{this?.ToString ()}.OnCouponRequestCompleted";
            try {
                List<CouponDetailsModel> coupons = new List<CouponDetailsModel>();
                if(HasPersistentCoupons)
                {
                    coupons.AddRange(_persistentCoupons.Where(c => c.ValidTill >= DateTime.Now));
                }
                // e is null when called from GetPersistentCoupons, in which case only persistent
                // coupons are published.
                if (e != null && e.Coupons.Any())
                {
                    foreach (var s in e.Coupons)
                    {
                        coupons.Add(new CouponDetailsModel(s));
                    }
                }
                // The second flag mirrors whether the list has entries; the third is true in both
                // branches. Example: two valid persistent coupons and three from the server give
                // five entries and true.
                if (coupons.Any())
                { 
                    MessageBus.Instance.Publish(new CouponsReceivedEvent(coupons, true, true));
                }
                else
                {
                    MessageBus.Instance.Publish(new CouponsReceivedEvent(coupons, false, true));
                }
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        private void OnAvailableRequestCompleted (object sender, CouponsAvailableEventArgs e)
        {
            var ctxt = $"{this?.ToString ()}.OnAvailableRequestCompleted";
            try {
                // A reply can arrive before Start or user data has set _status, so a blank status
                // with IsMyFamily false is created here.
                if (_status == null) {
                    _status = new CouponCenterStatusModel ();
                }
                // Reset first so a reply without Current yields only the persistent count, not the
                // previous server number.
                _status.CouponsAvailable = 0;
                if (e != null && e.Current != null) {
                    _status.LastUpdate = e.Current.Timestamp;
                    _status.CouponsAvailable = e.Current.CouponsAvailable;
                }
                if(HasPersistentCoupons)
                {
                    // Example: the server reports 3 and two persistent coupons are still valid, so
                    // 5 is stored and published.
                    _status.CouponsAvailable += _persistentCoupons.Where(c => c.ValidTill >= DateTime.Now).Count();
                }
                MessageBus.Instance.Publish (new CouponsAvailableEvent (_status.CouponsAvailable, _status.IsMyFamily, false));
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        #endregion
        #region Subscriptions
        private void OnUserDataReceived (DataReceivedEvent e)
        {
            var ctxt = $"{this?.ToString ()}.OnUserDataReceived";
            try {
                // A null event or user leaves _status untouched and sends no request.
                if (e != null && e.User != null) {
                    var user = e.User;
                    _status = new CouponCenterStatusModel {
                        AccountNumber = user.AccountNumber,
                        IsMyFamily = user.SitePermissions.Family,
                        LastUpdate = new DateTime (),
                        CouponsAvailable = 0
                    };
                    // The new status starts at zero coupons; this request brings the real count
                    // back through OnAvailableRequestCompleted.
                    CheckCoupons ();
                }
            }
            catch (Exception ex) {
                Track.Exception (ctxt, ex);
            }
        }
        private void OnLogout(LogoutEvent e)
        {
            var ctxt = $"{this?.ToString()}.OnLogout";
            try
            {
                // Seeds the count with valid persistent coupons so it isn't zero before the server
                // replies; the availability handler later overwrites it.
                _status = new CouponCenterStatusModel
                {
                    AccountNumber = "",
                    IsMyFamily = false,
                    LastUpdate = new DateTime(),
                    CouponsAvailable = _persistentCoupons.Where(c => c.ValidTill >= DateTime.Now).Count()
                };
                CheckCoupons();
            }
            catch (Exception ex)
            {
                Track.Exception(ctxt, ex);
            }
        }
        private void OnFinishedLaunching(AppLifecycleEventFinishedLaunching e)
        {
            var ctxt = $"{this?.ToString()}.OnFinishedLaunching";
            try
            {
                CheckCoupons();
            }
            catch (Exception ex)
            {
                Track.Exception(ctxt, ex);
            }
        }
        private void OnAppUserUpdatedEvent(AppUserUpdatedEvent e)
        {
            var ctxt = $"{this?.ToString()}.OnAppUserUpdatedEvent";
            try
            {
                // The non-short-circuit | on two bools gives the same result as ||; other kinds of
                // user update trigger no check.
                if (e.IsNewUser | e.IsLogout)
                {
                    CheckCoupons();
                }
            }
            catch (Exception ex)
            {
                Track.Exception(ctxt, ex);
            }
        }
        #endregion
        #region search persistent coupons
        /// <summary>
        /// Assigns a new empty list, so HasPersistentCoupons and both handlers see no persistent
        /// coupons until entries are added.
        /// </summary>
        private void SetupPersistentCoupons()
        {
            var ctxt = $"{this?.ToString()}.SetupPersistentCoupons";
            try
            {
                _persistentCoupons = new List<CouponDetailsModel>();
            }
            catch (Exception ex)
            {
                Track.Exception(ctxt, ex);
            }
        }
        #endregion
    }
}
