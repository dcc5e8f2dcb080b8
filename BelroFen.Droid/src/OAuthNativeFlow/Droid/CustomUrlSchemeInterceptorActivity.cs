/*
 * Receives the browser redirect that ends an OAuth sign-in. It passes the redirect address to the
 * shared authenticator, then brings the main activity back and closes itself.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Webkit;
using AndroidApp = Android;

using BelroFen.Services.Rest;
using BelroFen.Helpers;

namespace OAuthNativeFlow.Droid
{
    /// <summary>
    /// NoHistory with SingleTask keeps this pass-through screen off the back stack. The filter
    /// matches only view intents that carry this scheme and the redirect path.
    /// </summary>
    [Activity(Label = "CustomUrlSchemeInterceptorActivity", NoHistory = true, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataScheme = "your-oauth-client-id",
    DataPath = "/oauth2redirect")]
    public class CustomUrlSchemeInterceptorActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Convert Android Intent data to URI
            var uri = new Uri(this.Intent.Data.ToString());

            //Send the URI to the Authenticator for continuation
            BelroFen.Helpers.OAuthHelper.Authenticator.OnPageLoading(uri);
            // Setting this to null leaves no closing message configured for the custom tab.
            Xamarin.Auth.CustomTabsConfiguration.CustomTabsClosingMessage = null;
            Intent intent = new Intent(this, typeof(BelroFen.Droid.Activities.MainActivity));
            // ClearTop with SingleTop brings an existing main activity to the front instead of
            // starting a new copy on top of the browser.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            this.StartActivity(intent);
            this.Finish();
        }
    }
}
