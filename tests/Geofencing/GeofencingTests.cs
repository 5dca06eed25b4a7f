using System;
using System.Linq;
using System.Threading;
using DravaVo.Features.Geofencing.Jobs;
using Shiny;
using Shiny.Jobs;
using Shiny.Locations;
using StubServer;
using Tests.Push;
using VelvaRia;
using Xunit;

namespace Tests.Geofencing
{
    public class GeofencingTests
    {
        /// <summary>
        /// Sorted so the comparison does not depend on the manager's order; Result blocks until the
        /// regions are known.
        /// </summary>
        private static string[] Monitored() => ShinyHost.Resolve<IGeofenceManager>().GetMonitorRegions().Result.Select(r => r.Identifier).OrderBy(i => i).ToArray();

        private static bool Reported(string geofence, string state) =>
            AppBackendRoutes.GeofenceEvents.ToArray().Any(e => (string)e["geofenceId"] == geofence && (string)e["state"] == state && (string)e["appUserId"] == Gateway.Instance.AppUser.Data.Id);

        [Fact]
        public void WeeklyJobMonitorsTheNearGeofencesAndEnteringAndLeavingAreReported()
        {
            var phone = Started.InShell();
            Assert.True(Wait.For(() => Gateway.Instance.AppUser.Data != null));
            var here = Xamarin.Essentials.StandIn.Position;
            try
            {
                // Wait blocks until the job run finishes before the regions are polled.
                new WeeklyGeofenceCallJobs().Run(new JobInfo(), CancellationToken.None).Wait();
                Assert.True(Wait.For(() => Monitored().SequenceEqual(new[] { "Markt Düsseldorf-Bilk", "Markt Düsseldorf-Heerdt", "Markt Neuss" })));
                Assert.True(Wait.For(() => Reported("g1001", "Entered")));

                // The new position lies outside g1001 and inside g1002, so one exit and one entry
                // are expected.
                phone.Do("move 51.2101,6.6789");
                Assert.True(Wait.For(() => Reported("g1001", "Exited") && Reported("g1002", "Entered")));
            }
            finally
            {
                // The position is static and shared, so it is restored in finally.
                Xamarin.Essentials.StandIn.Position = here;
            }
        }

        [Fact]
        public void WithoutLocationAccessTheJobMonitorsNothing()
        {
            Started.InShell();
            new WeeklyGeofenceCallJobs().Run(new JobInfo(), CancellationToken.None).Wait();
            // A first run with access gives three regions, so the later zero shows that the job
            // removes them.
            Assert.True(Wait.For(() => Monitored().Length == 3));
            Environment.SetEnvironmentVariable("DEVICE_PERMISSIONS", "denied");
            try
            {
                new WeeklyGeofenceCallJobs().Run(new JobInfo(), CancellationToken.None).Wait();
                Assert.True(Wait.For(() => Monitored().Length == 0));
            }
            finally
            {
                // Cleared in finally so permissions are granted again for later tests.
                Environment.SetEnvironmentVariable("DEVICE_PERMISSIONS", null);
            }
        }
    }
}
