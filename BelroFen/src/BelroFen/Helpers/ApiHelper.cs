/*
 * Builds the pieces of requests to the REST API: a base URL from server, port and path, the form
 * body of a password-grant token request, and the Bearer authorization header. The token is read
 * from app settings first, and the in-memory value written by the setter is used only when
 * settings hold none. DeleteToken clears both token stores and turns certificate trust off, both
 * in settings and on the platform.
 */
using System.Collections.Generic;
using BelroFen.Platform;
using BelroFen.Services.Settings;
using Xamarin.Forms;

namespace BelroFen.Helpers
{
    public class ApiHelper
    {
        private static IAppSettings _appSettings = new AppSettings();
        private static string _token = string.Empty;
        public static string Token { 
            get
            { 
                // A non-empty token in settings always wins, so a value assigned through the
                // setter is only visible while settings hold an empty or null token.
                if (string.IsNullOrEmpty(_appSettings.Token))
                    return _token;
                return _appSettings.Token;
            }

            set { _token = value; }}

        public const string ApiVersion27 = "2.7";

        public const string ApiVersion25 = "2.5";

        internal static void DeleteToken()
        {
            _appSettings.Token = string.Empty;
            _token = string.Empty;
			_appSettings.TrustInvalidCertificate = false;
			DependencyService.Get<IPlatformFeatures>().TrustInvalidCertificate(false);
        }

        public static string GetUrlApi(string server, string port, string apiPath)
        {
            var url = server + ":" + port;
            if (!string.IsNullOrEmpty(apiPath))
            {
                url = url + "/" + apiPath;
            }

            return url;
        }

        public static Dictionary<string, string> GetTokenBody(string username, string password)
        {
            return new Dictionary<string, string>
            {
                {"grant_type", "password"},
                {"userName", username},
                {"password", password},
                {"aplicacion", "3"}
            };
        }

        public static string GetTokenBearer()
        {
            return GetTokenBearer(ApiHelper.Token);
        }

        public static string GetTokenBearer(string token)
        {
            return "Bearer " + token;
        }
    }
}
