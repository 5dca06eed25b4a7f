namespace VelvaRia.Identity.Models
{
    public class SocialLoginProviderData
    {
        public string Provider { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string UserId { get; set; }
        public string Token { get; set; }
    }
}
