using Xamarin.Forms;
using Xamarin.Auth;

using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using BelroFen.Models;
using Refit;

namespace BelroFen.Helpers
{
    /// <summary>
    /// Shared AD FS OAuth2 settings. The URL paths are relative to the sign-in server.
    /// </summary>
    public static class OAuthHelper
    {
        /// <summary>
        /// There is one static authenticator, so assigning a new one replaces the previous one for
        /// every caller.
        /// </summary>
        public static OAuth2Authenticator Authenticator;
        public static string AppName = "SellaNor";

        // AD FS
        public static string iOSClientId = "YOUR_CLIENT_ID";
        public static string AndroidClientId = "YOUR_CLIENT_ID";

        public static string AuthorizeUrlPath = "/adfs/oauth2/authorize/";
        public static string AccessTokenUrlPath = "/adfs/oauth2/token/";
        public static string EndSessionUrlPath = "/adfs/oauth2/logout";

        /// <summary>
        /// Redirect URIs use a custom scheme and must match the value the server accepts for the
        /// client. Android's is the one CustomUrlSchemeInterceptorActivity catches.
        /// </summary>
        public static string iOSRedirectUrl = "YOUR_CLIENT_ID:/oauth2redirect";
        public static string AndroidRedirectUrl = "your-oauth-client-id:/oauth2redirect";
    }

}
