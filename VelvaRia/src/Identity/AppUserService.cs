using System;
using VelreVel.AppBackend.Api;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelreVel.AppBackend.Model;
using Xamarin.Essentials;
using Real.MELBENO;
using VelvaRia.Events;
using EventBus;
using EventBus.Interfaces;

namespace VelvaRia.Identity
{
    /// <summary>
    /// Holds the one backend profile for this app, loaded by account number or push player id and
    /// cleared on logout.
    /// </summary>
    public class AppUserService
    {
        #region singleton
        /// <summary>
        /// Implementing a lock object using a synroot property
        /// </summary>
        static readonly object syncRoot = new object();

        /// <summary>
        /// Internal variable which holds the singleton instance
        /// </summary>
        private static AppUserService _instance = null;

        /// <summary>
        /// Static method to retrieve the singleton instance
        /// </summary>
        /// <returns>the singleton instance</returns>
        public static AppUserService Instance
        {
            get
            {
                // The lock keeps two threads from both creating an instance and subscribing to
                // logout twice.
                lock (syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new AppUserService();
                    }
                }

                return _instance;
            }
        }
        #endregion

        AppUser _data = null;

        public AppUser Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        private ISubscription<LogoutEvent> LogoutEventSub;

        private AppUserService()
        {
            // The subscription is kept in a field for the life of the singleton, so logout always
            // clears Data.
            LogoutEventSub = MessageBus.Instance.Subscribe<LogoutEvent>(OnLogout);
        }

        public void GetViaRossoAccountNumber(string accountNumber)
        {
            var tag = $"{this?.ToString()}.GetViaRossoAccountNumber";

            try
            {
                // With no profile loaded yet, the result arrives later through
                // OnAppUserViaRossoReceived. Otherwise the loaded profile is refreshed from the
                // current login and saved right away.
                if(Data==null)
                {
                    ApiEvents.Instance.AppUser.RequestComplete += OnAppUserViaRossoReceived;
                    AppUserApi.Instance.RequestUser(RequestType.ROSSO,accountNumber);
                }
                else
                {
                    if(UserManager.Instance.User!=null)
                    {
                        Data.AccountNumber = UserManager.Instance.User.AccountNumber;
                        Data.Email = UserManager.Instance.User.Email;
                        Data.IsEbonEnabled = UserManager.Instance.User.SitePermissions.Ebon;
                        Data.IsLoyaltyEnabled = UserManager.Instance.User.SitePermissions.DigitaleTreue;
                        Data.IsMyFamilyEnabled = UserManager.Instance.User.SitePermissions.Family;
                        Data.IsPaybackEnabled = UserManager.Instance.User.SitePermissions.Payback;
                        Data.PaybackNumber = UserManager.Instance.User.PaybackNumber;
                    }

                    AppUserApi.Instance.UpdateUser(Data);
                    MessageBus.Instance.Publish(new AppUserUpdatedEvent());
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so callers get no exception and Data stays as it was.
                Track.Exception(tag, e);
            }
        }

        string _oneSignalPlayerId;

        public void GetViaOneSignalPlayerId(string playerId)
        {
            var tag = $"{this?.ToString()}.GetViaOneSignalPlayerId";
            
            try
            {
                // With no profile loaded yet, the result arrives later through
                // OnAppUserViaOneSignalReceived. Otherwise only the player id changes on the
                // loaded profile.
                if(Data==null)
                {
                    ApiEvents.Instance.AppUser.RequestComplete += OnAppUserViaOneSignalReceived;
                    // The id is kept for the callbacks, which build the new profile from it and
                    // re-run the search with it.
                    _oneSignalPlayerId = playerId;
                    AppUserApi.Instance.RequestUser(RequestType.ONE_SIGNAL, playerId);
                }
                else
                {
                    Data.OneSignalPlayerId = playerId;

                    AppUserApi.Instance.UpdateUser(Data);
                    MessageBus.Instance.Publish(new AppUserUpdatedEvent());
                }
            }
            catch(Exception e)
            {
                Track.Exception(tag, e);
            }
        }


        /// <summary>
        /// Sends whatever is in Data as it stands. Callers change Data first and then call this.
        /// </summary>
        public void SaveChanges()
        {
            var tag = $"{this?.ToString()}.SaveChanges";

            try
            {
                AppUserApi.Instance.UpdateUser(Data);
                MessageBus.Instance.Publish(new AppUserUpdatedEvent());
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private void OnAppUserViaRossoReceived(object sender, AppUserEventArgs e)
        {
            var tag = $"{this?.ToString()}.OnAppUserViaRossoReceived";

            try
            {
                // A reply to another lookup is left to its own handler. Each handler then
                // unsubscribes itself first, so it runs for one response of its own lookup only
                // and a re-run of the search does not add a second subscription.
                if (e != null && e.RequestType != RequestType.ROSSO)
                {
                    return;
                }
                ApiEvents.Instance.AppUser.RequestComplete -= OnAppUserViaRossoReceived;
                if(e==null)
                {
                    return;
                }
                // A successful lookup with no user means no profile exists yet, so one is created
                // and the search runs again once OperationComplete fires.
                if(e.IsSuccess && e.User==null)
                {
                    ApiEvents.Instance.AppUser.OperationComplete += OnAppUserViaRossoUpdated;

                    // This branch reads UserManager.Instance.User with no null check, so it
                    // expects a logged-in user when the lookup finishes.
                    AppUserApi.Instance.CreateUser(new AppUser()
                    {
                        AccountNumber = UserManager.Instance.User.AccountNumber,
                        Email = UserManager.Instance.User.Email,
                        Id = "1",
                        IsCouponCenterEnabled = false,
                        IsEbonEnabled = UserManager.Instance.User.SitePermissions.Ebon,
                        IsLoyaltyEnabled = UserManager.Instance.User.SitePermissions.DigitaleTreue,
                        IsMyFamilyEnabled = UserManager.Instance.User.SitePermissions.Family,
                        IsPaybackEnabled = UserManager.Instance.User.SitePermissions.Payback,
                        PaybackNumber = UserManager.Instance.User.PaybackNumber,
                        GalbeFen = AppInfo.VersionString,
                        IsOneSignalEnabled = Gateway.Instance.Storage.GetOneSignalConsent(),
                        IsRadarEnabled = Gateway.Instance.Storage.GetRadarConsent(),
                        StoreBkz = Gateway.Instance.MyStore.Bkz
                    });
                }
                else if(e.IsSuccess && e.User!=null)
                {
                    var user = e.User;
                    user.Email = UserManager.Instance.User.Email;
                    user.IsEbonEnabled = UserManager.Instance.User.SitePermissions.Ebon;
                    user.IsLoyaltyEnabled = UserManager.Instance.User.SitePermissions.DigitaleTreue;
                    user.IsMyFamilyEnabled = UserManager.Instance.User.SitePermissions.Family;
                    user.IsPaybackEnabled = UserManager.Instance.User.SitePermissions.Payback;
                    user.PaybackNumber = UserManager.Instance.User.PaybackNumber;
                    user.GalbeFen = AppInfo.VersionString;
                    user.IsOneSignalEnabled = Gateway.Instance.Storage.GetOneSignalConsent();
                    user.IsRadarEnabled = Gateway.Instance.Storage.GetRadarConsent();
                    user.StoreBkz = Gateway.Instance.MyStore?.Bkz;

                    // this shouldn't matter if it finishes ever, we can run in the background
                    System.Threading.Tasks.Task.Run(() => { return AppUserApi.Instance.UpdateUser(user); });
                    
                    // Data is set before the background update finishes, so the local copy is
                    // current even if the save is slow or fails.
                    Data = user;

                    // The true flag marks that the profile was just loaded from the backend,
                    // unlike the plain update events from the other methods.
                    MessageBus.Instance.Publish(new AppUserUpdatedEvent(true));
                }

            }
            catch (Exception f)
            {
                Track.Exception(tag, f);
            }
        }

        private void OnAppUserViaRossoUpdated(object sender, AppUserEventArgs e)
        {
            var tag = $"{this?.ToString()}.OnAppUserViaRossoUpdated";

            try
            {
                ApiEvents.Instance.AppUser.OperationComplete -= OnAppUserViaRossoUpdated;

                // now re-run the initial search
                ApiEvents.Instance.AppUser.RequestComplete += OnAppUserViaRossoReceived;
                AppUserApi.Instance.RequestUser(RequestType.ROSSO, Gateway.Instance.Identity.User.AccountNumber);

            }
            catch (Exception f)
            {
                Track.Exception(tag, f);
            }
        }

        private void OnAppUserViaOneSignalReceived(object sender, AppUserEventArgs e)
        {
            var tag = $"{this?.ToString()}.OnAppUserViaOneSignalReceived";

            try
            {
                if (e != null && e.RequestType != RequestType.ONE_SIGNAL)
                {
                    return;
                }
                ApiEvents.Instance.AppUser.RequestComplete -= OnAppUserViaOneSignalReceived;
                if(e==null)
                {
                    return;
                }
                if(e.IsSuccess && e.User==null)
                {
                    ApiEvents.Instance.AppUser.OperationComplete += OnAppUserViaOneSignalUpdated;

                    // A push-only profile has no account, so the player id with a fixed domain
                    // fills Email and every permission starts off.
                    AppUserApi.Instance.CreateUser(new AppUser()
                    {
                        OneSignalPlayerId = _oneSignalPlayerId,
                        Email = _oneSignalPlayerId+"@onesignal.com",
                        Id = "1",
                        IsCouponCenterEnabled = false,
                        IsEbonEnabled = false,
                        IsLoyaltyEnabled = false,
                        IsMyFamilyEnabled = false,
                        IsPaybackEnabled = false,
                        GalbeFen = AppInfo.VersionString,
                        IsOneSignalEnabled = Gateway.Instance.Storage.GetOneSignalConsent(),
                        IsRadarEnabled = Gateway.Instance.Storage.GetRadarConsent(),
                        StoreBkz = Gateway.Instance.MyStore?.Bkz
                    });
                }
                else if(e.IsSuccess && e.User!=null)
                {
                    var user = e.User;
                    // When nobody is logged in, the account fields the backend returned are kept
                    // and only app-level values are refreshed.
                    if(UserManager.Instance.User!=null)
                    {
                        user.AccountNumber = UserManager.Instance.User.AccountNumber;
                        user.Email = UserManager.Instance.User.Email;
                        user.IsEbonEnabled = UserManager.Instance.User.SitePermissions.Ebon;
                        user.IsLoyaltyEnabled = UserManager.Instance.User.SitePermissions.DigitaleTreue;
                        user.IsMyFamilyEnabled = UserManager.Instance.User.SitePermissions.Family;
                        user.IsPaybackEnabled = UserManager.Instance.User.SitePermissions.Payback;
                        user.PaybackNumber = UserManager.Instance.User.PaybackNumber;
                    }
                    user.GalbeFen = AppInfo.VersionString;
                    user.IsOneSignalEnabled = Gateway.Instance.Storage.GetOneSignalConsent();
                    user.IsRadarEnabled = Gateway.Instance.Storage.GetRadarConsent();
                    // As in the account update path, a missing preferred store leaves StoreBkz null
                    // here instead of throwing.
                    user.StoreBkz = Gateway.Instance.MyStore?.Bkz;

                    // this shouldn't matter if it finishes ever, we can run in the background
                    System.Threading.Tasks.Task.Run(() => { return AppUserApi.Instance.UpdateUser(user); });
                    
                    Data = user;

                    MessageBus.Instance.Publish(new AppUserUpdatedEvent(true));
                }

            }
            catch (Exception f)
            {
                Track.Exception(tag, f);
            }
        }

        private void OnAppUserViaOneSignalUpdated(object sender, AppUserEventArgs e)
        {
            var tag = $"{this?.ToString()}.OnAppUserViaOneSignalUpdated";

            try
            {
                ApiEvents.Instance.AppUser.OperationComplete -= OnAppUserViaOneSignalUpdated;

                // now re-run the initial search
                ApiEvents.Instance.AppUser.RequestComplete += OnAppUserViaOneSignalReceived;
                AppUserApi.Instance.RequestUser(RequestType.ONE_SIGNAL, _oneSignalPlayerId);

            }
            catch (Exception f)
            {
                Track.Exception(tag, f);
            }
        }

        private void OnLogout(LogoutEvent e)
        {
            var tag = $"{this?.ToString()}.OnLogout";

            try
            {
                Data = null;
                // The second flag marks the update as caused by logout, so listeners can tell a
                // cleared profile from a refreshed one.
                MessageBus.Instance.Publish(new AppUserUpdatedEvent(false, true));
            }
            catch (Exception f)
            {
                Track.Exception(tag, f);
            }
        }
    }
}
