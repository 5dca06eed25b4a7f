namespace VelvaRia.Identity.Models
{
    /// <summary>
    /// The sign-in state: AnonymousState while signed out, OnlineState while signed in.
    /// </summary>
    public abstract class State
    {
        public bool IsLoggedIn { get; set; }

        public AccessData Access { get; set; }

        public abstract State RequestLogin(AccessData accessData);

        public abstract void RequestLogout();

        public abstract void RequestUserData();
    }
}
