/*
 * Builds the pre-production service endpoints and client credentials for one platform, filling
 * fields inherited from BaseProfile with values from the Services resource. The constructor picks
 * per-platform URLs by formatting shared templates with "android" or "ios". OverrideProfile can
 * later replace the URLs with caller-supplied parameters, using the platform stored at
 * construction.
 */
using Real.MELBENO.Resources;

namespace Real.MELBENO.Profile.Profiles
{
    public class PreProd : BaseProfile
    {
        public PreProd(ProfilePlatform platform)
        {
            _baseRossoUrl = Services.BaseRossoUrlPreProd;
            _fallbackRossoUrl = Services.FallbackRossoUrlStaging;
            _mode = ProfileMode.PreProd;
            _platform = platform;
            // Other and any platform value not listed get the same result: empty provider auth and
            // token link strings, and Services.BaseUrl unformatted.
            switch (platform)
            {
                case ProfilePlatform.Android:
                    _baseProviderAuthUrl = string.Format(Services.BaseProviderAuthPreProdUrl, "android");
                    _basePlatformUrl = string.Format(Services.BasePlattformUrlPreProd, "android");
                    // string.Format inserts its arguments verbatim, so the braces in "{{TOKEN}}"
                    // stay doubled in the result. The template is prefixed with the fallback URL,
                    // which therefore has to be assigned before this line.
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(Services.TokenLinkTemplateUrl, "<ANDROID_APP_ID_PREPROD>", "{{TOKEN}}");
                    break;
                case ProfilePlatform.iOS:
                    _baseProviderAuthUrl = string.Format(Services.BaseProviderAuthPreProdUrl, "ios");
                    _basePlatformUrl = string.Format(Services.BasePlattformUrlPreProd, "ios");
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(Services.TokenLinkTemplateUrl, "<IOS_APP_ID_PREPROD>", "{{TOKEN}}");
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
            _clientID = Services.RossoClientIDPreProd;
            _clientSecret = Services.RossoClientSecretPreProd;
            _tokenURL = Services.RossoTokenURLPreProd;
            _userMeURL = Services.RossoUserMeURLPreProd;
            _usersURL = Services.RossoUsersURLPreProd;
            _recoveryUrl = Services.RecoveryUrlPreProd;
        }

        /// <summary>
        /// Replaces every URL field the constructor set, but leaves _clientID, _clientSecret, _mode
        /// and _platform as the constructor left them.
        /// </summary>
        public override void OverrideProfile(ProfileOverrideParameters p)
        {
            _baseRossoUrl = p.RossoBaseRossoUrl;
            // Assigned before the switch so the Android and iOS token link templates get the
            // overridden fallback URL, not the old one.
            _fallbackRossoUrl = p.RossoFallbackRossoUrl;
            switch (_platform)
            {
                case ProfilePlatform.Android:
                    // For Android and iOS the override templates receive the platform name as
                    // argument {0}; string.Format throws if a template is null.
                    _baseProviderAuthUrl = string.Format(p.RossoBaseProviderAuthUrl, "android");
                    _basePlatformUrl = string.Format(p.RossoBasePlatformUrl, "android");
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
