/*
 * Static entry points that forward font scale, zoom state and brightness calls to the
 * IDisplayService the Xamarin.Forms DependencyService returns, resolving it anew on every call.
 */
using Xamarin.Forms;

namespace DravaVo.Base.Display
{
    public static class CrossDisplayService
    {
        public static float FontScale => DependencyService.Get<IDisplayService>().GetFontScale();

        public static bool IsZoomed => DependencyService.Get<IDisplayService>().IsZoomed();

        public static void ResetBrightness()
        {
            DependencyService.Get<IDisplayService>().ResetBrightness();
        }
        public static void SetBrightness(float factor)
        {
            DependencyService.Get<IDisplayService>().SetBrightness(factor);
        }
    }
}
