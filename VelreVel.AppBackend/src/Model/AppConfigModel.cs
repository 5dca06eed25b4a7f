namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// Remote configuration: the base URLs of the other services.
    /// </summary>
    public class AppConfigModel
    {
        /// <summary>
        /// A URL missing from the configuration stays null; nothing here checks the values.
        /// </summary>
        public string RossoBasePlatformUrl { get; set; }
        public string RossoBaseProviderAuthUrl { get; set; }
        public string RossoBaseRossoUrl { get; set; }
        public string RossoFallbackRossoUrl { get; set; }
        public string RossoRecoveryUrl { get; set; }
        public string RossoTokenLinkTemplateUrl { get; set; }
        public string RossoTokenURL { get; set; }
        public string RossoUserMeURL { get; set; }
        public string RossoUsersURL { get; set; }
        public string PaybackBaseURL { get; set; }
        public string PaybackOAuthRedirectURL { get; set; }
        public string PaybackTeaserBaseUrl { get; set; }
        public string OffersServiceBaseUrl { get; set; }
        public string CatalogServiceBaseUrl { get; set; }
        public string StoreInfoServiceBaseUrl { get; set; }
        public string StoreSearchServiceBaseUrl { get; set; }
        public string AaaSBaseUrl { get; set; }
    }
}
