/*
 * Platform contract for clearing the cached launch screen.
 */
namespace DravaVo.Base
{
    public interface ICrossUpdateHandler
    {
        void ClearLaunchScreenCache();
    }
}
