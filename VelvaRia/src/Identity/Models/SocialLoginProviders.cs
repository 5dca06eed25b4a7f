namespace VelvaRia.Identity.Models
{
    public class SocialLoginProviders
    {
        /// <summary>
        /// Set only by the constructor and never changed afterwards.
        /// </summary>
        public string Name { get; }

        public SocialLoginProviders(string name)
        {
            Name = name;
        }
    }
}
