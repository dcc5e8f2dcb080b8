// Stand-in for Xamarin.Auth 1.x (OAuth2Authenticator, Account, AccountStore, WebAuthenticator, the
// event args, and Presenters.OAuthLoginPresenter): a sign-in service, not rebuilt. The presenter
// hands the authenticator to the platform's (set by its AuthenticationConfiguration.Init), which
// opens the initial URL (an implicit grant: client_id, redirect_uri, response_type=token) in the
// device's browser; OnPageLoading takes the redirect the device hands back: an access_token in it
// completes the sign-in with an Account holding the redirect's parameters, an error raises Error,
// anything else completes unauthenticated.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(IDictionary<string, string> properties)
        {
            Properties = new Dictionary<string, string>(properties);
        }

        public Dictionary<string, string> Properties { get; private set; }
    }

    public class AccountStore
    {
        public static AccountStore Create() => new AccountStore();
    }

    public static class WebAuthenticator
    {
        /// <summary>No browser, so no cookies to clear.</summary>
        public static void ClearCookies()
        {
        }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; private set; }

        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class OAuth2Authenticator
    {
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl)
        {
            ClientId = clientId;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
            AccessTokenUrl = accessTokenUrl;
        }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public string ClientId { get; private set; }
        public Uri AuthorizeUrl { get; private set; }
        public Uri RedirectUrl { get; private set; }
        public Uri AccessTokenUrl { get; private set; }
        public bool ShowErrors { get; set; }
        public bool ClearCookiesBeforeLogin { get; set; }

        /// <summary>The sign-in page's URL, asking for the token in the redirect.</summary>
        public Task<Uri> GetInitialUrlAsync() => Task.FromResult(new Uri(AuthorizeUrl.AbsoluteUri + "?client_id=" + Uri.EscapeDataString(ClientId)
            + "&redirect_uri=" + Uri.EscapeDataString(RedirectUrl.AbsoluteUri) + "&response_type=token"));

        public void OnPageLoading(Uri url)
        {
            var parameters = new Dictionary<string, string>();
            foreach (string part in (url.Query.TrimStart('?') + "&" + url.Fragment.TrimStart('#')).Split('&'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    parameters[WebUtility.UrlDecode(part.Substring(0, eq))] = WebUtility.UrlDecode(part.Substring(eq + 1));
            }
            if (parameters.ContainsKey("error"))
                Error?.Invoke(this, new AuthenticatorErrorEventArgs(parameters["error"]));
            else
                Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(parameters.ContainsKey("access_token") ? new Account(parameters) : null));
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>The platform's presenter, which shows the sign-in page.</summary>
        public static Action<Xamarin.Auth.OAuth2Authenticator> PlatformLogin;

        public void Login(Xamarin.Auth.OAuth2Authenticator authenticator)
        {
            PlatformLogin(authenticator);
        }
    }
}
