using DravaVo.Base;
using DravaVo.Droid.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(CrossGooglePlayServicesHandler))]

namespace DravaVo.Droid.Services
{
    /// <summary>
    /// Google Play services come with the device, except on HUAWEI devices.
    /// </summary>
    public class CrossGooglePlayServicesHandler : ICrossGooglePlayServicesHandler
    {
        public bool ArePlayServicesAvailable()
        {
            return !Xamarin.Essentials.DeviceInfo.Manufacturer.ToUpper().Equals("HUAWEI");
        }
    }
}
