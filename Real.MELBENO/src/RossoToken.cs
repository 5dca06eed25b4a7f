/*
 * Stores an access token, a refresh token and an expiry time, turning the expiry string into a
 * DateTime with TimeConverter when constructed.
 */
using System;
using Real.MELBENO.Util;

namespace Real.MELBENO
{
    public class RossoToken
    {
        private string _accessToken;

        private string _refreshToken;

        private DateTime _expires;

        /// <summary>
        /// These properties have only getters, and the constructor is the only place the fields are
        /// set.
        /// </summary>
        public string AccessToken { get => _accessToken; }
        public string RefreshToken { get => _refreshToken; }
        public DateTime Expires { get => _expires; }


        public RossoToken(string accessToken, string refreshToken, string expires)
        {
            _accessToken = accessToken;
            _refreshToken = refreshToken;
            _expires = TimeConverter.UnixTimeStampToDateTime(expires);
        }

        public override string ToString()
        {
            // The G format prints Expires as a general date with long time, following the current
            // culture.
            return $"RossoToken = [ AccessToken = {_accessToken}, RefreshToken = {_refreshToken}, Expires = {_expires:G} ]";
        }
    }
}
