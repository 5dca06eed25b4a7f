// Stand-in for Shiny (not served): the host's service container, set up by the app's ShinyStartup (on Android from the
// application's OnCreate), and the job types.
using Microsoft.Extensions.DependencyInjection;
using Shiny.Jobs;
using Shiny.Locations;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny
{
    public enum AccessState
    {
        Denied,
        Available
    }

    public interface IPlatform
    {
    }

    public abstract class ShinyStartup
    {
        public virtual void ConfigureServices(IServiceCollection services, IPlatform platform)
        {
        }
    }

    public static class ShinyHost
    {
        private static IServiceProvider _services;

        /// <summary>Builds the services the startup registers; the platform's start-up (Android: ShinyOnCreate) calls it.</summary>
        public static void Init(IPlatform platform, ShinyStartup startup)
        {
            var services = new ServiceCollection();
            startup?.ConfigureServices(services, platform);
            _services = services.BuildServiceProvider();
        }

        /// <summary>The registered service, or null.</summary>
        public static T Resolve<T>()
        {
            return _services == null ? default : _services.GetService<T>();
        }
    }

    public static class ServiceCollectionExtensions
    {
        public static void UseGeofencing<TDelegate>(this IServiceCollection services) where TDelegate : class, IGeofenceDelegate
        {
            services.AddSingleton<IGeofenceDelegate, TDelegate>();
            services.AddSingleton<IGeofenceManager, GeofenceManager>();
        }

        public static void UseGps(this IServiceCollection services)
        {
            services.AddSingleton<IGpsManager, GpsManager>();
        }
    }

    /// <summary>Android's start-up of Shiny: the application's OnCreate builds the services; the activity's results need no handling here.</summary>
    public static class AndroidExtensions
    {
        private sealed class AndroidPlatform : IPlatform
        {
        }

        public static void ShinyOnCreate(this Android.App.Application application, ShinyStartup startup)
        {
            ShinyHost.Init(new AndroidPlatform(), startup);
        }

        public static void ShinyOnRequestPermissionsResult(this Android.App.Activity activity, int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public static void ShinyOnActivityResult(this Android.App.Activity activity, int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
        }

        public static void ShinyOnNewIntent(this Android.App.Activity activity, Android.Content.Intent intent)
        {
        }
    }
}

namespace Shiny.Jobs
{
    public class JobInfo
    {
    }

    public interface IJob
    {
        Task Run(JobInfo jobInfo, CancellationToken cancelToken);
    }

    public interface IJobManager
    {
        Task Run(string jobIdentifier, CancellationToken cancelToken = default);
    }
}

namespace Shiny.Notifications
{
    public interface INotificationManager
    {
    }
}
