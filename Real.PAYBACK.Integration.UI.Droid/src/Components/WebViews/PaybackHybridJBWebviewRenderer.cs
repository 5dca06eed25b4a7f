/*
 * Hosts a JavaScript-enabled Android WebView for PaybackHybridJBWebView and lets the page report
 * back through a JavaScript interface named jsBridge. The native control is created once; on each
 * element change the bridge is unregistered and the old element cleaned up, then a fresh JSBridge
 * is registered, a script defining onRegistrationFinished is handed to
 * ScriptInjectingWebViewClient, and the element's Uri is loaded. A page call
 * onRegistrationFinished(data) sends JSON.stringify(data) to JSBridge.InvokeAction, which forwards
 * the string to the element's InvokeAction.
 */
using System;

using Android.Content;
using Android.Webkit;
using Java.Interop;
using Java.Lang;
using Xamarin.Forms.Platform.Android;

using Real.PAYBACK.Integration.UI.Components.WebViews;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PaybackHybridJBWebView), typeof(Real.PAYBACK.Integration.UI.Droid.Components.WebViews.PaybackHybridJBWebviewRenderer))]

namespace Real.PAYBACK.Integration.UI.Droid.Components.WebViews
{
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly so the bridge, which the WebView keeps, does not keep the renderer alive;
        /// once the renderer is collected, page calls are dropped.
        /// </summary>
        readonly WeakReference<PaybackHybridJBWebviewRenderer> hybridWebViewRenderer;

        public JSBridge(PaybackHybridJBWebviewRenderer hybridRenderer)
        {
            hybridWebViewRenderer = new WeakReference<PaybackHybridJBWebviewRenderer>(hybridRenderer);
        }

        /// <summary>
        /// JavascriptInterface exposes the method to page script, and Export gives it the Java name
        /// the injected function calls.
        /// </summary>
        [JavascriptInterface]
        [Export("onRegistrationFinished")]
        public void InvokeAction(string json)
        {
            PaybackHybridJBWebviewRenderer hybridRenderer;
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                hybridRenderer.Element.InvokeAction(json);
            }
        }
    }

    public class PaybackHybridJBWebviewRenderer : ViewRenderer<PaybackHybridJBWebView, WebView>
    {
        const string JavaScriptFunction =
            @"function onRegistrationFinished(data){jsBridge.onRegistrationFinished(JSON.stringify(data));}";


        public PaybackHybridJBWebviewRenderer(Context context)
            : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<PaybackHybridJBWebView> e)
        {

            base.OnElementChanged(e);

            if (Control == null)
            {
                var webView = new WebView(Context);
                webView.Settings.JavaScriptEnabled = true;
                SetNativeControl(webView);
            }
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                e.OldElement.Cleanup();
            }
            if (e.NewElement != null)
            {
                Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                Control.SetWebViewClient(new ScriptInjectingWebViewClient(JavaScriptFunction));
                Control.LoadUrl(Element.Uri);
            }
        }
    }
}
