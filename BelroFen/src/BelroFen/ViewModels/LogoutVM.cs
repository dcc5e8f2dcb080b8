/*
 * Logs the user out as soon as the view model is constructed: stored session data is wiped and, on
 * Android, the platform is asked to close the app. DeleteAllData removes the API token, ends the
 * OAuth session when that setting is on, clears the cached version, stops push and local
 * notifications, and then has each manager delete its local records. One try block wraps all these
 * steps, so the first exception is logged and the steps after it are skipped.
 */
using System;
using System.Net.Http;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Platform;
using SMFramework.ViewModels;
using Xamarin.Forms;
using BelroFen.Services.Settings;

namespace BelroFen.ViewModels
{
    public class LogoutVM : BaseViewModel
    {
        public LogoutVM()
        {
            try
            {
                DeleteAllData();

                // Only Android closes the app; on other platforms the constructor does nothing
                // beyond deleting the data.
                if (Device.RuntimePlatform == "Android")
                    DependencyService.Get<IPlatformFeatures>().CloseApp();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
            }
        }

        public static void DeleteAllData()
        {
            try
            {
                ApiHelper.DeleteToken();
                // OAuthLogout only posts its request to the main thread and returns, so the
                // deletions below run before the end-session call completes.
                if (new AppSettings().OAuthEnabled)
                    OAuthLogout();

                // Clearing the cached version forces it to be read again on the next session.
                VersionManager.ActualVersion = null;
                DependencyService.Get<IPlatformFeatures>().PushUnsubscribe();
                DependencyService.Get<IPlatformFeatures>().DeleteNotifications();

                var notificationManager = new NotificationManager();
                notificationManager.DeleteNotifications();

                var hierarchyManager = new HierarchyManager();
                hierarchyManager.DeleteRecords();

                var signalManager = new SignalManager();
                signalManager.DeleteRecords();

                var realTimeManager = new RealTimeManager();
                realTimeManager.DeleteRecords();

                var documentManager = new DocumentManager();
                documentManager.DeleteRecords();

                var dashboardManager = new DashboardManager27();
                dashboardManager.DeleteRecords();

                var alarmManager = new AlarmManager();
                alarmManager.DeleteRecords();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
            }
        }

        static void OAuthLogout()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var settings = new AppSettings();
                    var oauthServer = settings.OAuthServer;
                    var client = new HttpClient { BaseAddress = new Uri(oauthServer) };
                    // The end-session path is resolved against the OAuth server base address, with
                    // the stored id token passed as the id_token_hint query value; only thrown
                    // exceptions reach the log.
                    var result = await client.GetAsync(OAuthHelper.EndSessionUrlPath + "?id_token_hint=" + settings.IdToken);
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
                }
            });
        }
    }
}
