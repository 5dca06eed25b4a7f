using DravaVo.Base;
using DravaVo.Droid.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(CrossUpdateHandler))]

namespace DravaVo.Droid.Services
{
    /// <summary>
    /// Android keeps no launch screen snapshot, so there is no cache to clear.
    /// </summary>
    public class CrossUpdateHandler : ICrossUpdateHandler
    {
        public void ClearLaunchScreenCache()
        {
        }
    }
}
