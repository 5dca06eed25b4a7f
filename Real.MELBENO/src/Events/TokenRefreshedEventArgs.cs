/*
 * Login event arguments reused for a token refresh; only the ToString label differs, and it reads
 * the base's protected token and timestamp.
 */
namespace Real.MELBENO.Events
{
    public class TokenRefreshedEventArgs : LoginCompleteEventArgs
    {
        public TokenRefreshedEventArgs(RossoToken token) : base(token)
        {
        }

        public override string ToString()
        {
            return string.Format("TokenRefreshedEventArgs = [ {0}, Timestamp = {1:G} ]", _token, _timestamp);
        }
    }
}
