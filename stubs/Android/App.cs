// Stand-in for Mono.Android's Android.App (and AndroidX's AppCompatActivity): the application and activity bases
// with their lifecycle methods as no-op bases, the manifest attributes, and AlertDialog, whose dialog is handed to
// the host (PopupManager) like Xamarin.Forms' alerts. The host plays Android's part through Instrumentation: it
// creates the Application and calls OnCreate, then creates the activity and drives its lifecycle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }

        public bool AutoVerify { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Application : Context
    {
        /// <summary>
        /// Every Application constructor replaces this, and reading Context before any exists gives
        /// a plain Context, unlike Android, whose application context is the one Application.
        /// </summary>
        private static Context _context;

        public Application()
        {
            _context = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _context = this;
        }

        /// <summary>The application context: the app's Application once the host has created it.</summary>
        public static Context Context => _context ?? (_context = new Context());

        public virtual void OnCreate()
        {
        }

        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
        }
    }

    public class Activity : Context
    {
        /// <summary>The intent that started the activity; the host sets it before OnCreate.</summary>
        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);

        public virtual IWindowManager WindowManager { get; } = new DefaultWindowManager();

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Only sets IsFinishing; unlike Android, no OnPause, OnStop or destroy follows.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        private sealed class DefaultWindowManager : IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    /// <summary>What Android does to an app's components; the host calls it.</summary>
    public class Instrumentation
    {
        public void CallApplicationOnCreate(Application app) => app.OnCreate();

        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);

        public void CallActivityOnStart(Activity activity) => activity.OnStart();

        public void CallActivityOnResume(Activity activity) => activity.OnResume();

        public void CallActivityOnPause(Activity activity) => activity.OnPause();

        public void CallActivityOnStop(Activity activity) => activity.OnStop();

        public void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.OnNewIntent(intent);

        public void CallActivityOnActivityResult(Activity activity, int requestCode, Result resultCode, Intent data) => activity.OnActivityResult(requestCode, resultCode, data);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class AlertDialog : Java.Lang.Object
    {
        private readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> _buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
        private string _title;
        private string _message;

        private AlertDialog()
        {
        }

        public void SetTitle(string title)
        {
            _title = title;
        }

        public void SetMessage(string message)
        {
            _message = message;
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, -1, handler);

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, -2, handler);

        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, -3, handler);

        /// <summary>Hands the dialog to the host; the handler of the button it answers with runs on the main thread.</summary>
        public void Show()
        {
            var texts = _buttons.ConvertAll(b => b.Text);
            PopupManager.Show(new Popup(_title, _message, texts, false, text =>
            {
                // Unlike Android, the answer is matched by text, so of buttons with equal text
                // only the first one's handler runs.
                var button = _buttons.Find(b => b.Text == text);
                button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            }));
        }

        private void AddButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons.RemoveAll(b => b.Which == which);
            _buttons.Add((text, which, handler));
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public AlertDialog Create() => new AlertDialog();
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
