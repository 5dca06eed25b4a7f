/*
 * Platform contract for screen brightness, zoom detection and font scaling.
 */
namespace DravaVo.Base.Display
{
    public interface IDisplayService
    {
        void SetBrightness(float factor);

        void ResetBrightness();

        bool IsZoomed();

        float GetFontScale();
    }
}
