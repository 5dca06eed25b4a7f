/*
 * Sets up the Android activity that hosts the Forms app. OnCreate starts crash reporting first,
 * then the platform plugins, account and payment setup, remote configuration and display metrics,
 * and loads the App last. It subscribes two message bus handlers. One turns failed location
 * requests into dialogs that open the matching system settings page. The other writes received PDF
 * bytes into a Downloads folder and reports the outcome in a toast. The permission,
 * activity-result and new-intent callbacks are passed on to the plugins that need them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Glide;
using Android.OS;
using Android.Runtime;
using Android.Util;
using EventBus;
using DravaVo.Base;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.Models;
using Firebase;
using Sentry;
using Shiny;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppLinks;
using Application = Android.App.Application;

namespace DravaVo.Droid
{
    [Activity(Label = "mein Markt", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Real display size including system bars, filled in OnCreate. It is static, so every
        /// OnCreate overwrites it for all readers.
        /// </summary>
        public static DisplayMetrics displayMetrics; 
        /// <summary>
        /// Handle from the bus subscription made in OnCreate. Each new activity instance subscribes
        /// again and replaces this field.
        /// </summary>
        private EventBus.Interfaces.ISubscription<LocationRequestFailedEvent> LocationRequestFailedSub;
        private EventBus.Interfaces.ISubscription<DownloadPdfEvent> DownloadPdfEventSub;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Runs before the other setup steps so that exceptions thrown later in OnCreate can
            // already be reported.
            Sentry.SentryXamarin.Init(options =>
            {
                options.Dsn = "https://YOUR_SENTRY_PUBLIC_KEY@o0.ingest.sentry.io/0";
                options.Debug = false;
                options.Environment = "production";
                // A rate of 1.0 samples every transaction for tracing.
                options.TracesSampleRate = 1.0;
                options.AttachScreenshots = false;
                options.KeepAggregateException = true;
                options.NetworkStatusListener = new SentryNetworkStatusListener();
                options.AddXamarinFormsIntegration();
            });

            // Faulted tasks whose exceptions were never awaited are sent to Sentry and marked
            // observed, so they are not raised again.
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                Sentry.SentrySdk.CaptureException(e.Exception);
                e.SetObserved();
            };

            // The tab and toolbar layouts are set before base.OnCreate, because the base activity
            // reads them while it builds its views.
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            
            base.OnCreate(savedInstanceState);
            // CurrentActivity and Essentials get this activity before any later step or page calls
            // into them.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            
            Real.MELBENO.UserManager.Init(Real.MELBENO.Profile.ProfileMode.Live, Real.MELBENO.Profile.ProfilePlatform.Android);
            Gateway.ProductionMode = ProductionMode.Production;

            //Android Apple Sign In Init
            Real.MELBENO.AppleSignIn.Droid.InitHelper.Init();

            //PAYBACK UI SETUP
            new Real.PAYBACK.Integration.UI.Droid.PaybackUISetup().Init();
            ConfigService.Instance.GetRemoteConfig();
            displayMetrics = new DisplayMetrics();
            // GetRealMetrics includes the status and navigation bars, unlike the plain metrics.
            WindowManager.DefaultDisplay.GetRealMetrics(displayMetrics);

            // Subscribed before LoadApplication, so events raised while the app starts already
            // reach the handlers.
            LocationRequestFailedSub = MessageBus.Instance.Subscribe<LocationRequestFailedEvent>(OnLocationRequestFailed);
            DownloadPdfEventSub = MessageBus.Instance.Subscribe<DownloadPdfEvent>(OnDownloadPdf);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            
            Android.Glide.Forms.Init(this);

            // The manufacturer name is upper-cased before the comparison. On devices from the one
            // manufacturer excluded here, neither Firebase nor app links are initialized.
            if (DeviceInfo.Manufacturer.ToUpper().Equals("HUAWEI") == false)
            {
                FirebaseApp.InitializeApp(this);
                AndroidAppLinks.Init(this);
            }

            UserDialogs.Init(this);

            // Runs last, once every plugin the pages may use has been initialized.
            LoadApplication(new App());
        }

        private void OnLocationRequestFailed(LocationRequestFailedEvent e)
        {
            string tag = $"{this}.OnLocationRequestFailed";
            try
            {
                // Only two exception types get a dialog; any other failure is ignored here.
                if (e.exception is FeatureNotEnabledException)
                {
                    //this method might get called from any thread context
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // If building the dialog throws on the main thread, the error is
                            // tracked there, because the outer try has already returned.
                            var alert = new AlertDialog.Builder(this).Create();
                            alert.SetTitle("Standort benötigt");
                            alert.SetMessage(
                                "Bitte aktiviere die Standortdienste auf dem Gerät, um deinen Standort abrufen zu können");

                            alert.SetButton("OK", (s, a) =>
                            {
                                // Opens the device-wide location settings, because location
                                // services are switched off.
                                StartActivity(new Intent("android.settings.LOCATION_SOURCE_SETTINGS"));
                            });
                            // The empty handler just closes the dialog.
                            alert.SetButton2("Schließen", (c, ev) => { });

                            alert.Show();
                        }
                        catch (Exception exc)
                        {
                            VelvaRia.Track.Exception(tag, exc);
                        }
                    });
                }
                else if (e.exception is PermissionException)
                {
                    //this method might get called from any thread context
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            var alert = new AlertDialog.Builder(this).Create();
                            alert.SetTitle("Standort benötigt");
                            alert.SetMessage(
                                "Bitte aktiviere die Standorteinstellungen für die App, um deinen Standort abrufen zu können");

                            alert.SetButton("OK", (s, a) =>
                            {
                                // Opens this app's details page in settings, where the user can
                                // grant the location permission.
                                StartActivity(new Intent(
                                    "android.settings.APPLICATION_DETAILS_SETTINGS",
                                    Android.Net.Uri.Parse("package:" + Application.Context.PackageName)));
                            });
                            alert.SetButton2("Schließen", (c, ev) => { });

                            alert.Show();
                        }
                        catch (Exception exc)
                        {
                            VelvaRia.Track.Exception(tag, exc);
                        }
                    });
                }

            }
            catch (Exception exc)
            {
                VelvaRia.Track.Exception(tag, exc);
            }
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            // Passes the result to Shiny, Essentials and the Permissions plugin, in that order,
            // and then to the base activity, so each library can finish its own pending request.
            AndroidExtensions.ShinyOnRequestPermissionsResult(this, requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions,
                grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void OnDownloadPdf(DownloadPdfEvent obj)
        {
            string downloadsDirectory = "";
            // On Android versions below 10, the file goes to the shared public Downloads folder.
            // On 10 and above, it goes to the app's own external Downloads directory, which needs
            // no storage permission. For example, major version 9 and FileName "a.pdf" give the
            // public Downloads path plus "/a.pdf".
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android && DeviceInfo.Version.Major < 10)
            {
                downloadsDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString();
            }
            else
            {
                downloadsDirectory = Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).Path;
            }
            string filePath = Path.Combine(downloadsDirectory, obj.FileName);
            // An existing file is never overwritten: saving the same FileName twice keeps the
            // first copy, shows a toast and returns.
            if (File.Exists(filePath))
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Kassenbon bereits gespeichert", Android.Widget.ToastLength.Short).Show(); return;
            }
            try
            {
                // Any write failure is caught and replaced by a toast; the exception itself is not
                // tracked.
                File.WriteAllBytes(filePath, obj.PdfAsByte);
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Kassenbon wurde gespeichert in Downloads", Android.Widget.ToastLength.Short).Show();
            }
            catch (Exception)
            {

                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Kassenbon konnte nicht gespeichert werden", Android.Widget.ToastLength.Short).Show();

            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Shiny sees the result after the base activity has handled it.
            AndroidExtensions.ShinyOnActivityResult(this, requestCode, resultCode, data);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Passes the new intent to Shiny after the base activity has processed it.
            AndroidExtensions.ShinyOnNewIntent(this, intent);
        }
    }
}
