/*
 * Backs a mandatory-update screen. The constructor wires the update command, sets placeholder
 * label text, then replaces it with the version number and release notes read from
 * Gateway.Instance.VersionInfoDetails. Tapping update runs UpdateAction, which picks a destination
 * by runtime platform and device manufacturer and opens either a browser link or a store listing.
 * Failures in both paths are reported through Track.Exception and otherwise swallowed, so the
 * labels keep their placeholders if version info cannot be read.
 */
using EventBus.Interfaces;
using VelreVel.AppBackend.Model;
using DravaVo.Base.ViewModels;
using VelvaRia;
using VelvaRia.Events;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravaVo.Features.Alerts.ViewModels
{
    public class MandatoryUpdatePageViewModel : ViewModelBase
    {
        private string _versionLabelText;
        private string _updateDescriptionLabelText;
        private ISubscription<UpdateAvailableEvent> UpdateAvailableEventSub { get; set; }

        public string VersionLabelText 
        {
            get => _versionLabelText;
            set => SetProperty(ref _versionLabelText, value);
        }

        public string UpdateDescriptionLabelText
        {
            get => _updateDescriptionLabelText;
            set => SetProperty(ref _updateDescriptionLabelText, value);
        }

        public MandatoryUpdatePageViewModel()
        {
            SetupCommands();
            // These placeholders stay visible if ShowVersionInfo throws before assigning, for
            // example when VersionInfoDetails is null.
            VersionLabelText = "v. x.x.x";
            UpdateDescriptionLabelText = "";
            ShowVersionInfo();
        }

        private void SetupCommands()
        {
            UpdateCommand = new Command(UpdateAction);
        }

        private void ShowVersionInfo()
        {
            string TAG = this.ToString() + ".ShowVersionInfo";
            try
            {
                VersionInfo versionInfo = Gateway.Instance.VersionInfoDetails;
                // The "v. " prefix matches the placeholder format, so version "2.1.0" is shown as
                // "v. 2.1.0".
                VersionLabelText = "v. " + versionInfo.VersionNumber; 
                UpdateDescriptionLabelText = versionInfo.ReleaseNotes;
            }
            catch(Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        public ICommand UpdateCommand { get; set; }

        public void UpdateAction()
        {
            string TAG = this.ToString() + ".UpdateAction";

            try
            {
                // The manufacturer is lowercased before comparing, so any casing matches. The two
                // Android conditions are mutually exclusive, so exactly one Android branch runs.
                if (Device.RuntimePlatform == "Android" && DeviceInfo.Manufacturer.ToLower().Equals("huawei"))
                {
                    Browser.OpenAsync("https://bit.ly/3l7vIJy");
                }

                if (Device.RuntimePlatform == "Android" && !DeviceInfo.Manufacturer.ToLower().Equals("huawei"))
                {
                    Plugin.StoreReview.CrossStoreReview.Current.OpenStoreListing("com.wfp2.realapp");
                }

                // Platforms other than Android and iOS fail all three checks, and nothing opens.
                if (Device.RuntimePlatform == "iOS")
                {
                    Plugin.StoreReview.CrossStoreReview.Current.OpenStoreListing("343799347");
                }
            }
            catch(Exception ex)
            {
                Track.Exception(TAG, ex);
            }

        }

        private void OnLaunchOrResume(AppLifecycleEventStart e)
        {
            string TAG = this.ToString() + ".OnLaunchOrResume";
        }
    }
}
