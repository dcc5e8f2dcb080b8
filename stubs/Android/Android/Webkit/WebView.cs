// Stand-in for Android.Webkit (WebView, WebViewClient, WebSettings, CookieManager, SslErrorHandler):
// the native web view behind the app's web pages. No page is loaded or run here; it keeps the
// address it was given and its settings.
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public enum CacheModes
    {
        Default = -1,
    }

    public interface IValueCallback
    {
    }

    public class WebSettings
    {
        public bool AllowFileAccess { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public bool DisplayZoomControls { get; set; }

        public CacheModes CacheMode { get; set; }

        public int MinimumFontSize { get; set; }

        public void SetAppCacheEnabled(bool flag)
        {
        }

        public void SetAppCachePath(string appCachePath)
        {
        }
    }

    public class WebViewClient
    {
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => handler.Cancel();
    }

    public class SslErrorHandler
    {
        public void Cancel()
        {
        }
    }

    public class WebView : ViewGroup
    {
        readonly List<string> history = new List<string>();

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public void SetWebViewClient(WebViewClient client)
        {
        }

        public void LoadUrl(string url) => history.Add(url);

        public bool CanGoBack() => history.Count > 1;

        public void GoBack() => history.RemoveAt(history.Count - 1);

        public void ClearCache(bool includeDiskFiles)
        {
        }

        public bool ZoomOut() => false;
    }

    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookies(IValueCallback callback)
        {
        }

        public void Flush()
        {
        }
    }
}
