// Stand-in for the sign-in providers' clients (Apple through Real.MELBENO.AppleSignIn, Facebook), not served: a plain
// stand-in. Instead of the provider's own sign-in, the phone's user is asked in two prompts (shown by the host) for the
// provider account's e-mail and name; cancelling either cancels the sign-in. The account's user id and token are
// derived from the provider and the e-mail, so the same provider account hands back the same token.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Real.MELBENO.AppleSignIn
{
    public class ProviderAccount
    {
        public string UserId { get; set; }
        public string Token { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
    }

    public static class ProviderSignIn
    {
        /// <summary>Signs in with the provider (e.g. "apple", "facebook"); null if the user cancels.</summary>
        public static async Task<ProviderAccount> SignInAsync(string provider)
        {
            var page = Application.Current.MainPage;
            var email = await page.DisplayPromptAsync(provider, "E-Mail", keyboard: Keyboard.Email);
            var name = email == null ? null : await page.DisplayPromptAsync(provider, "Name");
            if (name == null)
            {
                return null;
            }
            email = email.Trim().ToLowerInvariant();
            var id = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(provider + ":" + email))).ToLowerInvariant();
            return new ProviderAccount { UserId = id.Substring(0, 16), Token = id, Email = email, Name = name.Trim() };
        }
    }
}
