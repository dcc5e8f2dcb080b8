// Stand-in for the Android parts of the app's Forms packages that only set themselves up: Xamarin.Auth's
// Android presenters and custom tabs, FFImageLoading's and Refractored PullToRefresh's renderers, ZXing.Net.Mobile's
// Android platform and permission handler, and MR.Gestures' Android licence setting. Their Forms
// sides need nothing more from Android here; the camera asks for no permission of its own.
using Android.App;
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
