/*
 * Android application entry point that registers a key with each backend API client and then
 * starts Shiny with the Android startup class, both before the base OnCreate runs. On every
 * memory-trim notification it also forces a garbage collection.
 */
using System;
using Android.App;
using Android.Runtime;
using VelreVel.AppBackend.Api;
using Shiny;

namespace DravaVo.Droid
{
    [Application]
    public class MainApplication : Android.App.Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
        }
        public override void OnCreate()
        {
            // Runs before ShinyOnCreate, so the API clients are set up before Shiny starts.
            SetupApi();

            this.ShinyOnCreate(new ShinyStartupAndroid());

            base.OnCreate();
        }

        public override void OnTrimMemory([GeneratedEnum] Android.Content.TrimMemory level)
        {
            base.OnTrimMemory(level);
            // Forces a full collection on every trim callback, whatever the level.
            System.GC.Collect();
        }

        private void SetupApi()
        {
            AppConfigApi.Setup("YOUR_API_KEY");
            FeedApi.Setup("YOUR_API_KEY");
            AppUserApi.Setup("YOUR_API_KEY");
            AdsApi.Setup("YOUR_API_KEY");
            VersionApi.Setup("YOUR_API_KEY");
            StoresApi.Setup("YOUR_API_KEY");
            CouponApi.Setup("YOUR_API_KEY");
            OffersApi.Setup("YOUR_API_KEY");
            PushApi.Setup("YOUR_API_KEY");
            GeofenceApi.Setup("YOUR_API_KEY");
        }
    }
}
