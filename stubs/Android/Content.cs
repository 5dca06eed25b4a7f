// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Content.Res, Android.Net, Android.Util,
// Android.Views and Android.Widget: the members the app head calls, plain. An activity that the app starts is
// not run: its request is shown to the user by the host, through the Essentials stand-in's launcher; no other app
// is installed on this phone; a toast is raised to the host (Toast.Shown).
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Runtime;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Context()
        {
        }

        public Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual string PackageName => Xamarin.Essentials.AppInfo.PackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = System.IO.Path.Combine(Xamarin.Essentials.StandIn.DataFolder, "files", type ?? "");
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// Unlike Android, which starts the activity, this hands the data URI, or one built from
        /// the action, to the launcher and does not wait for it.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Xamarin.Essentials.Launcher.OpenAsync(new Uri(intent.DataString ?? "intent:#Intent;action=" + intent.Action + ";end"));
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public enum TrimMemory
    {
        RunningModerate = 5,
        RunningLow = 10,
        RunningCritical = 15,
        UiHidden = 20,
        Background = 40,
        Moderate = 60,
        Complete = 80
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public ActivityFlags Flags { get; set; }

        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras.GetString(name);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 65536
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>No other app is installed on the stand-in phone, so no activity answers an intent.</summary>
        public virtual IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();
    }
}

namespace Android.Content.Res
{
    /// <summary>The device configuration; its theme is the Essentials stand-in's AppInfo.RequestedTheme.</summary>
    public class Configuration : Java.Lang.Object
    {
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _uri;

        private Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _uri;
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>Fills in the Essentials stand-in's display.</summary>
        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            var info = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            outMetrics.WidthPixels = (int)info.Width;
            outMetrics.HeightPixels = (int)info.Height;
            outMetrics.Density = (float)info.Density;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>Raised with the text of a toast that the app shows; the host prints it.</summary>
        public static event EventHandler<string> Shown;

        /// <summary>
        /// Context and duration are ignored, where Android shows the toast for the chosen length.
        /// </summary>
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            Shown?.Invoke(this, _text);
        }
    }
}
