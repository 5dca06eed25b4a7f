// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: Xamarin.Forms runs headless. Device.PlatformServices is
// a platform without screen: its main thread is the host's main Looper (also the Essentials stand-in's main thread),
// timers and animations tick there, named sizes are plain numbers, the system styles are Label styles, the theme is
// the Essentials stand-in's, and alerts, action sheets and prompts are handed to the host.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object _lock = new object();

        public static bool IsInitialized { get; private set; }

        /// <summary>The context given to Init: the activity that shows the app.</summary>
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            lock (_lock)
            {
                Context = activity;
                var main = new Handler(Looper.MainLooper);
                Xamarin.Essentials.StandIn.MainThreadDispatcher = action => main.Post(action);
                Xamarin.Essentials.StandIn.IsMainThread = () => main.Looper.IsCurrentThread;
                if (IsInitialized)
                    return;
                Device.PlatformServices = new HeadlessPlatformServices(main);
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                AppDomain.CurrentDomain.AssemblyLoad += (sender, e) => RegisterRenderers(e.LoadedAssembly);
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
                PopupManager.Subscribe();
                IsInitialized = true;
            }
        }

        private static readonly MethodInfo RegisterSingleton = typeof(DependencyService).GetMethod(nameof(DependencyService.RegisterSingleton));

        /// <summary>
        /// An assembly loaded after Init (the app's parts load as they are first used) registers its renderers too, and
        /// its DependencyService implementations ([assembly: Dependency]), each one instance for its interfaces.
        /// </summary>
        private static void RegisterRenderers(Assembly assembly)
        {
            try
            {
                Registrar.RegisterRenderers(assembly.GetCustomAttributes<ExportRendererAttribute>().ToArray());
                // Unlike DependencyService, which creates an implementation on first Get, one
                // instance is made at load and registered for every interface its type has.
                foreach (var dependency in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
                {
                    var implementor = (Type)dependency.ConstructorArguments[0].Value;
                    var instance = Activator.CreateInstance(implementor);
                    foreach (var service in implementor.GetInterfaces())
                        RegisterSingleton.MakeGenericMethod(service).Invoke(null, new[] { instance });
                }
            }
            catch (Exception)
            {
                // An attribute naming a type that cannot be loaded registers nothing, as Registrar.RegisterAll skips it.
            }
        }

        private sealed class HeadlessPlatformServices : IPlatformServices
        {
            private static readonly HttpClient Http = new HttpClient();
            private readonly Handler _main;

            public HeadlessPlatformServices(Handler main)
            {
                _main = main;
            }

            public bool IsInvokeRequired => !_main.Looper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme
            {
                get
                {
                    switch (Xamarin.Essentials.AppInfo.RequestedTheme)
                    {
                        case Xamarin.Essentials.AppTheme.Dark:
                            return OSAppTheme.Dark;
                        case Xamarin.Essentials.AppTheme.Light:
                            return OSAppTheme.Light;
                        default:
                            return OSAppTheme.Unspecified;
                    }
                }
            }

            public void BeginInvokeOnMainThread(Action action) => _main.Post(action);

            public Ticker CreateTicker() => new HeadlessTicker(_main);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro:
                        return 10;
                    case NamedSize.Medium:
                        return 17;
                    case NamedSize.Large:
                        return 22;
                    case NamedSize.Body:
                    case NamedSize.Subtitle:
                        return 16;
                    case NamedSize.Caption:
                        return 12;
                    case NamedSize.Title:
                        return 24;
                    case NamedSize.Header:
                        return 96;
                    default:
                        return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorageFile(Path.Combine(Xamarin.Essentials.StandIn.DataFolder, "isolated"));

            public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var millis = (long)interval.TotalMilliseconds;
                void Tick()
                {
                    if (callback())
                        _main.PostDelayed(Tick, millis);
                }
                _main.PostDelayed(Tick, millis);
            }

            public void QuitApplication() => (Context as global::Android.App.Activity)?.Finish();

            /// <summary>Nothing is drawn, so a view has no size of its own.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        private sealed class HeadlessTicker : Ticker
        {
            private readonly Handler _main;
            private int _run;

            public HeadlessTicker(Handler main)
            {
                _main = main;
            }

            /// <summary>
            /// Ticks every 16 ms on the main looper instead of once per drawn frame; a Tick from an
            /// earlier run finds _run changed and stops, so disabling and re-enabling never leaves
            /// two chains.
            /// </summary>
            protected override void EnableTimer()
            {
                var run = ++_run;
                void Tick()
                {
                    if (run != _run)
                        return;
                    SendSignals(-1);
                    _main.PostDelayed(Tick, 16);
                }
                _main.PostDelayed(Tick, 16);
            }

            protected override void DisableTimer()
            {
                _run++;
            }
        }

        private sealed class HeadlessDeviceInfo : Internals.DeviceInfo
        {
            private static Xamarin.Essentials.DisplayInfo Display => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

            public override Size PixelScreenSize => new Size(Display.Width, Display.Height);

            public override Size ScaledScreenSize => new Size(Display.Width / Display.Density, Display.Height / Display.Density);

            public override double ScalingFactor => Display.Density;
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary
                {
                    [Device.Styles.TitleStyleKey] = LabelStyle(24),
                    [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                    [Device.Styles.BodyStyleKey] = LabelStyle(16),
                    [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                    [Device.Styles.ListItemTextStyleKey] = LabelStyle(17),
                    [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14)
                };
            }

            private static Style LabelStyle(double fontSize)
            {
                return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
            }
        }

        private sealed class IsolatedStorageFile : IIsolatedStorageFile
        {
            private readonly string _root;

            public IsolatedStorageFile(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(_root, path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(_root, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(_root, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(_root, path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Path.Combine(_root, path), mode, access, share));
        }
    }
}
