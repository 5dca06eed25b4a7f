using DravaVo.Base.Display;
using DravaVo.Droid.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(DisplayService))]

namespace DravaVo.Droid.Services
{
    /// <summary>
    /// The window's brightness (-1: the system's), the font scale and the display zoom of the device.
    /// </summary>
    public class DisplayService : IDisplayService
    {
        public static float Brightness { get; private set; } = -1f;

        public void SetBrightness(float factor)
        {
            Brightness = factor;
        }

        public void ResetBrightness()
        {
            Brightness = -1f;
        }

        public bool IsZoomed()
        {
            return GetFontScale() > 1f;
        }

        public float GetFontScale()
        {
            return 1f;
        }
    }
}
