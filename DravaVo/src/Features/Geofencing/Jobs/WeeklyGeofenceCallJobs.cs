using VelvaRia;
using Shiny.Jobs;
using System.Threading;
using System.Threading.Tasks;

namespace DravaVo.Features.Geofencing.Jobs
{
    public class WeeklyGeofenceCallJobs : GeofenceJob, IJob
	{
		/// <summary>
		/// Static, so the guard covers all instances of this job. A run that starts while another
		/// is active returns at once without doing any work.
		/// </summary>
		static bool running;
		public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
			if (running)
				return;

			try
			{
				// To be sure that is executed only one task, just check with a boolean running variable
				running = true;

                Track.Info(ToString(), "Job started");

                // Call all geofences.
                WeeklyUpdate();
			}
			finally
			{
				// Cleared even when an exception is thrown, so a failed run does not block later
				// runs.
				running = false;
			}
		}
	}
}
