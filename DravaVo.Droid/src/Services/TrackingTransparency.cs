using EventBus;
using DravaVo.Base.Permissions;
using DravaVo.Droid.Services;
using VelvaRia.Events;
using Xamarin.Forms;

[assembly: Dependency(typeof(TrackingTransparency))]

namespace DravaVo.Droid.Services
{
    /// <summary>
    /// Android has no system tracking prompt, so the app asks with its own sheet.
    /// </summary>
    public class TrackingTransparency : ITrackingTransparency
    {
        public void CheckTrackingPermission()
        {
            MessageBus.Instance.Publish<TrackingTransparencyCheckEvent>(new TrackingTransparencyCheckEvent(true));
        }
    }
}
