/*
 * Implements the shared platform-feature interface on Android and registers it with the
 * Xamarin.Forms dependency service. Most members work on the activity that the current-activity
 * plugin reports, so they expect an activity to be in the foreground. Two static log methods are
 * used here and by the Firebase code. Each writes to the Android log under one tag and, when Wi-Fi
 * is among the connection types, also posts the text to a web API log endpoint built from the
 * stored server settings. Subscribing starts a registration service after a Play Services check,
 * and unsubscribing deletes the Firebase identity on a worker thread.
 */
using System;
using BelroFen.Droid.Helpers;
using BelroFen.Droid.Activities;
using BelroFen.Platform;
using Android.OS;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;
using BelroFen.ViewModels;
using SMFramework.ViewModels;
using BelroFen.Views;
using Android.Widget;
using System.Net;
using System.Threading.Tasks;
using Java.IO;
using Android.Gms.Common;
using Refractored.XamForms.PullToRefresh.Droid;
using ZXing.Mobile;
using Android.Webkit;
using ZXing.Net.Mobile.Android;
using Android.Content.PM;
using System.Security.Cryptography.X509Certificates;
using Android.Graphics;
using Xamarin.Auth;
using Android.Util;
using Syncfusion.SfPdfViewer.XForms;
using BelroFen.Services.Rest;
using Refit;
using BelroFen.Helpers;
using Plugin.Connectivity;
using Android;

[assembly: Xamarin.Forms.Dependency(typeof(BelroFen.Droid.Platform.AndroidFeatures))]

namespace BelroFen.Droid.Platform
{
    public class AndroidFeatures : IPlatformFeatures
    {
        #region IPlatformFeatures implementation

        public void MinimizeApp()
        {
            try
            {
                // A home-category main intent brings the launcher to the front, while the process
                // keeps running.
                Intent startMain = new Intent(Intent.ActionMain);
                startMain.AddCategory(Intent.CategoryHome);

                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(startMain);

            }
            catch (System.Exception ex)
            {
                WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }

        public void CloseApp()
        {
            // Ends the process at once, without running activity lifecycle callbacks.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }


        public void PushSubscribe()
        {
            try
            {
                // If Play Services are unavailable, nothing is started; the check may show the
                // reason as a toast.
                if (IsPlayServicesAvailable())
                {
                    // The user id is saved to settings before StartService, so it is already
                    // stored when the registration service runs.
                    Helpers.Settings.User = DataPCL.IdUsuario;
                    var intent = new Intent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, typeof(Services.RegistrationIntentService));
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartService(intent);
                }
            }
            catch (System.Exception ex)
            {
                WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }

        public void PushUnsubscribe()
        {
            try
            {
                // The unregistered flag is set at once on the calling thread. The identity
                // deletion runs on a worker thread, and the method returns before it finishes.
                BelroFen.Services.Settings.AppSettings _appSettings = new BelroFen.Services.Settings.AppSettings();
                _appSettings.UnregisteredFromNotifications = true;
                //borra el token
                Task.Run(() =>
                {
                    // This inner try is needed because exceptions thrown inside Task.Run never
                    // reach the outer catch, which only covers creating the task.
                    try
                    {
                        WriteLogStatic("ANTES DEL PushUnsubscribe", CustomLogPriority.Debug);
                        Managers.FirebaseManager.Unregister();
                        WriteLogStatic("DESPUES DEL PushUnsubscribe", CustomLogPriority.Debug);
                    }
                    catch (System.Exception ex)
                    {
                        WriteLogExceptionStatic(ex, CustomLogPriority.Error);
                    }
                });
            }
            catch (System.Exception ex)
            {
                WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }

        public void DeleteNotifications()
        {
            try
            {
                Services.SellaNorFirebaseMessagingService.CancelNotification();
            }
            catch (System.Exception ex)
            {
                WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }

        public void WriteLogException(System.Exception ex, CustomLogPriority priority)
        {
            WriteLogExceptionStatic(ex, priority);
        }

        /// <summary>
        /// As an async void method it cannot be awaited. The Android log lines are written before
        /// the first await, and the web upload finishes later. The outer try swallows every
        /// failure, so logging does not throw to the caller.
        /// </summary>
        public static async void WriteLogExceptionStatic(System.Exception ex, CustomLogPriority priority)
        {
            try
            {
                string tag = "SellaNorApp";
                Android.Util.LogPriority _priority;
                // Debug maps to Info, Warning to Warn, and Error or any other value to Error.
                switch (priority)
                {
                    case CustomLogPriority.Debug:
                        _priority = LogPriority.Info;
                        break;
                    case CustomLogPriority.Warning:
                        _priority = LogPriority.Warn;
                        break;
                    case CustomLogPriority.Error:
                        _priority = LogPriority.Error;
                        break;
                    default:
                        _priority = LogPriority.Error;
                        break;
                }

                // The full exception text, including the stack trace from ToString, sits between
                // start and end marker lines so it can be found in the log.
                Android.Util.Log.WriteLine(_priority, tag, "INIT EXCEPTION(Android)------------------------");
                Android.Util.Log.WriteLine(_priority, tag, "(Android)" + ex.ToString());
                Android.Util.Log.WriteLine(_priority, tag, "END EXCEPTION(Android)-------------------------");

                // The upload is attempted only when Wi-Fi is one of the active connection types;
                // otherwise only the local log is written.
                if (CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi))
                {
                    try
                    {
                        BelroFen.Services.Settings.IAppSettings _appSettings = new BelroFen.Services.Settings.AppSettings();
                        // Only the exception message is sent, not the stack trace. The URL comes
                        // from the server, port and API path in app settings, and the request
                        // carries the current bearer token.
                        var response = await RestService.For<ILogApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath))
                        .LogMessage(ex.Message, ApiHelper.GetTokenBearer());

                        // A non-success status only writes a local warning; the message is not
                        // sent again.
                        if (!response.IsSuccessStatusCode)
                        {
                            Android.Util.Log.WriteLine(LogPriority.Warn, tag, "FALLO AL ESCRIBIR EN EL LOG A LA WEBAPI(Android)------------------------");
                        }
                    }
                    catch (System.Exception exlog)
                    {
                        // Upload failures are logged locally and not rethrown.
                        Android.Util.Log.WriteLine(LogPriority.Error, tag, "FALLO AL ENVIAR EL LOG A LA WEBAPI(Android)------------------------");
                        Android.Util.Log.WriteLine(LogPriority.Error, tag, exlog.ToString());
                    }
                }
            }
            catch (System.Exception)
            {
                //Nada que hacer, no queremos que lanze ninguna excepcion al hacer el log
            }
        }

        public void WriteLog(string msg, CustomLogPriority priority)
        {
            WriteLogStatic(msg, priority);
        }

        /// <summary>
        /// Mirrors WriteLogExceptionStatic for plain text: it uses the same priority mapping and
        /// the same Wi-Fi-only upload, and it sends the whole message.
        /// </summary>
        public static async void WriteLogStatic(string msg, CustomLogPriority priority)
        {
            string tag = "SellaNorApp";
            Android.Util.LogPriority _priority;
            switch (priority)
            {
                case CustomLogPriority.Debug:
                    _priority = LogPriority.Info;
                    break;
                case CustomLogPriority.Warning:
                    _priority = LogPriority.Warn;
                    break;
                case CustomLogPriority.Error:
                    _priority = LogPriority.Error;
                    break;
                default:
                    _priority = LogPriority.Error;
                    break;
            }

            Android.Util.Log.WriteLine(_priority, tag, msg);
            if (CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi))
            {
                try
                {
                    BelroFen.Services.Settings.IAppSettings _appSettings = new BelroFen.Services.Settings.AppSettings();
                    var response = await RestService.For<ILogApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath))
                    .LogMessage(msg.ToString(), ApiHelper.GetTokenBearer());

                    if (!response.IsSuccessStatusCode)
                    {
                        Android.Util.Log.WriteLine(LogPriority.Warn, tag, "FALLO AL ESCRIBIR EN EL LOG A LA WEBAPI(Android)------------------------");
                    }
                }
                catch (System.Exception exlog)
                {
                    Android.Util.Log.WriteLine(LogPriority.Error, tag, "FALLO AL ENVIAR EL LOG A LA WEBAPI(Android)------------------------");
                    Android.Util.Log.WriteLine(LogPriority.Error, tag, exlog.ToString());
                }
            }
        }
        public int GetScreenHeight()
        {
            return 0;
        }

        public int GetScreenWidth()
        {
            return 0;
        }

        public string GetBaseURL()
        {
            // Points web content at the bundled assets under Content, so index.html loads from the
            // package instead of a server.
            return "file:///android_asset/Content/index.html";
        }

		public void GoToDocumentsPage() {
            // Both navigation methods look up the menu option stored for a view model type and
            // navigate through the main activity's shared navigator.
            MainActivity.navigateSingleton.NavigateTo(MenuOptions.OPTIONS[typeof(DocumentVM)]);
		}

        public void GoToReportsPage() {
            MainActivity.navigateSingleton.NavigateTo(MenuOptions.OPTIONS[typeof(ReportsVM)]);
        }

	    public void ShowToast(string message) {
			// Uses a long toast attached to the current activity.
			Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, message, ToastLength.Long).Show();
	    }

        public void ClearCache()
        {
#pragma warning disable CS0618 // El tipo o el miembro están obsoletos
			// A throwaway WebView is created only to reach the shared cache, and ClearCache(true)
			// also removes disk files. All cookies are then removed and flushed, so the removal is
			// written to storage.
			var webview = new WebView(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
            webview.ClearCache(true);
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
        }
#pragma warning restore CS0618 // El tipo o el miembro están obsoletos

        public bool ExistsThumbnail(string uri) {
			bool result = false;
			try {
				using (var client = new WebClient()) {
					// NoCacheNoStore makes each check go to the network, so a cached copy cannot
					// make a missing file look present.
					client.CachePolicy =
	new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
					// Opening the stream is the whole test; the body is never read. Any error,
					// such as a missing file or a network failure, gives false.
					using (client.OpenRead(uri)) {
						result = true;
					}
				}
			} catch (Exception) {
				result = false;
			}
            return result;
		}

        public bool IsCompatibleWithPDF() {
            // PDF support requires API level 21 or higher.
            return (int)Build.VERSION.SdkInt >= 21 ? true : false;
        }

        public SellaNor.WebAPI.Basic.DTOs.InfoRequest.DTOVersionInfo GetVersion() {
			var VersionName = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageManager.GetPackageInfo(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageName, 0).VersionName;
			
			// Only the first two dot-separated parts are used; for example, version name 3.7.12
			// gives major 3 and minor 7. A name with fewer than two parts, or with non-numeric
			// parts, throws.
			var versionData = VersionName.Split('.');
			
            return new SellaNor.WebAPI.Basic.DTOs.InfoRequest.DTOVersionInfo(Convert.ToInt32(versionData[0]), Convert.ToInt32(versionData[1]));
		}

        public string GetCompleteVersion()
        {
            return Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageManager.GetPackageInfo(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageName, 0).VersionName;
        }

        public bool CheckSystemVersion(int major)
        {
            // The comparison is strictly greater than, and it uses the SDK level. On SDK 28,
            // CheckSystemVersion(28) is false and CheckSystemVersion(27) is true.
            return (int)Build.VERSION.SdkInt > major ? true : false;            
        }

        public void TrustInvalidCertificate(bool trust, string server = null)
        {
            if (trust) {
                Uri.TryCreate(server, UriKind.Absolute, out Uri trusted);
                // The callback is process-wide. It accepts certificates that have no policy
                // errors, and it accepts any certificate on a request whose host equals the
                // server's host. If server is null or not an absolute URI, trusted stays null and
                // only error-free certificates pass.
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None || trusted != null && (sender as HttpWebRequest)?.RequestUri.Host == trusted.Host;
            } else {
                // Null removes the custom callback, so default certificate validation applies
                // again.
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }
        /// <summary>
        /// Comprueba que los servicios de Google estan disponibles para poder utilizar el servicio de FCM
        /// </summary>
        /// <returns></returns>
        private bool IsPlayServicesAvailable()
        {
            // The check runs against the current activity, and any result other than Success makes
            // the method return false.
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
            if (resultCode != ConnectionResult.Success)
            {
                // Only errors the user can resolve are shown as a toast and logged; other failures
                // return false without notice.
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    ShowToast(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                    WriteLog("IsPlayServicesAvailable--Error: ResultCode = " + resultCode, CustomLogPriority.Debug);
                }


                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        public void DonateSearchInteraction(string searchText, string searchSuggestionText) { }
        public void RemoveSearchInteraction(string[] searchTexts) { }
        public void RemoveSearchInteraction(string searchText) { }
        public void DonateOpenDocumentInteraction(string id, string title, string documentType, string stringOpen) { }
        public Task AddToSiriSearchInteraction(string searchText, string searchSuggestionText) { return null; }
        public Task AddToSiriDocumentInteraction(string id, string title, string documentType, string stringOpen) { return null; }
        public bool IsCompatibleWithSiriShortcuts() { return false; }
    }
}
