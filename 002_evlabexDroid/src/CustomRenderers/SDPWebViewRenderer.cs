/*
 * Configures the native WebView for SDPWebView elements and loads the element's Uri as a local
 * file each time a new element is attached.
 */
using System;
using evlabex.Droid.CustomRenderers;
using evlabex._CustomViewElements;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SDPWebView), typeof(SDPWebViewRenderer))]
namespace evlabex.Droid.CustomRenderers
{
    public class SDPWebViewRenderer : WebViewRenderer
    {
        public SDPWebViewRenderer(Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var webview = this.Element as SDPWebView;

                if (webview != null)
                {
                    Control.Settings.AllowUniversalAccessFromFileURLs = true;
                    Control.Settings.UseWideViewPort = true;
                    Control.Settings.BuiltInZoomControls = true;

                    Control.LoadUrl("file://" + webview.Uri);
                }
            }
        }
    }
}
