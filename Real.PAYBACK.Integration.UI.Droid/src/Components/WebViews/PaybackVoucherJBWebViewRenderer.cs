/*
 * Renders PaybackVoucherJBWebView as an Android WebView whose page reports voucher activation
 * through a JavaScript interface named VoucherJSBridge. The native control is built once with
 * JavaScript on, third-party cookies accepted on Android 6.0 and later, and a
 * ScriptInjectingWebViewClient given a script that defines OnVoucherActivated. Each element change
 * moves the bridge from the old element to the new one and loads the new Uri, and later changes to
 * the Uri property reload the page. A page call OnVoucherActivated(data) passes
 * JSON.stringify(data) to VoucherJSBridge.InvokeAction, which forwards it to the element's
 * InvokeAction.
 */
using System;
using System.ComponentModel;

using Android.Content;
using Android.OS;
using Android.Webkit;
using Java.Interop;
using Java.Lang;
using Xamarin.Forms.Platform.Android;

using Real.PAYBACK.Integration.UI.Components.WebViews;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PaybackVoucherJBWebView), typeof(Real.PAYBACK.Integration.UI.Droid.Components.WebViews.PaybackVoucherJBWebViewRenderer))]

namespace Real.PAYBACK.Integration.UI.Droid.Components.WebViews
{
    /// <summary>
    /// Voucher JBWebView renderer
    /// the communication from backend to front is managed by VoucherJSBridge class
    /// which contains OnVoucherActivated method
    /// </summary>
    public class PaybackVoucherJBWebViewRenderer : ViewRenderer<PaybackVoucherJBWebView, WebView>
    {
        const string JavaScriptFunction =
            @"function OnVoucherActivated(data){VoucherJSBridge.OnVoucherActivated(JSON.stringify(data));}";

        public PaybackVoucherJBWebViewRenderer(Context context)
            : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<PaybackVoucherJBWebView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                var webView = new WebView(Android.App.Application.Context);
                webView.Settings.JavaScriptEnabled = true;
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    // A static switch that applies to every WebView in the process, not only this
                    // one; the version check guards an API added in KitKat.
                    WebView.SetWebContentsDebuggingEnabled(false);
                }

                //Check Android version against Marshmallow (6.0)
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    Android.Webkit.CookieManager.Instance.SetAcceptThirdPartyCookies(webView, true);
                }

                // The client is set only when the control is created, so the same one stays in
                // place across element changes.
                webView.SetWebViewClient(new ScriptInjectingWebViewClient(JavaScriptFunction));
                SetNativeControl(webView);
            }
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("VoucherJSBridge");
                e.OldElement.Cleanup();
            }
            if (e.NewElement != null)
            {
                Control.AddJavascriptInterface(new VoucherJSBridge(this), "VoucherJSBridge");
                Control.LoadUrl(Element.Uri);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Matched by exact, case-sensitive name; changes to any other property leave the
            // loaded page alone.
            if (e.PropertyName.Equals("Uri"))
            {
                Control.LoadUrl(Element.Uri);
            }
        }
    }

    /// <summary>
    /// VoucherJSBridge class contains the method that will be triggered that interacts with
    /// native applications
    /// </summary>
    public class VoucherJSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly so the WebView's reference to the bridge does not keep the renderer alive;
        /// if the renderer has been collected, the call is ignored.
        /// </summary>
        readonly WeakReference<PaybackVoucherJBWebViewRenderer> voucherWebViewRenderer;

        public VoucherJSBridge(PaybackVoucherJBWebViewRenderer voucherRenderer)
        {
            voucherWebViewRenderer = new WeakReference<PaybackVoucherJBWebViewRenderer>(voucherRenderer);
        }

        [JavascriptInterface]
        [Export("OnVoucherActivated")]
        public void InvokeAction(string json)
        {
            if (voucherWebViewRenderer != null && voucherWebViewRenderer.TryGetTarget(out PaybackVoucherJBWebViewRenderer voucherRenderer))
            {
                voucherRenderer.Element.InvokeAction(json);
            }
        }
    }
}
