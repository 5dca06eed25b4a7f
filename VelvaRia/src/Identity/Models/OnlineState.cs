using System;
using EventBus;
using Real.MELBENO;
using Real.MELBENO.Events;
using VelvaRia.Events;

namespace VelvaRia.Identity.Models
{
    /// <summary>
    /// The signed-in state. It hands its tokens to UserManager, loads the user's data and, on
    /// logout, forgets the stored tokens and user.
    /// </summary>
    public class OnlineState : State
    {
        private string _userRequestId;

        public OnlineState(State previous) : this(previous.Access)
        {
            IsLoggedIn = previous.IsLoggedIn;
        }

        public OnlineState(AccessData accessData) : base()
        {
            IsLoggedIn = true;
            Access = accessData ?? new AccessData();
            UserManager.Instance.Token = new RossoToken(Access.IdentityProviderAccessToken ?? string.Empty,
                Access.IdentityProviderRefreshToken ?? string.Empty,
                Access.IdentityProviderExpires ?? string.Empty);
            RequestUserData();
        }

        /// <summary>
        /// Already signed in: new tokens replace the old ones and the state stays.
        /// </summary>
        public override State RequestLogin(AccessData accessData)
        {
            if (accessData != null)
            {
                Access = accessData;
            }
            return this;
        }

        public override void RequestLogout()
        {
            IsLoggedIn = false;
            UserManager.Instance.Token = null;
            Gateway.Instance.Storage.DeleteIdentity();
            Gateway.Instance.Storage.DeleteUser();
            MessageBus.Instance.Publish(new LogoutEvent(false));
        }

        public override void RequestUserData()
        {
            try
            {
                // The id is unknown until GetUser returns; a reply before that (offline) is this one.
                _userRequestId = null;
                UserManager.Instance.OperationCompleted += OnUserReceived;
                _userRequestId = UserManager.Instance.GetUser();
            }
            catch (Exception e)
            {
                UserManager.Instance.OperationCompleted -= OnUserReceived;
                Track.Exception($"{this}.RequestUserData", e);
            }
        }

        private void OnUserReceived(object sender, OperationCompleteEventArgs e)
        {
            try
            {
                if (_userRequestId != null && e.RequestId != _userRequestId)
                    return;

                UserManager.Instance.OperationCompleted -= OnUserReceived;
                var user = UserManager.Instance.User;
                if (e.StatusCode != 200 || user == null)
                    return;

                Gateway.Instance.Storage.SaveUser(user);
                // The device's app user (backend profile) carries the signed-in account.
                Gateway.Instance.AppUser.GetViaRossoAccountNumber(user.AccountNumber);
                MessageBus.Instance.Publish(new UserStateChangedEvent(user, true, true));
                MessageBus.Instance.Publish(new DataReceivedEvent("", user, true));
            }
            catch (Exception ex)
            {
                Track.Exception($"{this}.OnUserReceived", ex);
            }
        }
    }
}
