/*
 * Implements ISetup with an Init that does no work on Android.
 */
using Xamarin.Forms;
using Real.PAYBACK.Integration.UI.Services;

namespace Real.PAYBACK.Integration.UI.Droid
{
    public class PaybackUISetup : ISetup
    {
        public void Init()
        {

        }
    }
}
