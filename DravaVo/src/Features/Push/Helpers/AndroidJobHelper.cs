/*
 * Starts geofence background work on a weekly or daily trigger and records when each run began.
 * Both methods share the same guards, then launch an inherited update method on a background task
 * and save the current ticks under their own key.
 */
using System;
using System.Threading.Tasks;
using DravaVo.Features.Geofencing.Jobs;
using VelvaRia;
using Xamarin.Essentials;

namespace DravaVo.Features.Push.Helpers
{
    public class AndroidJobHelper : GeofenceJob
    {
        /// <summary>
        /// Each key holds DateTime.Now.Ticks, as a string, from the latest run that passed the
        /// guards.
        /// </summary>
        public readonly string WeeklyStorageKey = "android_weekly_geo_timestamp";
        public readonly string DailyStorageKey = "android_daily_geo_timestamp";

        public void RunWeeklyJob()
        {
            if (!ServiceManager.Instance.IsOnBoardingComplete())
            {
                return;
            }

            // On an Android install's first launch ever, neither job runs nor saves a timestamp.
            if (VersionTracking.IsFirstLaunchEver && DeviceInfo.Platform == DevicePlatform.Android)
            {
                return;
            }

            Track.Info(this + ".WeeklyJob", "Job started");
            // Not awaited, so the timestamp below is saved as soon as the task starts, even if the
            // update fails later.
            Task.Run(WeeklyUpdate);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem(WeeklyStorageKey, DateTime.Now.Ticks.ToString());
        }

        public void RunDailyJob()
        {
            if (!ServiceManager.Instance.IsOnBoardingComplete())
            {
                return;
            }

            if (VersionTracking.IsFirstLaunchEver && DeviceInfo.Platform == DevicePlatform.Android)
            {
                return;
            }

            Track.Info(this + ".DailyJob", "Job started");
            Task.Run(RefreshGeofencesIfMovedAsync);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem(DailyStorageKey, DateTime.Now.Ticks.ToString());
        }
    }
}
