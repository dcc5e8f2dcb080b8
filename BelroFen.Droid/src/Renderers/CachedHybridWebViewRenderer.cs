/*
 * Android renderer for CachedHybridWebView. On each element change it installs the web view client
 * from GetWebViewClient, enables pinch zoom without on-screen buttons, and answers the element's
 * GoBack event from the WebView history. On the first element it also turns on content debugging
 * for debuggable builds and sets up caching and file access. Each resize zooms the page out one
 * step, and disposal empties the view and loads about:blank.
 */
using System;

using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using BelroFen.Controls;
using BelroFen.Helpers;

using XLabs.Forms.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using XLabs.Ioc;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BelroFen.Controls.CachedHybridWebView), typeof(BelroFen.Droid.Renderers.HybridWebViewCacheRenderer))]

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// Renderers for htmls
    /// </summary>
    public class HybridWebViewCacheRenderer : HybridWebViewRenderer
    {
        /// <summary>
        /// Is loaded.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// On the size changed.
        /// </summary>
        /// <param name="w">The width.</param>
        /// <param name="h">The height.</param>
        /// <param name="oldw">The oldw.</param>
        /// <param name="oldh">The oldh.</param>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            // ZoomOut runs after every size change, once the base has handled it.
            base.OnSizeChanged(w, h, oldw, oldh);

            this.Control.ZoomOut();
        }

        /// <summary>
        /// Called when [element changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            var webView = Control;

            webView.SetWebViewClient(this.GetWebViewClient());
            webView.Settings.DisplayZoomControls = false;
            // Built-in zoom keeps pinch zooming, while DisplayZoomControls set to false hides the
            // zoom buttons.
            webView.Settings.BuiltInZoomControls = true;

            var cachedWebView = e.NewElement as CachedHybridWebView;
            // The handler tells the caller, through args.resultOfGoingBack, whether the WebView
            // had history to go back into: true after stepping back, false otherwise, so the
            // caller can decide what the back press does.
            cachedWebView.GoBack += (sender, args) =>
            {
                if (webView.CanGoBack())
                {
                    webView.GoBack();
                    args.resultOfGoingBack = true;
                }
                else
                {
                    args.resultOfGoingBack = false;
                }
            };
            
            // Runs once per renderer, on its first element.
            if (e.OldElement == null && !this.isLoaded)
            {
                // setWebContentsDebuggingEnabled is a static Java method, called here through JNI
                // with a boolean argument; it is enabled only when the app's Debuggable flag is
                // set.
                var clazz = JNIEnv.FindClass(typeof(Android.Webkit.WebView));
                var mId = JNIEnv.GetStaticMethodID(clazz, "setWebContentsDebuggingEnabled", "(Z)V");
                var isDebuggable = (this.Context.ApplicationInfo.Flags & ApplicationInfoFlags.Debuggable) != 0;
                JNIEnv.CallStaticVoidMethod(clazz, mId, new JValue(isDebuggable));
                webView.Settings.SetAppCacheEnabled(true);
                // The app cache is kept in the app's cache directory.
                webView.Settings.SetAppCachePath(this.Context.CacheDir.ToString());

                webView.Settings.CacheMode = CacheModes.Default;
                webView.Settings.AllowFileAccess = true;
                this.isLoaded = true;
                webView.Settings.MinimumFontSize = 1;
            }
        }

        /// <summary>
        /// Gets the web view client.
        /// </summary>
        /// <returns>The web view client.</returns>
        protected override HybridWebViewRenderer.Client GetWebViewClient()
        {
            // A delegate registered on the XLabs renderer takes precedence; otherwise
            // WebViewClientWithoutSSL is used.
            var webViewClient = XLabs.Forms.Controls.HybridWebViewRenderer.GetWebViewClientDelegate;

            if (webViewClient == null)
            {
                return new WebViewClientWithoutSSL(this);
            }

            return webViewClient(this);
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // Child views are removed and about:blank is loaded before base disposal; every
            // exception during teardown is caught, so Dispose does not throw.
            try
            {
                if (disposing)
                {
                    if (Control != null)
                    {
                        Control.RemoveAllViewsInLayout();
                        ((ViewGroup)Control.Parent).RemoveAllViews();
                        Control.LoadUrl("about:blank");
                    }
                }

                base.Dispose(disposing);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Web view client for the cached hybrid web view.
    /// </summary>
    public class WebViewClientWithoutSSL : HybridWebViewRenderer.Client
    {
        public WebViewClientWithoutSSL(HybridWebViewRenderer webHybrid) : base(webHybrid)  
        {

        }
        /// <summary>
        /// Every SSL error cancels the request, so pages with certificate errors do not load
        /// through this client.
        /// </summary>
        public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            handler.Cancel();
        }
    }
}
