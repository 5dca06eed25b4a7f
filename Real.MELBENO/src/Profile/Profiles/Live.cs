/*
 * Builds the live-mode profile: the constructor takes every setting from the Services resources
 * and picks client credentials and URLs by platform, and OverrideProfile later swaps in
 * caller-supplied URLs under the same per-platform rules. Android and iOS put a lowercase platform
 * name into the provider-auth and platform URL templates and build a token link from the fallback
 * URL plus a formatted template. Every other platform gets empty provider-auth and token-link
 * values and an unformatted platform URL.
 */
using System;
using Real.MELBENO.Resources;

namespace Real.MELBENO.Profile.Profiles
{
    public class Live : BaseProfile
    {
        public Live(ProfilePlatform platform)
        {
            _baseRossoUrl = Services.BaseRossoUrl;
            // Assigned before the switch because the Android and iOS token links begin with this
            // value.
            _fallbackRossoUrl = Services.FallbackRossoUrlProd;
            _mode = ProfileMode.Live;
            _platform = platform;

            //platform specific configs
            switch (platform)
            {
                case ProfilePlatform.Android:
                    _clientID = Services.RossoClientIdDroid;
                    _clientSecret = Services.RossoClientSecretDroid;
                    // The resource is a composite format string whose {0} receives the platform
                    // name, so a template "x/{0}" yields "x/android".
                    _baseProviderAuthUrl = String.Format(Services.BaseProviderAuthUrl, "android");
                    _basePlatformUrl = String.Format(Services.BasePlattformUrl, "android");
                    // The hex value and the literal "{{TOKEN}}" fill slots {0} and {1}. Format
                    // arguments are inserted verbatim, so the result keeps the doubled braces
                    // before it is appended to the fallback URL.
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(Services.TokenLinkTemplateUrl,
                                                "5d19e826cd810e70d0e2e911",
                                                "{{TOKEN}}"); //Android ID.
                    break;
                case ProfilePlatform.iOS:
                    _clientID = Services.RossoClientIdiOS;
                    _clientSecret = Services.RossoClientSecretiOS;
                    _baseProviderAuthUrl = String.Format(Services.BaseProviderAuthUrl, "ios");
                    _basePlatformUrl = String.Format(Services.BasePlattformUrl, "ios");
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(Services.TokenLinkTemplateUrl,
                                                "5d19e7e8cd810e70d0e2e910",
                                                "{{TOKEN}}"); //IOS ID.
                    break;
                // Other and any unlisted enum value get the shared client credentials, no
                // provider-auth or token-link URL, and the plain base URL.
                case ProfilePlatform.Other:
                    _clientID = Services.RossoClientID;
                    _clientSecret = Services.RossoClientSecret;
                    _baseProviderAuthUrl = "";
                    _basePlatformUrl = Services.BaseUrl;
                    _tokenLinkTemplateUrl = "";
                    break;
                default://Other
                    _clientID = Services.RossoClientID;
                    _clientSecret = Services.RossoClientSecret;
                    _baseProviderAuthUrl = "";
                    _basePlatformUrl = Services.BaseUrl;
                    _tokenLinkTemplateUrl = "";
                    break;
            }

            // These four URLs are the same on every platform.
            _tokenURL = Services.RossoTokenURL;
            _userMeURL = Services.RossoUserMeURL;
            _usersURL = Services.RossoUsersURL;
            _recoveryUrl = Services.RecoveryUrl;
        }

        /// <summary>
        /// Leaves mode, platform, client ID and secret as the constructor set them. p must not be
        /// null, and on Android and iOS its three template properties must not be null, or
        /// String.Format throws ArgumentNullException.
        /// </summary>
        public override void OverrideProfile(ProfileOverrideParameters p)
        {
            _baseRossoUrl = p.RossoBaseRossoUrl;
            // Replaced before the switch so that the rebuilt token link starts with the new
            // fallback URL, not the old one.
            _fallbackRossoUrl = p.RossoFallbackRossoUrl;

            //platform specific configs
            switch (_platform)
            {
                case ProfilePlatform.Android:
                    _baseProviderAuthUrl = String.Format(p.RossoBaseProviderAuthUrl, "android");
                    _basePlatformUrl = String.Format(p.RossoBasePlatformUrl, "android");
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(p.RossoTokenLinkTemplateUrl,
                                                    "5d19e826cd810e70d0e2e911",
                                                    "{{TOKEN}}"); //Android ID.
                    break;
                case ProfilePlatform.iOS:
                    _baseProviderAuthUrl = String.Format(p.RossoBaseProviderAuthUrl, "ios");
                    _basePlatformUrl = String.Format(p.RossoBasePlatformUrl, "ios");
                    _tokenLinkTemplateUrl = _fallbackRossoUrl + string.Format(p.RossoTokenLinkTemplateUrl,
                                                    "5d19e7e8cd810e70d0e2e910",
                                                    "{{TOKEN}}"); //IOS ID.
                    break;
                case ProfilePlatform.Other:
                    _baseProviderAuthUrl = "";
                    // Used as given, without formatting, matching the constructor's Other branch.
                    _basePlatformUrl = p.RossoBasePlatformUrl;
                    _tokenLinkTemplateUrl = "";
                    break;
                default://Other
                    _baseProviderAuthUrl = "";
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
