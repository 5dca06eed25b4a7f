using Plugin.CurrentActivity;
using DravaVo.Base;
using DravaVo.Droid.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(CloseApplicationService))]

namespace DravaVo.Droid.Services
{
    /// <summary>
    /// Ends the app by finishing the activity that shows it.
    /// </summary>
    public class CloseApplicationService : ICloseApplication
    {
        public void CloseApplication()
        {
            CrossCurrentActivity.Current.Activity?.Finish();
        }
    }
}
