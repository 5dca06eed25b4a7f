/*
 * Holds one configuration profile's mode, platform, client credentials and service URLs in
 * protected fields that subclasses fill in, and exposes each one through a read-only property.
 * ProfileOverrideParameters carries replacement URLs that a subclass may apply through
 * OverrideProfile.
 */
using System;

namespace Real.MELBENO.Profile
{
    public abstract class BaseProfile : IProfileOverride
    {
        protected ProfileMode _mode;
        protected ProfilePlatform _platform;
        protected string _clientID;
        protected string _clientSecret;
        protected string _tokenURL;
        protected string _userMeURL;
        protected string _usersURL;
        protected string _baseProviderAuthUrl;
        protected string _basePlatformUrl;
        protected string _baseRossoUrl;
        protected string _recoveryUrl;
        protected string _tokenLinkTemplateUrl;
        protected string _fallbackRossoUrl;

        public ProfileMode Mode => _mode;
        public ProfilePlatform Platform => _platform;
        public string ClientID => _clientID;
        public string ClientSecret => _clientSecret;
        public string TokenURL => _tokenURL;
        public string UserMeURL => _userMeURL;
        public string UsersURL => _usersURL;
        public string BaseProviderAuthUrl => _baseProviderAuthUrl;
        public string BasePlatformUrl => _basePlatformUrl;
        public string BaseRossoUrl => _baseRossoUrl;

        public string RecoveryUrl => _recoveryUrl;

        public string TokenLinkTemplateUrl => _tokenLinkTemplateUrl;

        public string FallbackRossoUrl => _fallbackRossoUrl;

        /// <summary>
        /// Throws NotSupportedException unless a subclass replaces it, so only subclasses that
        /// override it, such as Live, accept new URLs.
        /// </summary>
        public virtual void OverrideProfile(ProfileOverrideParameters p)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Carries replacement URLs only: mode, platform, client ID and secret have no counterpart
    /// here, so an override never changes them.
    /// </summary>
    public class ProfileOverrideParameters
    {
        public string RossoTokenURL { get; set; }
        public string RossoUserMeURL { get; set; }
        public string RossoUsersURL { get; set; }
        /// <summary>
        /// On Android and iOS, Live passes this, RossoBasePlatformUrl and RossoTokenLinkTemplateUrl
        /// to String.Format as composite format strings, so there they must not be null.
        /// </summary>
        public string RossoBaseProviderAuthUrl { get; set; }
        public string RossoBasePlatformUrl { get; set; }
        public string RossoBaseRossoUrl { get; set; }
        public string RossoRecoveryUrl { get; set; }
        public string RossoTokenLinkTemplateUrl { get; set; }
        public string RossoFallbackRossoUrl { get; set; }
    }
}
