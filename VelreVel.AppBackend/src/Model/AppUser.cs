namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// The app-user profile kept by the backend.
    /// </summary>
    public class AppUser
    {
        public string Id { get; set; }
        public string AccountNumber { get; set; }
        public string Email { get; set; }
        public string PaybackNumber { get; set; }
        /// <summary>
        /// Kept apart from IsOneSignalEnabled; either can be set without the other.
        /// </summary>
        public string OneSignalPlayerId { get; set; }
        public string StoreBkz { get; set; }
        public string GalbeFen { get; set; }
        /// <summary>
        /// Each flag reads as false when the data lacks it.
        /// </summary>
        public bool IsCouponCenterEnabled { get; set; }
        public bool IsEbonEnabled { get; set; }
        public bool IsLoyaltyEnabled { get; set; }
        public bool IsMyFamilyEnabled { get; set; }
        public bool IsPaybackEnabled { get; set; }
        public bool IsOneSignalEnabled { get; set; }
        public bool IsRadarEnabled { get; set; }
    }
}
