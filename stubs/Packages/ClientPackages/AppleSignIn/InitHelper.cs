// Stand-in for the Apple sign-in provider's Android package (Real.MELBENO.AppleSignIn.Droid, not served): a sign-in
// provider gets a plain stand-in, so its start-up does nothing.
namespace Real.MELBENO.AppleSignIn.Droid
{
    public static class InitHelper
    {
        public static void Init()
        {
        }
    }
}
