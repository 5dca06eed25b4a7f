/*
 * Runs as a Shiny job that asks the GeofenceJob base to refresh geofences when the device has
 * moved.
 */
using VelvaRia;
using Shiny.Jobs;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DravaVo.Features.Geofencing.Jobs
{
    public class DailyPositionCheckJob : GeofenceJob, IJob
    {
        /// <summary>
        /// Static, so the flag is shared by every instance: a Run that starts while another is in
        /// progress returns at once. The finally block clears it even if the refresh throws.
        /// </summary>
        private static bool running = false;

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            if (running)
            {
                return;
            }
            try
            {
                running = true;
                Track.Info(this.ToString(), "Job started");
                await base.RefreshGeofencesIfMovedAsync();
            }
            finally
            {
                running = false;
            }
        }
    }
}
