using System;

namespace VelvaRia.Identity.Models
{
    public class AnonymousState : State
    {
        /// <summary>
        /// This is the initial state which is created upon app launching
        /// </summary>
        public AnonymousState() : base()
        {
            IsLoggedIn = false;
            Access = new AccessData();
        }
        /// <summary>
        /// Anonymous state can only be transition by a successful login which will
        /// increment us to an online state.
        /// </summary>
        /// <param name="accessData"></param>
        /// <returns></returns>
        public override State RequestLogin(AccessData accessData)
        {
            try
            {
                // A null access leaves the state signed out and returns the same instance.
                if (accessData == null) return this;
                IsLoggedIn = true;
                ProcessAccessData(accessData);
                // The online state is built from this instance, taking over its IsLoggedIn and
                // copied Access.
                return new OnlineState(this);
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.RequestLogin", e);
                // On error this returns null, and callers that assign it to State then hold null.
                return null;
            }
        }

        public override void RequestLogout()
        {
            // Throws on purpose. Callers catch NotImplementedException to mean there is nothing to
            // do while signed out.
            throw new NotImplementedException();
        }

        public override void RequestUserData()
        {
            throw new NotImplementedException();
        }
        private void ProcessAccessData(AccessData accessData)
        {
            try
            {
                if (accessData == null) return;
                // Copies each field into this state's own AccessData, so later changes to the
                // argument do not reach it.
                this.Access.IdentityProviderAccessToken = accessData.IdentityProviderAccessToken;
                this.Access.IdentityProviderRefreshToken = accessData.IdentityProviderRefreshToken;
                this.Access.IdentityProviderExpires = accessData.IdentityProviderExpires;
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.ProcessAccessData", e);
            }
        }

        ~AnonymousState()
        {
            Track.Info($"{this}.Destructor", "called");
        }
    }
}
