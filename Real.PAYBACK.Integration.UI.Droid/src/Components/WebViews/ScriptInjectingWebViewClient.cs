using Android.Webkit;

namespace Real.PAYBACK.Integration.UI.Droid.Components.WebViews
{
    /// <summary>
    /// Runs the script in each page once it has finished loading, through a javascript: URL, so the
    /// functions it defines exist in that page.
    /// </summary>
    public class ScriptInjectingWebViewClient : WebViewClient
    {
        readonly string script;

        public ScriptInjectingWebViewClient(string script)
        {
            this.script = script;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            view.LoadUrl(string.Format("javascript: {0}", script));
        }
    }
}
