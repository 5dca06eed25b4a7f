// Stand-in for the Android-only inits of client packages: Firebase (Xamarin.Firebase.Common), Glide
// (glidex.forms), Plugin.CurrentActivity, ZXing.Net.Mobile.Forms.Android and Xamarin.Essentials' Android
// Platform. Nothing here needs setting up, so they are no-ops; CrossCurrentActivity keeps the activity.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        /// <summary>
        /// Returns a new FirebaseApp each call and ignores context, where Firebase reuses its
        /// default app.
        /// </summary>
        public static FirebaseApp InitializeApp(Context context) => new FirebaseApp();
    }
}

namespace Android.Glide
{
    public static class Forms
    {
        public static void Init(Activity activity)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
