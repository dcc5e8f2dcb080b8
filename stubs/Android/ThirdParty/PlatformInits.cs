// Stand-in for the Android parts of the app's Forms packages that only set themselves up: Xamarin.Auth's
// Android presenters and custom tabs, FFImageLoading's and Refractored PullToRefresh's renderers, ZXing.Net.Mobile's
// Android platform and permission handler, and MR.Gestures' Android licence setting. Their Forms
// sides need nothing more from Android here, but for Xamarin.Auth's presenter, which opens the
// sign-in page in the device's browser (Custom Tabs): it follows the server's redirects and opens
// the last one, to the app's own scheme, as a link. The camera asks for no permission of its own.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;

namespace Xamarin.Auth
{
    public static class CustomTabsConfiguration
    {
        public static string CustomTabsClosingMessage { get; set; }
    }
}

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
    public static class AuthenticationConfiguration
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            OAuthLoginPresenter.PlatformLogin = authenticator => Task.Run(async () =>
            {
                var url = await authenticator.GetInitialUrlAsync();
                try
                {
                    using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                    {
                        while (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps)
                        {
                            var answer = await browser.GetAsync(url);
                            if (answer.Headers.Location == null)
                            {
                                Log.WriteLine(LogPriority.Info, "Browser", "shows " + url + " (" + (int)answer.StatusCode + ")");
                                return;
                            }
                            url = new Uri(url, answer.Headers.Location);
                        }
                    }
                    ActivityThread.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.AbsoluteUri)).AddCategory(Intent.CategoryBrowsable));
                }
                catch (HttpRequestException ex)
                {
                    Log.WriteLine(LogPriority.Warn, "Browser", "can't reach " + url + ": " + ex.Message);
                }
            });
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace Refractored.XamForms.PullToRefresh.Droid
{
    public class PullToRefreshLayoutRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace MR.Gestures.Android
{
    /// <summary>The key is kept and never taken as valid: the gestures work as in the unlicensed build.</summary>
    public static class Settings
    {
        static string licenseKey;

        public static string LicenseKey
        {
            get => licenseKey;
            set
            {
                licenseKey = value;
                Log.WriteLine(LogPriority.Warn, "MR.Gestures", "No valid licence key: running as the unlicensed version.");
            }
        }
    }
}
