/*
 * Platform contract for running the app tracking permission check.
 */
namespace DravaVo.Base.Permissions
{
    public interface ITrackingTransparency
    {
        void CheckTrackingPermission();
    }
}
