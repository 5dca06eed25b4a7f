using DravaVo.Base.ViewModels;

namespace DravaVo.Features.Account.ViewModels
{
    /// <summary>
    /// The view model of the settings pages. So far only what SecurityPage and LegalPage call; the settings
    /// state (PAYBACK services, marketing consent, notifications, geofencing) comes with the settings screen.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        public void SubscribeEvents()
        {
        }

        public void UnsubscribeEvents()
        {
        }
    }
}
