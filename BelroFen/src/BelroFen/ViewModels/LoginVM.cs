/*
 * Drives the login screen. It keeps the server address and credentials the user typed, and signs
 * in by one of two paths chosen by the OAuthEnabled setting. One path opens a browser OAuth2 flow,
 * whose OnAuthCompleted handler receives the access token. The other posts the username and
 * password to the token endpoint in ValidateCredentialsAsync. Both paths hand the access token to
 * SetTokenAndOptions, which gets the web token, checks version compatibility, stores the token,
 * and loads styles and menu options; SuccessfulLogin then saves the server fields and opens the
 * main page. Server, Port and ApiPath are shared state: SetServerAndPort derives them from URL,
 * and the REST calls read them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using FluentValidation;
using Newtonsoft.Json;
using Refit;
using SMFramework.ViewModels;
using SMFramework.Validators;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;
using SellaNor.WebAPI.Basic.DTOs.UserData;
using SellaNor.WebAPI.Basic.DTOs.Hierarchy;
using SMFramework;
using SMFramework.Interfaces;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using SMFramework.Styles;
using BelroFen.Managers;

namespace BelroFen.ViewModels
{
    /// <summary>
    /// Each text property trims non-empty input before storing it and raises change notification
    /// under its own name. A value such as " user " is kept as "user", while null or "" is stored
    /// as is.
    /// </summary>
    public class LoginVM : BaseViewModel
    {
        private readonly IAppSettings _appSettings;

        private string _username;

        public string Username
        {
            get { return _username; }
            set {
                SetProperty (ref _username, string.IsNullOrEmpty (value) ? value : value.Trim (), "Username");
            }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set {
                SetProperty (ref _password, string.IsNullOrEmpty (value) ? value : value.Trim (), "Password");
            }
        }
        private string _URL;

        public string URL
        {
            get { return _URL; }
            set {
                SetProperty (ref _URL, string.IsNullOrEmpty (value) ? value : value.Trim (), "URL");
            }
        }
        private string _OAuthServer;

        public string OAuthServer
        {
            get { return _OAuthServer; }
            set {
                SetProperty (ref _OAuthServer, string.IsNullOrEmpty (value) ? value : value.Trim (), "OAuthServer");
            }
        }

        private string _server;

        public string Server
        {
            get { return _server; }
            set {
                SetProperty (ref _server, string.IsNullOrEmpty (value) ? value : value.Trim (), "Server");
            }
        }

        private string _port;

        public string Port
        {
            get { return _port; }
            set {
                SetProperty (ref _port, string.IsNullOrEmpty (value) ? value : value.Trim (), "Port");
            }
        }

        private string _apiPath;

        public string ApiPath
        {
            get { return _apiPath; }
            set {
                SetProperty (ref _apiPath, string.IsNullOrEmpty (value) ? value : value.Trim (), "ApiPath");
            }
        }

        /// <summary>
        /// True when no server is stored in settings, meaning the user must type a URL.
        /// ServerValidator reads it to decide whether URL is validated, and Login recomputes it on
        /// every attempt.
        /// </summary>
        private bool _serverVisible;

        /// <summary>
        /// Shape of the JSON error body returned by the token endpoint on a failed password login.
        /// Only error_description is inspected.
        /// </summary>
        class LoginError
        {
            public string error { get; set; }

            public string error_description { get; set; }
        }


        private readonly CredentialsValidator _credentialsValidator;
        private readonly ServerValidator _serverValidator;

        public ICommand LoginCommand { get; private set; }

        public ICommand GoToSettingsPageCommand { get; private set; }



        /// <summary>
        /// Copies each stored setting into its property only when the stored value is non-empty, so
        /// the properties otherwise keep their current value. A stored server also hides the server
        /// entry through _serverVisible.
        /// </summary>
        public LoginVM(IAppSettings appSettings)
        {
            _appSettings = appSettings;
            _serverVisible = String.IsNullOrEmpty(_appSettings.Server);
            _credentialsValidator = new CredentialsValidator();
            _serverValidator = new ServerValidator();
            Server = _appSettings.Server.Length>0 ? _appSettings.Server : Server;
            Port = _appSettings.Port.Length > 0 ? _appSettings.Port : Port;
            ApiPath = _appSettings.Port.Length > 0 ? _appSettings.ApiPath : ApiPath;
            OAuthServer = _appSettings.OAuthServer.Length > 0 ? _appSettings.OAuthServer : OAuthServer;
            LoginCommand = new Command(Login);
            GoToSettingsPageCommand = new Command(GoToSettingsPage);
            // The account store is created here but is not read anywhere in the login flow.
            store = AccountStore.Create();
        }

        private AccountStore store;
        /// <summary>
        /// Filled by CheckSellaNorVersion and later read by SetTokenAndOptions and
        /// ShowVersionSellaNorError, so those must run after a version check.
        /// </summary>
        private DTOVersionInfo mobileVersion;
        private DTOVersionInfo webAPIVersion;

        /// <summary>
        /// Re-entry guard for the password login. It is cleared before the first await and restored
        /// in finally, so a second tap while a request is pending returns without doing anything.
        /// </summary>
        private bool dontCallTwice = true;

        /// <summary>
        /// Async void command handler, so exceptions are caught inside the method. Both branches
        /// first settle Server, Port and ApiPath: from settings when a server is stored, otherwise
        /// by parsing the typed URL.
        /// </summary>
        private async void Login()
        {
            // Recomputed on each attempt so that a server saved after construction is picked up.
            _serverVisible = String.IsNullOrEmpty(_appSettings.Server);

            if (_appSettings.OAuthEnabled)
            {
                if (!_serverVisible)
                {
                    Server = _appSettings.Server;
                    Port = _appSettings.Port;
                    ApiPath = _appSettings.ApiPath;
                }
                else
                {
                    SetServerAndPort();
                }
                // Because && binds tighter than ||, this shows the error when the server entry is
                // visible and URL is empty, or when OAuthServer is empty regardless of visibility.
                if (_serverVisible && string.IsNullOrEmpty(URL) || string.IsNullOrEmpty(OAuthServer))
                {
                    MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.MissingCredentials, 1000);
                }
                else if (!ValidServer())
                {
                    MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.InvalidServer, 1000);
                }
                else
                {
                    string clientId = null;
                    string redirectUri =null;

                    // The client id and redirect URI are chosen per platform. Only iOS and Android
                    // are assigned here.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            clientId = OAuthHelper.iOSClientId;
                            redirectUri = OAuthHelper.iOSRedirectUrl;
                            break;

                        case Device.Android:
                            clientId = OAuthHelper.AndroidClientId;
                            redirectUri = OAuthHelper.AndroidRedirectUrl;
                            break;
                    }

                    // The authorize and token endpoints are built by appending fixed paths to
                    // OAuthServer. ClearCookiesBeforeLogin, together with the explicit cookie
                    // clear below, makes the browser start without a previous session.
                    var auth = new OAuth2Authenticator(clientId,null,null,new Uri(OAuthServer+OAuthHelper.AuthorizeUrlPath), new Uri(redirectUri), new Uri(OAuthServer+OAuthHelper.AccessTokenUrlPath)) { ClearCookiesBeforeLogin = true };

                    auth.Completed += OnAuthCompleted;
                    auth.Error += OnAuthError;
                    auth.ShowErrors = false;
                    // Kept in a static helper so the platform side can reach the authenticator,
                    // for example when the redirect returns.
                    OAuthHelper.Authenticator = auth;

                    WebAuthenticator.ClearCookies();
                    var presenter = new OAuthLoginPresenter();

                    presenter.Login(auth);
                }

            }
            else
            {

                try
                {
                    // Only the first call proceeds; the flag is restored in finally even when
                    // validation or the request throws.
                    if (dontCallTwice)
                    {
                        dontCallTwice = false;
                        if (!_serverVisible)
                        {
                            Server = _appSettings.Server;
                            Port = _appSettings.Port;
                            ApiPath = _appSettings.ApiPath;
                        }
                        else
                        {
                            SetServerAndPort();
                        }
                        // Checks run in this order: required fields, then URL format, then the
                        // network round trip. This keeps a request from being sent with empty
                        // credentials.
                        if (ValidCredentials())
                        {
                            if (ValidServer())
                            {
                                if (await ValidateCredentialsAsync())
                                {
                                    await SuccessfulLogin();
                                }
                            }
                            else
                            {
                                MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.InvalidServer, 1000);
                            }
                        }
                        else
                        {
                            MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.MissingCredentials, 1500);
                        }
                    }
                }
                catch (TaskCanceledException ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.CommunicationError, 1000);
                }
                catch (Exception ex)
                {

                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                }
                finally
                {
                    dontCallTwice = true;
                }
            }
        }

        /// <summary>
        /// Picture ids passed to SavePictureToDiskAsync in GetStyles: 1 for the menu logo and 2 for
        /// the login logo.
        /// </summary>
        public static long imageIDMenuLogo = 1;
        public static long imageIDLogin = 2;

        /// <summary>
        /// The server fields are persisted before navigating. DataPCL then receives the server and
        /// the persisted token, which is the value SetTokenAndOptions left in settings. The time
        /// zone lookup and push subscription run after the main page has been requested.
        /// </summary>
        private async Task SuccessfulLogin()
        {
            _appSettings.Server = Server;
            _appSettings.Port = Port;
            _appSettings.ApiPath = ApiPath;
            BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
            DataPCL.Server = _appSettings.Server;
            DataPCL.Token = _appSettings.Token;
            _appSettings.TimeZoneUser= await DatesHelper.GetUserTimeZone();

            PushSubscribe();
        }

        /// <summary>
        /// Handles the end of the OAuth flow. It unsubscribes first so that a later event from the
        /// same authenticator cannot re-enter this view model. The loading dialog is hidden on
        /// every outcome, including the catch.
        /// </summary>
        private async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            try
            {
                DialogService.ShowLoading(BelroFen.Resources.AppResources.Connecting);
                var authenticator = sender as OAuth2Authenticator;
                if (authenticator != null)
                {
                    authenticator.Completed -= OnAuthCompleted;
                    authenticator.Error -= OnAuthError;
                }

                if (e.IsAuthenticated)
                {
                    // The OAuth server and the id_token are written through a separate AppSettings
                    // instance, not through _appSettings.
                    AppSettings appSettings = new AppSettings();
                    appSettings.OAuthServer = OAuthServer;
                    appSettings.IdToken = e.Account.Properties["id_token"];

                    // Only access_token goes through the same token-and-options step as the
                    // password path. A result of Ok leads to SuccessfulLogin; every other result
                    // shows its own message.
                    LoginResult loginResult = await SetTokenAndOptions(e.Account.Properties["access_token"]);
                    if (loginResult == LoginResult.Ok)
                    {
                        await SuccessfulLogin();
                        DialogService.HideLoading();
                        
                    }
                    else
                    {
                        if (loginResult == LoginResult.Unauthorized)
                        {
                            DialogService.HideLoading();
                            MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.Unauthorized, 1000);
                            ApiHelper.DeleteToken();
                            _appSettings.TokenWeb = "";
                        }
                        else
                        {
                            if (loginResult == LoginResult.VersionSellaNorError)
                            {
                                DialogService.HideLoading();
                                ShowVersionSellaNorError();
                            }
                            else
                            {
                                if (loginResult == LoginResult.GenericError)
                                {
                                    DialogService.HideLoading();
                                    ShowGenericError();
                                }
                            }
                        }
                        // Leaves before the end of the try; a failed token step does not continue
                        // past this point.
                        return;
                    }
                
                }
                else
                {
                    DialogService.HideLoading();
                    MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.OAuthAuthenticationFailed, 1000);
                    // Authentication refused by the provider clears both the API token and the web
                    // token, just as the other failures do.
                    ApiHelper.DeleteToken();
                    _appSettings.TokenWeb = "";
                }
            }
            catch (Exception)
            {
                DialogService.HideLoading();
            }
        }

        /// <summary>
        /// Only detaches both handlers; the error is not shown because ShowErrors was set to false.
        /// </summary>
        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }
        }

        private void SetServerAndPort()
        {
            if (string.IsNullOrEmpty(URL))
            {
                return;
            }

            // The lower-cased copy is used only for the scheme test, so the case of the host and
            // path is kept.
            string URLLower = URL.ToLower();

            bool isHTTPS = false;
            if (URLLower.StartsWith("https://"))
            {
                isHTTPS = true;
            }
            else
            {
                if (!URLLower.StartsWith("http://"))
                {
                    URL = "http://" + URL;
                }
            }
            try
            {
                // Searches for the first "/" after the "//" of the scheme. That slash starts the
                // API path, and it and everything after it are cut off URL before the port is
                // parsed.
                int startApiPath = URL.IndexOf("/", URL.IndexOf("//") + 2);
                if (startApiPath > 0)
                {
                    ApiPath = URL.Substring(startApiPath + 1);
                    URL = URL.Substring(0, startApiPath);
                }
                else
                {
                    ApiPath = "";
                }
                int lastIndexOfChar = URL.LastIndexOf(":");
                int port = Convert.ToInt32(URL.Substring(lastIndexOfChar + 1));
                Port = port.ToString();
                Server = URL.Substring(0, lastIndexOfChar);
            }
            catch (Exception)
            {
                // The default port follows the scheme, 443 for https and 80 otherwise, and Server
                // keeps the full URL including the scheme.
                Port = isHTTPS ? "443" : "80";
                Server = URL;
            }
        }


        private void PushSubscribe()
        {
            DependencyService.Get<IPlatformFeatures>().PushSubscribe();
        }


        /// <summary>
        /// Both validators validate this view model itself, so they read the current property
        /// values.
        /// </summary>
        private bool ValidCredentials()
        {
            return _credentialsValidator.Validate(this).IsValid;
        }

        private bool ValidServer()
        {
            return _serverValidator.Validate(this).IsValid;
        }

        private string rutaLogos23 = "Content/DOCUMENTOS/Logos";
        private string rutaLogos = "Content/DOCUMENTOS/Logos/";

        /// <summary>
        /// Milliseconds (20 seconds) that a Refit call is allowed before Task.WhenAny treats it as
        /// timed out.
        /// </summary>
        private int timeout = 20000;

        /// <summary>
        /// Password login. It gets an access token, runs SetTokenAndOptions, shows the message for
        /// the resulting LoginResult, and returns true only on Ok. firstTime is true on the first
        /// call and false on the retry after the user accepts an invalid certificate, so that retry
        /// never asks again.
        /// </summary>
        private async Task<bool> ValidateCredentialsAsync(bool firstTime = true)
        {
            // GenericError is the fallback, so any path that does not assign a result ends as a
            // generic error.
            LoginResult res = LoginResult.GenericError;

            try
            {
                DialogService.ShowLoading(BelroFen.Resources.AppResources.Connecting);

                Token token = null;
                HttpClientHandler handler = new HttpClientHandler();
                // Redirects are not followed automatically, so a 301 response reaches the
                // MovedPermanently branch below and is handled there.
                handler.AllowAutoRedirect = false;

                bool formedURL=false;
                HttpClient client = new HttpClient(handler);

                try
                {
                    client = new HttpClient(handler);
                    client.BaseAddress = new Uri(Server+":"+Port);
                    formedURL=client.BaseAddress.IsWellFormedOriginalString();
                }
                catch (Exception)
                {
                    formedURL = false;
                }

                if (formedURL)
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
                    // ApiPath is prefixed to the fixed token route, and the form body is built
                    // from the trimmed username and password.
                    HttpResponseMessage response =
                        await client.PostAsync(ApiPath +"/api/token",
                            new FormUrlEncodedContent(ApiHelper.GetTokenBody(Username, Password)));
                    if (response.IsSuccessStatusCode)
                    {
                        token = JsonConvert.DeserializeObject<Token>(await response.Content.ReadAsStringAsync());
                    }
                    else if (response.StatusCode == HttpStatusCode.MovedPermanently)
                    {
                        string authorityPartialPath = GetAuthorityPartialPath(response.Headers.Location);
                            URL = authorityPartialPath;
                            SetServerAndPort();
                            IAuthorizationApi loginApi = RestService.For<IAuthorizationApi>(ApiHelper.GetUrlApi(Server, Port, ApiPath));
                            var taskGetToken = loginApi.GetToken(ApiHelper.GetTokenBody(Username, Password));
                            // Whichever task finishes first wins. If the 20-second delay wins, no
                            // token is set and the result stays GenericError.
                            var xxx = await Task.WhenAny(taskGetToken, Task.Delay(timeout));
                            if (xxx == taskGetToken)
                            {
                                token = await taskGetToken;
                            } else
                            {
                                res = LoginResult.GenericError;
                            }

                    }
                    else
                    {
                        token = null;
                        // The raw error body is logged before it is parsed.
                        string jsonError = await response.Content.ReadAsStringAsync();
                        DependencyService.Get<IPlatformFeatures>().WriteLog("JSONPrueba="+jsonError, CustomLogPriority.Error);
                        LoginError errorLogin = JsonConvert.DeserializeObject<LoginError>(jsonError);
                        // Only this exact English description counts as wrong credentials; any
                        // other error text is treated as a generic error.
                        if (errorLogin.error_description.Equals( "The user name or password is incorrect."))
                        {
                            res = LoginResult.InvalidCredentialsError;
                        } else
                        {
                            res = LoginResult.GenericError;
                        }
                    }
                    // A token from either the direct response or the redirected call goes through
                    // the same web-token, version and options step, and that step's result becomes
                    // the final result.
                    if (token != null)
                    {
                        LoginResult registraLog = await SetTokenAndOptions(token.access_token);
                        res = registraLog;
                    }
                }
                else
                {
                    res = LoginResult.BadFormedURL;
                }



            }
            catch (ApiException apiException)
            {
                if (apiException.StatusCode == HttpStatusCode.Unauthorized)
                {
                    res = LoginResult.InvalidCredentialsError;
                }
                else
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(apiException, CustomLogPriority.Error);
                    res = LoginResult.GenericError;
                }
            }
            catch (AggregateException ex)
            {
                // Every inner exception is marked handled, so nothing is rethrown. When there are
                // several, the result is the classification of the last one processed.
                ex.Handle(x =>
                {
                    if (x is HttpRequestException )
                    {
                        WebException webEx = ex.InnerException as WebException;

                        if (webEx != null)
                        {
                            // The non-short-circuit & still requires both parts: a trust failure
                            // becomes TrustFailure only on the first call.
                            if (webEx.Status == WebExceptionStatus.TrustFailure&firstTime)
                            {
                                res = LoginResult.TrustFailure;
                            }
                            else
                            {
                                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                                res = LoginResult.GenericError;
                            }
                        }
                    }
                    if (x is ApiException)
                    {
                        if (((ApiException)x).StatusCode == HttpStatusCode.Unauthorized)
                        {
                            res = LoginResult.InvalidCredentialsError;
                        }
                        else
                        {
                            res = LoginResult.GenericError;
                        }
                        return true; // Don't go any further to the exception
                    }
                    else
                    {
                        res = LoginResult.GenericError;
                    }
                    return true; // Don't go any further to the exception

                });

            }
            catch (HttpRequestException ex)
            {
                // When the inner exception is not a WebException, res keeps its initial
                // GenericError.
                WebException webEx = ex.InnerException as WebException;
                if (webEx != null)
                {
                    if (webEx.Status == WebExceptionStatus.TrustFailure&firstTime)
                    {
                        res = LoginResult.TrustFailure;
                    }
                    else
                    {
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                        res = LoginResult.GenericError;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                res = LoginResult.GenericError;
            }
            finally
            {
                // The loading dialog is hidden before any message or confirmation is shown,
                // whatever the outcome.
                DialogService.HideLoading();
            }
            // Maps the result to user feedback. Every failure case here clears the API token and
            // the web token, either directly or through the Show helpers; Ok falls through with no
            // action.
            switch (res)
            {
                case LoginResult.VersionSellaNorError:
                    ShowVersionSellaNorError();
                    break;

                case LoginResult.GenericError:
                    ShowGenericError();
                    break;

                case LoginResult.InvalidCredentialsError:
                    MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.InvalidCredentials, 1000);
                    ApiHelper.DeleteToken();
                    _appSettings.TokenWeb = "";
                    break;

                case LoginResult.Unauthorized:
                    MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.Unauthorized, 1000);
                    ApiHelper.DeleteToken();
                    _appSettings.TokenWeb = "";
                    break;

                case LoginResult.TrustFailure:
                    
                    ApiHelper.DeleteToken();
                    _appSettings.TokenWeb = "";
                    // If the user accepts the certificate, the choice is saved, the platform is
                    // told to trust Server, and the whole login is retried once with firstTime
                    // false. That retry's result becomes this call's return value.
                    if (await MessageHelper.ShowConfirmMessageAsync(AppResources.InvalidCertificateTitle, AppResources.InvalidCertificateMessage))
                    {
                        _appSettings.TrustInvalidCertificate = true;
                        DependencyService.Get<IPlatformFeatures>().TrustInvalidCertificate(true, Server);
                        return await ValidateCredentialsAsync(false);
                    }
                    else
                    {
                        _appSettings.TrustInvalidCertificate = false;
                        DependencyService.Get<IPlatformFeatures>().TrustInvalidCertificate(false);
                    }
                    break;

                case LoginResult.BadFormedURL:
                    MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.BadFormedURLError, 1000);
                    ApiHelper.DeleteToken();
                    _appSettings.TokenWeb = "";
                    break;
            }

            return res == LoginResult.Ok;

        }

        /// <summary>
        /// Clears the tokens and then shows the version message. An extra part is added when the
        /// server's version is newer than the app's. mobileVersion and webAPIVersion are passed as
        /// the first and second format arguments. If building the message throws, a shorter message
        /// is shown instead.
        /// </summary>
        private void ShowVersionSellaNorError()
        {
            try
            {
                ApiHelper.DeleteToken();
                _appSettings.TokenWeb = "";

                if (webAPIVersion > mobileVersion)
                {
                    MessageHelper.ShowInformationMessage(
                        string.Format(
                            AppResources.VersionSellaNorPart1 + Environment.NewLine + AppResources.VersionSellaNorPart2WebAPIGreater + Environment.NewLine +
                            AppResources.VersionSellaNorPart3 + Environment.NewLine + AppResources.VersionSellaNorPart4, mobileVersion,
                        webAPIVersion), 3000);
                }
                else
                {
                    MessageHelper.ShowInformationMessage(
                        string.Format(
                            AppResources.VersionSellaNorPart1 + Environment.NewLine + AppResources.VersionSellaNorPart3 + Environment.NewLine +
                            AppResources.VersionSellaNorPart4, mobileVersion,
                            webAPIVersion), 3000);
                }
            }
            catch (AggregateException ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowInformationMessage(AppResources.VersionSellaNorPart1, 2000);
                ApiHelper.DeleteToken();
                _appSettings.TokenWeb = "";
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowInformationMessage(AppResources.VersionSellaNorPart1, 2000);
                ApiHelper.DeleteToken();
                _appSettings.TokenWeb = "";
            }

        }

        /// <summary>
        /// Shared by the generic-error paths: shows the message and clears the stored API and web
        /// tokens.
        /// </summary>
        private void ShowGenericError()
        {
            MessageHelper.ShowErrorMessage(BelroFen.Resources.AppResources.GenericError, 1000);
            ApiHelper.DeleteToken();
            _appSettings.TokenWeb = "";
        }

        private enum LoginResult
        {
            Ok,
            GenericError,
            VersionSellaNorError,
            InvalidCredentialsError,
            TrustFailure,
            BadFormedURL,
            Unauthorized,
        };


        /// <summary>
        /// Uses the access token to request the web token with a 20-second limit. On success it
        /// checks version compatibility, decides where to keep the access token, and stores the web
        /// token. Styles and menu options are loaded only when the versions are compatible. A 401
        /// gives Unauthorized; a timeout, another status or any exception gives GenericError.
        /// </summary>
        private async Task<LoginResult> SetTokenAndOptions(string access_token)
        {
            try
            {
                LoginResult res = LoginResult.GenericError;
                IAuthorizationApi _loginApi = RestService.For<IAuthorizationApi>(ApiHelper.GetUrlApi(Server, Port, ApiPath));
                var taskGetTokenWeb = _loginApi.GetTokenWeb(ApiHelper.GetTokenBearer(access_token));

                var firstFinished = await Task.WhenAny(taskGetTokenWeb, Task.Delay(timeout));
                if (firstFinished == taskGetTokenWeb)
                {
                    HttpResponseMessage response = await taskGetTokenWeb;
                    string resContent = "";
                    if (response.IsSuccessStatusCode)
                    {
                        resContent = await response.Content.ReadAsStringAsync();
                        // The version check runs before the comparison below because it fills
                        // webAPIVersion.
                        bool isCompatible = await CheckSellaNorVersion(access_token);
                        // Server versions newer than Version23 can ask not to remember the user.
                        // In that case the token is kept only in ApiHelper.Token and not in
                        // settings. Older servers always have it persisted.
                        if (webAPIVersion > VersionManager.Version23)
                        {
                            var needToRememberUser= await _loginApi.GetRememberUser(ApiHelper.GetTokenBearer(access_token));
                            if (needToRememberUser)
                            {
                                _appSettings.Token = access_token;
                            }
                            else
                            {
                                ApiHelper.Token = access_token;
                            }
                        }
                        else
                        {
                            _appSettings.Token = access_token;
                        }
                        // The web token is the text between the first two double quotes of the
                        // body; for the body "abc" with quotes, it is abc. A body without a quote
                        // makes the index throw, and the catch returns GenericError.
                        _appSettings.TokenWeb = resContent.Split('"')[1];
                        if (isCompatible)
                        {
                            res = LoginResult.Ok;
                            // Styles are loaded before menu options, and both use the access token
                            // passed in.
                            await GetStyles(access_token);
                            await GetMenuOptions(access_token);
                        }
                        else
                        {
                            res = LoginResult.VersionSellaNorError;
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        res = LoginResult.Unauthorized;
                    }

                }
                else
                {
                    res=LoginResult.GenericError;
                }

                return res;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return LoginResult.GenericError;
            }
        }

        
        /// <summary>
        /// Static helper that keeps only scheme, user info, host and port of a redirect Location,
        /// with URI escaping.
        /// </summary>
        static string GetAuthorityPartialPath(Uri uri)
        {
            return uri.GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Port, UriFormat.UriEscaped);
        }

        /// <summary>
        /// Reads the app version from the platform and asks the server whether it is compatible,
        /// passing the major and minor numbers. Any failure logs the error and returns false, which
        /// SetTokenAndOptions reports as a version error.
        /// </summary>
        private async Task<bool> CheckSellaNorVersion(string token)
        {
            
            bool res = false;
            try
            {
                mobileVersion = DependencyService.Get<IPlatformFeatures>().GetVersion();
                var infoRequestApi = RestService.For<IInfoRequestApi>(ApiHelper.GetUrlApi(Server, Port, ApiPath));
                var compatibility = await infoRequestApi.GetVersionInfo(mobileVersion.Major, mobileVersion.Minor, 3, ApiHelper.GetTokenBearer(token));
                webAPIVersion = compatibility.VersionInfo;
                res = compatibility.IsCompatibleWithAPI;
                // These server versions count as compatible whatever the server's own flag says.
                if (webAPIVersion == VersionManager.Version29 || webAPIVersion == VersionManager.Version27 || webAPIVersion==VersionManager.Version25|| webAPIVersion==VersionManager.Version23 || webAPIVersion==VersionManager.Version21)
                {
                    res = true;
                } 
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                res = false;
            }

            return res;
        }
        /// <summary>
        /// Loads user data, language, brand colour, logos and font, in that order. A failure in the
        /// first block leaves the default colour and an empty logo. A failure in the font block
        /// falls back to the Gotham set. Always returns true.
        /// </summary>
        private async Task<bool> GetStyles(string token)
        {
            IClientApi _clientApi = RestService.For<IClientApi>(ApiHelper.GetUrlApi(Server, Port, ApiPath));

            try
            {
                DTOUserData userData = await _clientApi.GetUserData(ApiHelper.GetTokenBearer(token));
                DataPCL.IdUsuario = userData.Id_Usuario;
                _appSettings.Id_Usuario = userData.Id_Usuario;
                _appSettings.Usuario = userData.Usuario;
                // An empty language from the server falls back to "es", and the language is
                // applied immediately as well as stored.
                if (!String.IsNullOrEmpty(userData.Idioma))
                {
                    _appSettings.Idiom = userData.Idioma;
                    LanguageHelper.ChangeLanguage(userData.Idioma);
                }
                else
                {
                    _appSettings.Idiom = "es";
                    LanguageHelper.ChangeLanguage("es");
                }
                List<Client> clients = await _clientApi.GetClients(userData.Id_Usuario, ApiHelper.GetTokenBearer(token)); //Miramos los clients y cargamso sus CSS y FONTS
                // Colour and logos are fetched only when the user has at least one client.
                // Otherwise the stored MainColor and Logo are left unchanged.
                if (clients.Count > 0)
                {
                    string styleColor = await _clientApi.GetCss(ApiHelper.GetTokenBearer(token));
                    // As with the web token, the value is the text between the first two double
                    // quotes. Anything equal to "Default" or not 7 or 4 characters long keeps the
                    // default colour with no custom logo.
                    styleColor = styleColor.Split('"')[1];
                    if (styleColor == "Default" || (styleColor.Length!=7 && styleColor.Length != 4))
                    {
                        _appSettings.Logo = String.Empty;
                        _appSettings.MainColor = Colors.azulMain;
                    }
                    else
                    {
                        // The custom logo file name comes from the first client's id, e.g. id 12
                        // gives "12.png".
                        _appSettings.Logo = clients[0].Id_Cliente.ToString() + ".png";
                        _appSettings.MainColor = styleColor;
                    }

                    //Bajamos el logo de menu
                    try
                    {
                        // Each logo download has its own try, so a missing image is only logged
                        // and neither the other download nor the colour update is affected.
                        await
                            DependencyService.Get<IPicture>()
                                .SavePictureToDiskAsync(ApiHelper.GetUrlApi(Server, Port, ApiPath) + "/" + rutaLogos23 + "/" +
                                                        _appSettings.Logo,
                                    imageIDMenuLogo);
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    }

                    //Bajamos el logo de login
                    try
                    {
                        await
                            DependencyService.Get<IPicture>()
                                .SavePictureToDiskAsync(ApiHelper.GetUrlApi(Server, Port, ApiPath) + "/" + rutaLogos23 + "/" +
                                                        "LogoMenuMobile.png",
                                    imageIDLogin);
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    }
                    // The static colour is updated only after both downloads have been attempted.
                    Colors.mainColor = _appSettings.MainColor;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                _appSettings.MainColor = Colors.azulMain;
                _appSettings.Logo = String.Empty;
                Colors.mainColor = _appSettings.MainColor;
            }

            try
            {
                string font = await _clientApi.GetFont(ApiHelper.GetTokenBearer(token));
                font = font.Split('"')[1];
                _appSettings.StyleIdNormal = font;
                // Only "Gotham" and "Roboto" are recognised, each mapped to its light and bold
                // style ids. Any other value, including the stored font name, is replaced by the
                // Gotham set.
                switch (font)
                {
                    case "Gotham":
                        _appSettings.StyleIdLight = "GothamBook";
                        _appSettings.StyleIdBold = "GothamBold";
                        break;
                    case "Roboto":
                        _appSettings.StyleIdLight = "RobotoRegular";
                        _appSettings.StyleIdBold = "RobotoBold";
                        break;
                    default:
                        _appSettings.StyleIdNormal = "Gotham";
                        _appSettings.StyleIdLight = "GothamBook";
                        _appSettings.StyleIdBold = "GothamBold";
                        break;
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                _appSettings.StyleIdNormal = "Gotham";
                _appSettings.StyleIdLight = "GothamBook";
                _appSettings.StyleIdBold = "GothamBold";
            }
            return true;
        }


        /// <summary>
        /// Reads the MostrarMenu option from the hierarchy API. The value read is written through a
        /// locally created AppSettings that shadows the field. On failure, the field's settings get
        /// MostrarMenu true.
        /// </summary>
        private async Task GetMenuOptions(string access_token)
        {
            try
            {
                IAppSettings _appSettings = new AppSettings();
                IHierarchyApi _hierarchyApi = RestService.For<IHierarchyApi>(ApiHelper.GetUrlApi(Server, Port, ApiPath));
                DTOInitPageOptions infoRequestFromSP = await _hierarchyApi.GetInitPageOptions(ApiHelper.GetTokenBearer());
                _appSettings.MostrarMenu = infoRequestFromSP.MostrarMenu;
                
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                this._appSettings.MostrarMenu = true;
            }
        }

        private async void GoToSettingsPage()

        {
            await Navigator.PushAsync<ExternalSettingsVM>();
        }

        /// <summary>
        /// Required fields for the password path: username, password and port must be non-empty.
        /// Port is required because it is either stored or derived by SetServerAndPort before
        /// validation.
        /// </summary>
        private class CredentialsValidator : AbstractValidator<LoginVM>
        {
            public CredentialsValidator()
            {
                RuleFor(customer => customer.Username).NotEmpty();
                RuleFor(customer => customer.Password).NotEmpty();
                RuleFor(customer => customer.Port).NotEmpty();
            }
        }

        /// <summary>
        /// URL is checked only while the server entry is visible. OAuthServer is checked only when
        /// a freshly created AppSettings reports OAuth as enabled.
        /// </summary>
        private class ServerValidator : AbstractValidator<LoginVM>
        {
            public ServerValidator()
            {
                RuleFor(customer => customer.URL).URL().When(vm => vm._serverVisible);
                RuleFor(customer => customer.OAuthServer).URL().When(vm => new AppSettings().OAuthEnabled);
            }
        }
    }
}
