using System;
using Real.MELBENO.Util;

namespace VelvaRia.Identity.Models
{
    /// <summary>
    /// Access data is a model for storing the access token
    /// from the authentication service provider. 
    /// </summary>
    public class AccessData
    {
        public string Id { get; set; }

        /// <summary>
        /// This is the access token from the Identity Provider ( not the RAP access token )
        /// </summary>
        public string IdentityProviderAccessToken { get; set; }

        public string IdentityProviderRefreshToken { get; set; }

        public string IdentityProviderExpires { get; set; }
        /// <summary>
        /// Missing or empty expiry counts as not expired, so such tokens are used without a
        /// refresh.
        /// </summary>
        public bool IsIdentityProviderExpired
        {
            get
            {
                if (string.IsNullOrEmpty(this.IdentityProviderExpires))
                    return false;
                return !string.IsNullOrEmpty(IdentityProviderExpires) &&
                    IdentityProviderExpires.UnixTimeStampToDateTime() < System.DateTime.Now;
            }
        }
    }
}
