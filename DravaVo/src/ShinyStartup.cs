/*
 * Sets up Shiny services per platform: the Android startup registers geofencing, handled by
 * GeofenceDelegate, and GPS, while the iOS startup adds no registrations of its own.
 */
using Microsoft.Extensions.DependencyInjection;
using Shiny;
using DravaVo.Features.Geofencing;

namespace DravaVo
{
    public class ShinyStartupAndroid : ShinyStartup
    {
        public override void ConfigureServices(IServiceCollection services, IPlatform platform)
        {
            services.UseGeofencing<GeofenceDelegate>();
            services.UseGps();
        }
    }

    public class ShinyStartupiOS : ShinyStartup
    {

        /// <summary>
        /// Empty constructor, and no services are configured in this class.
        /// </summary>
        public ShinyStartupiOS()
        {

        }
    }
}
