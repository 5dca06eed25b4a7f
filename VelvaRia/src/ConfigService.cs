/*
 * Fetches remote app configuration for this package and platform, then pushes the returned
 * endpoint URLs into the user profile, catalog, store-info, barcode-search and other components. A
 * single lazily created instance subscribes to connectivity changes, so each time internet access
 * is reported a new fetch starts. GetRemoteConfig can also be called directly.
 * IsCheckingRemoteConfig is raised for the duration of a fetch.
 */
using System;
using VelreVel.AppBackend.Api;
using Xamarin.Essentials;

namespace VelvaRia
{
    public class ConfigService
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static ConfigService _instance;
        private static string _authToken;
        private AppConfigApi _api;

        public static ConfigService Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so concurrent first
                // reads share one instance. _syncroot is declared further down, but static field
                // initializers run at type initialization, before this getter can execute.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new ConfigService();
                    }
                }
                return _instance;
            }
        }

        private static readonly object _syncroot = new object();
        /// <summary>
        /// Set true just before the request and reset in the finally block of GetRemoteConfig, so
        /// it reads false again even after an early return or an error.
        /// </summary>
        public bool IsCheckingRemoteConfig { get; set; }

        private ConfigService()
        {
            // Constructing the singleton starts the fetch subscription, so a later regain of
            // internet access refetches without any caller.
            Connectivity.ConnectivityChanged += (sender, e) =>
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                    GetRemoteConfig();
            };
            _api = AppConfigApi.Instance;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its completion. Exceptions
        /// inside the try are logged rather than rethrown.
        /// </summary>
        public async void GetRemoteConfig()
        {
            string tag = $"{this}.";
            try
            {
                // An early return here still runs the finally block, which leaves
                // IsCheckingRemoteConfig false.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    return;
                IsCheckingRemoteConfig = true;
                // The request is keyed by the app package name and the platform's string form.
                var config = await _api.GetConfig(AppInfo.PackageName, DeviceInfo.Platform.ToString());
                // A null result overrides nothing, so every component keeps its current settings.
                if(config != null)
                {
                    // Maps the nine Rosso URLs one-to-one into profile override parameters.
                    var profileParameter = new Real.MELBENO.Profile.ProfileOverrideParameters
                    {
                        RossoBasePlatformUrl = config.RossoBasePlatformUrl,
                        RossoBaseProviderAuthUrl = config.RossoBaseProviderAuthUrl,
                        RossoBaseRossoUrl = config.RossoBaseRossoUrl,
                        RossoFallbackRossoUrl = config.RossoFallbackRossoUrl,
                        RossoRecoveryUrl = config.RossoRecoveryUrl,
                        RossoTokenLinkTemplateUrl = config.RossoTokenLinkTemplateUrl,
                        RossoTokenURL = config.RossoTokenURL,
                        RossoUserMeURL = config.RossoUserMeURL,
                        RossoUsersURL = config.RossoUsersURL
                    };
                    Real.MELBENO.UserManager.Instance.OverrideProfile(profileParameter);
                    Real.PAYBACK.Integration.PaybackManager.Instance.OverrideConfig(config.PaybackBaseURL, config.PaybackOAuthRedirectURL, config.PaybackTeaserBaseUrl);
                    QualaLia.CatalogConfig.Instance.OverrideConfig(config.OffersServiceBaseUrl, config.CatalogServiceBaseUrl);
                    Real.StoreInfo.StoreConfig.Instance.OverrideConfig(config.StoreInfoServiceBaseUrl, config.StoreSearchServiceBaseUrl);
                    // This assigns a static member, so the URL applies to every barcode search
                    // component at once.
                    VelvaRia.BarcodeSearch.BarcodeSearchComponent.BaseAaasUrl = config.AaaSBaseUrl;

                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the error, so a failed fetch leaves earlier overrides in
                // place.
                Track.Exception(tag, ex);
            }
            finally
            {
                IsCheckingRemoteConfig = false;
            }
        }

    }
}
