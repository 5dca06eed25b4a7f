/*
 * Platform contract for checking whether Google Play Services are available.
 */
namespace DravaVo.Base
{
    public interface ICrossGooglePlayServicesHandler
    {
        bool ArePlayServicesAvailable();
    }
}
