/*
 * Runs the Xamarin.Forms app on a base class that switches between the login and main pages. The
 * constructor copies settings into shared static state: the framework main color, server and token
 * in DataPCL, and the UI language. Init picks the first page through ExistUserAuthenticated, which
 * may block on a token check sent to the server by a Refit client and wipes local data when the
 * session is judged invalid. OnStart starts analytics and crash reporting.
 */
using System;
using BelroFen.Platform;
using BelroFen.Services.Settings;
using SMFramework;
using Xamarin.Forms;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Microsoft.Azure.Mobile.Crashes;
using BelroFen.Views;
using BelroFen.Services.Rest;
using System.Threading.Tasks;
using Refit;
using System.Net.Http;
using BelroFen.Helpers;
using BelroFen.ViewModels;
using BelroFen.Managers;

namespace BelroFen
{
    public class SellaNorApp : BaseApplicationWithLogin<LoginVM, RootVM>
    {
        /// <summary>
        /// Static so that the static CheckToken can read it; each new app replaces the settings.
        /// </summary>
        static IAppSettings _appSettings;
        static SellaNorApp _instance;

        public SellaNorApp(IAppSettings appSettings) : base(true, false, SMFramework.Styles.Colors.MainColor, Color.White)
        {
            _instance = this;
            _appSettings = appSettings;
            SMFramework.Styles.Colors.mainColor = _appSettings.MainColor;
            DataPCL.Server = _appSettings.Server;
            DataPCL.Token = _appSettings.Token;
            // An empty Idiom leaves the current language unchanged.
            if (!string.IsNullOrEmpty(_appSettings.Idiom))
            {
                LanguageHelper.ChangeLanguage(_appSettings.Idiom);
            }
        }

        public SellaNorApp Init()
        {
            // DataPCL.IdUsuario is set only on the authenticated path, after navigation to the
            // main page is requested.
            if (ExistUserAuthenticated())
            {
                SMFramework.BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
                DataPCL.IdUsuario = _appSettings.Id_Usuario;

            }

            else
            {
                SMFramework.BaseApplicationWithLogin<LoginVM, RootVM>.GoToLoginPage();
            }
            return this;
        }

        bool ExistUserAuthenticated()
        {
            bool res = false;
            if (string.IsNullOrEmpty(ApiHelper.Token))
            {
                res = false;
            }
            else
            {
                if (_appSettings.TrustInvalidCertificate == true)
                {
                    DependencyService.Get<IPlatformFeatures>().TrustInvalidCertificate(true, _appSettings.Server);
                }
                // Without OAuth, offline mode accepts the stored token without asking the server;
                // with OAuth the token is always checked.
                if (!_appSettings.OAuthEnabled)
                {
                    //Check is offline mode
                    if (ConnectionManager.OffLineMode())
                    {
                        res = true;
                    }
                    else
                    {
                        res = CheckToken(res);
                    }
                }
                else
                {
                    res = CheckToken(res);
                }
            }
            // Any failed check with a server configured wipes local data, for example an empty
            // token with a saved server; with no server configured nothing is deleted.
            if (!res && !string.IsNullOrEmpty(_appSettings.Server))
            {
                //Force logout
                //Contingencia en caso de fallo con el token
                LogoutVM.DeleteAllData();
            }
            return res;
        }

        private static bool CheckToken(bool res)
        {
            try
            {

                // The client targets the URL built from the server, port and API path in the
                // settings.
                var _loginApi = RestService.For<IAuthorizationApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));

                // Wait() blocks the calling thread until the reply arrives and wraps any failure
                // in an AggregateException, which the filtered catch below inspects.
                Task.Run(async () =>
                {
                    var response = await _loginApi.GetIsValidToken(ApiHelper.GetTokenBearer());
                    // A 401 and every other non-success status count as invalid; only a success
                    // status keeps the session.
                    if ((int)response.StatusCode == 401)
                    {
                        res = false;
                    }
                    else if (response.IsSuccessStatusCode)
                    {
                        res = true;
                    }
                    else
                    {
                        res = false;
                    }
                }).Wait();

            }
            catch (AggregateException ex) when (ex.InnerException is HttpRequestException || ex.InnerException is TaskCanceledException || ex.InnerException is ApiRequestException)
            {
                //Servidor no disponible: se mantiene la sesión local
                res = true;
            }
            catch (Exception)
            {
                // Other failures end the session, including exceptions thrown before the request,
                // such as while building the client, and AggregateExceptions with any other inner
                // exception.
                res = false;
            }

            return res;
        }
        #region MethodsAppSpecific
        internal static void GoToDocumentsPage()
        {
            // Navigation to these pages is platform code, reached through the IPlatformFeatures
            // service.
            DependencyService.Get<IPlatformFeatures>().GoToDocumentsPage();
        }

        internal static void GoToReportsPage()
        {
            DependencyService.Get<IPlatformFeatures>().GoToReportsPage();
        }
        #endregion

        #region OverrideMethods
        protected override void OnStart()
        {
            try
            {
                // A failure to start analytics and crash reporting is logged at Error priority and
                // swallowed, so startup goes on.
                MobileCenter.Start("ios=<ios-app-secret>;android=<android-app-secret>;",
                           typeof(Analytics), typeof(Crashes));
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }


        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {
            //iOS: Si la app se ha puesto en background, hay que actualizar el estado de conexión
            if (Device.RuntimePlatform == Device.iOS && SignalDetailsVM.singleton != null)
            {
                SignalDetailsVM.singleton.OnAppearing();
            }

        }
        #endregion
    }
}
