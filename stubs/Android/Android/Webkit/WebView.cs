// Stand-in for Android.Webkit (WebView, WebViewClient, WebSettings, CookieManager, SslErrorHandler):
// the native web view behind the app's web pages. No page is fetched or run here; it keeps the
// addresses it was given (its history) and its settings, and tells its client, on the main thread,
// when the page it loads or goes back to has finished.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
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
        public virtual void OnPageFinished(WebView view, string url)
        {
        }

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
        WebViewClient client;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url => history.Count > 0 ? history[history.Count - 1] : null;

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            history.Add(url);
            Finished();
        }

        public bool CanGoBack() => history.Count > 1;

        public void GoBack()
        {
            history.RemoveAt(history.Count - 1);
            Finished();
        }

        void Finished()
        {
            var url = Url;
            new Handler(Looper.MainLooper).Post(() => client?.OnPageFinished(this, url));
        }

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
