/*
 * Extends the stock Xamarin.Forms WebView renderer for PaybackWebView so that, after the base
 * class builds the native control, that control accepts third-party cookies on Android 6.0 and
 * later and web contents debugging is turned off on KitKat and later.
 */
using Android.Content;
using Android.OS;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using Real.PAYBACK.Integration.UI.Components.WebViews;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PaybackWebView), typeof(Real.PAYBACK.Integration.UI.Droid.Components.WebViews.WebViewThirdPCookieRenderer))]

namespace Real.PAYBACK.Integration.UI.Droid.Components.WebViews
{
    public class WebViewThirdPCookieRenderer : WebViewRenderer
    {
        public WebViewThirdPCookieRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // With no native control from the base renderer there is nothing to configure.
                if (Control == null) return;
                //Check Android version against Marshmallow (6.0)
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    Android.Webkit.CookieManager.Instance.SetAcceptThirdPartyCookies(Control, true);
                }

                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    // A process-wide setting, so it also covers WebViews created by the other
                    // renderers.
                    Android.Webkit.WebView.SetWebContentsDebuggingEnabled(false);
                }               
			}
                
        }
    }
}
