using Real.MELBENO.Resources;

namespace Real.MELBENO.Profile.Profiles
{
    /// <summary>
    /// Testing-environment profile. It follows the same layout as PreProd but takes its base,
    /// fallback, provider-auth, platform, token, user and recovery URLs from the Testing resources.
    /// </summary>
    public class Testing : BaseProfile
    {
        /// <summary>
        /// The platform is kept in _platform so that OverrideProfile rebuilds URLs for the same
        /// platform.
        /// </summary>
        public Testing(ProfilePlatform platform)
        {
            _baseRossoUrl = Services.BaseRossoUrlTesting;
            _fallbackRossoUrl = Services.FallbackRossoUrlTesting;
            _mode = ProfileMode.PreProd;
            _platform = platform;
            // Android and iOS insert their platform name into the Testing URL templates. Other and
            // unknown values get empty provider-auth and token-link URLs and fall back to BaseUrl.
            switch (platform)
            {
                case ProfilePlatform.Android:
                    _baseProviderAuthUrl = string.Format(Services.BaseProviderAuthTestingUrl, "android");
                    _basePlatformUrl = string.Format(Services.BasePlattformUrlTesting, "android");
                    // "{{TOKEN}}" is an argument, so it reaches the link as it is, for later
                    // substitution, prefixed by the Testing fallback URL.
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(Services.TokenLinkTemplateUrl, "<ANDROID_APP_ID_TESTING>", "{{TOKEN}}");
                    break;
                case ProfilePlatform.iOS:
                    _baseProviderAuthUrl = string.Format(Services.BaseProviderAuthTestingUrl, "ios");
                    _basePlatformUrl = string.Format(Services.BasePlattformUrlTesting, "ios");
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(Services.TokenLinkTemplateUrl, "<IOS_APP_ID_TESTING>", "{{TOKEN}}");
                    break;
                case ProfilePlatform.Other:
                    _baseProviderAuthUrl = "";
                    _basePlatformUrl = Services.BaseUrl;
                    _tokenLinkTemplateUrl = "";
                    break;
                default:
                    _baseProviderAuthUrl = ""; ;
                    _basePlatformUrl = Services.BaseUrl;
                    _tokenLinkTemplateUrl = "";
                    break;
            }
            // Client ID and secret are read from the PreProd resources.
            _clientID = Services.RossoClientIDPreProd;
            _clientSecret = Services.RossoClientSecretPreProd;
            _tokenURL = Services.RossoTokenURLTesting;
            _userMeURL = Services.RossoUserMeURLTesting;
            _usersURL = Services.RossoUsersURLTesting;
            _recoveryUrl = Services.RecoveryUrlTesting;
        }

        /// <summary>
        /// Replaces the URLs with caller-supplied values. Client ID, client secret and mode stay as
        /// set in the constructor. The override templates need a {0} placeholder for the platform
        /// name.
        /// </summary>
        public override void OverrideProfile(ProfileOverrideParameters p)
        {
            _baseRossoUrl = p.RossoBaseRossoUrl;
            _fallbackRossoUrl = p.RossoFallbackRossoUrl;
            switch (_platform)
            {
                case ProfilePlatform.Android:
                    _baseProviderAuthUrl = string.Format(p.RossoBaseProviderAuthUrl, "android");
                    _basePlatformUrl = string.Format(p.RossoBasePlatformUrl, "android");
                    // Uses the fallback URL assigned just above, so that assignment must come
                    // first.
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(p.RossoTokenLinkTemplateUrl, "<ANDROID_APP_ID_OVERRIDE>", "{{TOKEN}}");
                    break;
                case ProfilePlatform.iOS:
                    _baseProviderAuthUrl = string.Format(p.RossoBaseProviderAuthUrl, "ios");
                    _basePlatformUrl = string.Format(p.RossoBasePlatformUrl, "ios");
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(p.RossoTokenLinkTemplateUrl, "<IOS_APP_ID_OVERRIDE>", "{{TOKEN}}");
                    break;
                case ProfilePlatform.Other:
                    _baseProviderAuthUrl = "";
                    _basePlatformUrl = p.RossoBasePlatformUrl;
                    _tokenLinkTemplateUrl = "";
                    break;
                default:
                    _baseProviderAuthUrl = ""; ;
                    _basePlatformUrl = p.RossoBasePlatformUrl;
                    _tokenLinkTemplateUrl = "";
                    break;
            }
            _tokenURL = p.RossoTokenURL;
            _userMeURL = p.RossoUserMeURL;
            _usersURL = p.RossoUsersURL;
            _recoveryUrl = p.RossoRecoveryUrl;
        }
    }
}
