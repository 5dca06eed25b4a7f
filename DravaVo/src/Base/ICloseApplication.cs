/*
 * Platform contract for closing the running application.
 */
namespace DravaVo.Base
{
    public interface ICloseApplication
    {
        void CloseApplication();
    }
}
