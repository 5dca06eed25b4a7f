// Stand-in for Mono.Android's Android.Webkit: a web view with no browser engine behind it. It keeps the address it
// was asked to load and the JavaScript interfaces added to it; the host plays the loaded page, which calls a
// function that an interface exports (CallFromPage), as a page calls the bridge.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Java.Interop;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    /// <summary>Told when the web view has loaded a page.</summary>
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        private WebViewClient _client;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The address of the loaded page; a javascript: address runs in that page and keeps it.</summary>
        public string Url { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        /// <summary>A page address is loaded at once: the client is told it has finished.</summary>
        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                return;
            Url = url;
            _client?.OnPageFinished(this, url);
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            lock (_interfaces)
                _interfaces[interfaceName] = obj;
        }

        public void RemoveJavascriptInterface(string interfaceName)
        {
            lock (_interfaces)
                _interfaces.Remove(interfaceName);
        }

        /// <summary>
        /// The page calls the function that an added interface exports ([JavascriptInterface], [Export(name)]) with one
        /// string, on the calling thread as on Android's bridge thread; tells whether an interface exports it.
        /// </summary>
        public bool CallFromPage(string function, string argument)
        {
            Java.Lang.Object[] bridges;
            lock (_interfaces)
                bridges = _interfaces.Values.ToArray();
            foreach (var bridge in bridges)
            {
                var method = bridge.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
                    && (m.GetCustomAttribute<ExportAttribute>()?.Name ?? m.Name) == function);
                if (method != null)
                {
                    method.Invoke(bridge, new object[] { argument });
                    return true;
                }
            }
            return false;
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptThirdPartyCookies(WebView webview, bool accept)
        {
        }
    }
}
