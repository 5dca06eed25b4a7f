// Stand-in for the phone: it does what Android does with the app and no more. It creates the app's Application
// (DravaVo.Droid MainApplication) and calls OnCreate, creates MainActivity and drives its lifecycle (Android's Instrumentation),
// runs the main thread (the host's Looper), and is the screen and the touch: each command acts on what is shown and
// gives back the screen once the app has settled. Its web views load their pages from the network as a browser
// would; what the app hands to the system (browser, phone, mail, toasts) is listed under the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using DravaVo.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using Environment = System.Environment;

namespace StandInDevice
{
    public sealed class Phone
    {
        private static Phone _current;
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Instrumentation _android = new Instrumentation();
        private readonly Handler _main = new Handler(Looper.MainLooper);
        private readonly List<string> _notices = new List<string>();
        private readonly Dictionary<WebView, string> _loaded = new Dictionary<WebView, string>();
        private MainActivity _activity;
        private Page _shown;
        private Screen _screen;
        private bool _stopped;

        private Phone()
        {
        }

        /// <summary>The app's Application, as the activity has loaded it.</summary>
        public Application App => FormsAppCompatActivity.LoadedApplication;

        /// <summary>The app has finished its activity (closed itself).</summary>
        public bool Finished => _activity?.IsFinishing == true;

        /// <summary>Switches the phone on and starts the app, as the launcher does.</summary>
        public static Phone Start()
        {
            Default("ANALYTICS_BASE_URL", "http://localhost:5080/analytics");
            Default("GTIN_BASE_URL", "http://localhost:5080/gtin/");
            var phone = new Phone();
            if (_current == null)
            {
                StandIn.RequestShown += (s, request) => _current.Notice("system: " + request);
                Android.Widget.Toast.Shown += (s, text) => _current.Notice("toast: " + text);
                Shiny.Locations.GeofenceManager.Told += (s, text) => _current.Notice("geofence: " + text);
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DEVICE_LOG")))
                    Trace.Listeners.Add(new TextWriterTraceListener(Environment.GetEnvironmentVariable("DEVICE_LOG")));
                Trace.AutoFlush = true;
                AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
                {
                    // On Android the app would stop here; the phone shows it and goes on.
                    _current.Notice("app error: " + e.Exception.Message);
                    Trace.WriteLine(e.Exception);
                    e.Handled = true;
                };
            }
            _current = phone;
            // A new start of the app: dialogs that an earlier start in this process left open are gone (cancelled).
            foreach (var popup in PopupManager.Open.Where(p => p.Buttons.Count > 0))
                popup.Answer(popup.Buttons.Last());
            phone.OnMain(() =>
            {
                var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                phone._android.CallApplicationOnCreate(application);
                phone._activity = new MainActivity();
                phone._android.CallActivityOnCreate(phone._activity, null);
                phone._android.CallActivityOnStart(phone._activity);
                phone._android.CallActivityOnResume(phone._activity);
                return true;
            });
            return phone;
        }

        /// <summary>The screen as it is now, without waiting for the app.</summary>
        public string Now() => OnMain(Look).Text + Notices();

        /// <summary>The screen once the app has settled (nothing on it changed for a while).</summary>
        public string Show()
        {
            string last = null;
            var same = 0;
            var end = DateTime.UtcNow.AddSeconds(20);
            while (same < 8 && DateTime.UtcNow < end && !Finished)
            {
                Thread.Sleep(150);
                var text = OnMain(Look).Text;
                same = text == last ? same + 1 : 0;
                last = text;
            }
            return (Finished ? "(the app has closed)" + Environment.NewLine : last) + Notices();
        }

        /// <summary>Runs one typed command on the shown screen and gives the screen after it.</summary>
        public string Do(string line)
        {
            var words = (line ?? string.Empty).Trim().Split(' ', 2);
            var command = words[0].ToLowerInvariant();
            var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            try
            {
                switch (command)
                {
                    case "":
                    case "show":
                        break;
                    case "tap":
                        OnMain(() => Pick(Look().Targets, rest, t => t.Text).Tap());
                        break;
                    case "type":
                        var (field, text) = Split(rest);
                        var nth = Regex.Match(field, "^(.+)#(\\d+)$");
                        OnMain(() => Pick(Look().Fields, nth.Success ? nth.Groups[1].Value : field, f => f.Name, nth.Success ? int.Parse(nth.Groups[2].Value) - 1 : 0).Type(text));
                        break;
                    case "answer":
                        OnMain(() =>
                        {
                            var popup = PopupManager.Open.LastOrDefault() ?? throw new InvalidOperationException("No dialog is open.");
                            popup.Answer(popup.TakesText ? rest : popup.Buttons.FirstOrDefault(b => Same(b, rest)) ?? rest);
                        });
                        break;
                    case "back":
                        OnMain(() =>
                        {
                            if (App?.MainPage is Shell shell && shell.FlyoutIsPresented && shell.Navigation.ModalStack.Count == 0)
                                shell.FlyoutIsPresented = false;
                            else
                                _activity.OnBackPressed();
                        });
                        break;
                    case "scan":
                        var scanner = OnMain(() => Views<ZXing.Net.Mobile.Forms.ZXingScannerView>(Look().Page).FirstOrDefault()) ?? throw new InvalidOperationException("No camera view is shown.");
                        if (scanner.Scan(Path.GetFullPath(rest)) == null)
                            Notice("camera: no barcode seen");
                        break;
                    case "link":
                        // The intent goes to the resumed activity with no pause around it, unlike
                        // Android, which pauses the activity before onNewIntent and resumes it
                        // after.
                        OnMain(() => _android.CallActivityOnNewIntent(_activity, new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest))));
                        break;
                    case "web":
                        OnMain(() =>
                        {
                            var view = Look().WebViews.LastOrDefault() ?? throw new InvalidOperationException("No web view is shown.");
                            if (view is WebView webView)
                                Load(webView, rest);
                            else
                                (Xamarin.Forms.Platform.Android.Platform.GetRenderer(view)?.View as Android.Webkit.WebView)?.LoadUrl(rest);
                        });
                        break;
                    case "js":
                        var (function, argument) = Split(rest);
                        var native = OnMain(() => Look().WebViews.Select(v => Xamarin.Forms.Platform.Android.Platform.GetRenderer(v)?.View).OfType<Android.Webkit.WebView>().LastOrDefault())
                            ?? throw new InvalidOperationException("No web view with a JavaScript bridge is shown.");
                        if (!native.CallFromPage(function, argument))
                            Notice("web: the page has no function " + function);
                        break;
                    case "sleep":
                        OnMain(() =>
                        {
                            _android.CallActivityOnPause(_activity);
                            _android.CallActivityOnStop(_activity);
                            _stopped = true;
                        });
                        return "(the app is in the background)" + Environment.NewLine;
                    case "resume":
                        OnMain(() =>
                        {
                            // No OnRestart is called here before OnStart, unlike Android, which
                            // calls onRestart when a stopped activity comes back.
                            if (_stopped)
                                _android.CallActivityOnStart(_activity);
                            _android.CallActivityOnResume(_activity);
                            _stopped = false;
                        });
                        break;
                    case "online":
                    case "offline":
                        OnMain(() => StandIn.NetworkAccess = command == "online" ? NetworkAccess.Internet : NetworkAccess.None);
                        break;
                    case "move":
                        StandIn.Position = StandIn.ParsePosition(rest);
                        break;
                    case "theme":
                        OnMain(() =>
                        {
                            AppInfo.RequestedTheme = rest == "dark" ? AppTheme.Dark : AppTheme.Light;
                            _activity.OnConfigurationChanged(new Android.Content.Res.Configuration());
                        });
                        break;
                    default:
                        return "Commands: show, tap TEXT, type FIELD TEXT, answer TEXT, back, scan IMAGEFILE, link URI, web URL, js NAME ARGS, sleep, resume, online, offline, move LAT,LNG, theme light|dark, quit" + Environment.NewLine;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException || ex is FormatException || ex is IndexOutOfRangeException)
            {
                return "(" + ex.Message + ")" + Environment.NewLine;
            }
            return Show();
        }

        private static void Default(string name, string value)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
                Environment.SetEnvironmentVariable(name, value);
        }

        /// <summary>FIELD TEXT, where a FIELD of several words is quoted.</summary>
        private static (string, string) Split(string text)
        {
            var match = Regex.Match(text, "^\"([^\"]*)\"\\s*(.*)$");
            if (match.Success)
                return (match.Groups[1].Value, match.Groups[2].Value);
            var words = text.Split(' ', 2);
            return (words[0], words.Length > 1 ? words[1] : string.Empty);
        }

        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The one whose text is the given text, else the first that contains it (the nth where several do).</summary>
        private static T Pick<T>(IList<T> choices, string text, Func<T, string> textOf, int nth = 0)
        {
            var found = choices.Where(c => Same(textOf(c), text)).ToList();
            if (found.Count == 0)
                found = choices.Where(c => textOf(c)?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (found.Count <= nth || string.IsNullOrWhiteSpace(text))
                throw new ArgumentException($"nothing on the screen reads '{text}'");
            return found[nth];
        }

        private static IEnumerable<T> Views<T>(Element element) where T : Element
        {
            if (element is T found)
                yield return found;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var view in Views<T>(child))
                    yield return view;
        }

        /// <summary>Draws the screen; a page that comes into view appears (the one it covers disappears) and its web views load, hidden ones too, as on Android.</summary>
        private Screen Look()
        {
            _screen = new Screen(App);
            if (_screen.Page != _shown)
            {
                _shown?.SendDisappearing();
                _shown = _screen.Page;
                _shown?.SendAppearing();
            }
            foreach (var webView in _screen.WebViews.OfType<WebView>().Union(Views<WebView>(_screen.Page)))
            {
                var url = Screen.Url(webView);
                if (url != null && (!_loaded.TryGetValue(webView, out var last) || last != url))
                    Load(webView, url);
            }
            return _screen;
        }

        /// <summary>The browser: asks the app whether to go (Navigating), gets the page (or sends a form to it), follows redirects, and tells it the page has loaded.</summary>
        private async void Load(WebView webView, string url, HttpContent form = null)
        {
            if (form == null)
                _loaded[webView] = url;
            var controller = (IWebViewController)webView;
            for (var hop = 0; hop < 5 && url != null; hop++)
            {
                var source = new UrlWebViewSource { Url = url };
                var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                controller.SendNavigating(navigating);
                if (navigating.Cancel || !url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    return;
                string next = null;
                var result = WebNavigationResult.Success;
                try
                {
                    using (var response = await (form == null ? Http.GetAsync(url) : Http.PostAsync(url, form)))
                    {
                        if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                            next = new Uri(new Uri(url), response.Headers.Location).ToString();
                        else
                        {
                            var html = await response.Content.ReadAsStringAsync();
                            Screen.PageTexts.AddOrUpdate(webView, Regex.Replace(html, "(?s)<(script|style|head).*?</\\1>|<[^>]*>", " "));
                            WebForm.Loaded.AddOrUpdate(webView, WebForm.Read(url, html, (action, content) => Load(webView, action, content)));
                        }
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    result = WebNavigationResult.Failure;
                }
                if (next == null)
                    controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
                url = next;
                form = null;
            }
        }

        private void OnMain(Action action) => OnMain(() =>
        {
            action();
            return true;
        });

        private T OnMain<T>(Func<T> func)
        {
            if (_main.Looper.IsCurrentThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            _main.Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            if (Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(30))).Result != done.Task)
                throw new TimeoutException("The app's main thread does not answer.");
            return done.Task.GetAwaiter().GetResult();
        }

        private void Notice(string text)
        {
            lock (_notices)
                _notices.Add(text);
        }

        private string Notices()
        {
            lock (_notices)
            {
                var text = string.Concat(_notices.Select(n => "* " + n + Environment.NewLine));
                _notices.Clear();
                return text;
            }
        }
    }
}
