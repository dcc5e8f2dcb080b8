/*
 * Decides whether the app should work offline by combining the device's network state with a
 * server reachability probe. FirstPartOfflineMode checks the device and the Wi-Fi-only setting.
 * The synchronous OffLineMode then reads a cached serverConnectivity flag, and it probes the
 * server only while that flag is true. Once the flag drops to false, a timer and network-change
 * events drive CouldHaveChangedConnectionAsync, which probes again and disarms the timer when the
 * server answers. OffLineModeAsync probes the server on every call and never updates the cached
 * flag, and all of this state is static and shared by every caller.
 */
using SellaNor.States;
using SellaNor.WebAPI.Basic.DTOs;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;
using BelroFen.Helpers;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using DependencyService = Xamarin.Forms.DependencyService;

namespace BelroFen.Managers
{
    //*** CUIDADO SE UTILIZA LA IMPLEMENTACIÓN DE TIMER DE SELLANOR  ***//
    public static class ConnectionManager
    {
        private static IAppSettings _iAppSettings = new AppSettings();
        /// <summary>
        /// Cached result of the last server probe. While it is false the synchronous check stops
        /// probing, so only the timer or a connectivity event can set it true again.
        /// </summary>
        private static bool serverConnectivity = true;
        /// <summary>
        /// Tracks whether a retry timer is pending, so OffLineMode does not rearm it on every call.
        /// </summary>
        private static bool timerOn = false;
        public static object locker = new object();
        private static Timer timer;
        /// <summary>
        /// Makes sure the connectivity event handler is attached only once, on the first offline
        /// check.
        /// </summary>
        private static bool firstTime = true;
        public static DTOWebInfo WebInfo;

        /// <summary>
        /// Blocks on the request through Result. Any exception yields a default DTO with scheme
        /// http and port 80 instead of being thrown.
        /// </summary>
        public static DTOWebInfo GetWebInfo(string server, string port, string apiPath)
        {
            var infoRequestApi = Refit.RestService.For<IInfoRequestApi>(ApiHelper.GetUrlApi(server, port, apiPath));
            try
            {
                var webInfo = infoRequestApi.GetWebInfo(ApiHelper.GetTokenBearer()).Result;
                return webInfo;
            }
            catch (System.Exception)
            {

                return new DTOWebInfo() { Scheme = "http", Port = "80" };
            }

        }

        /// <summary>
        /// Check if there is connection to the server.
        /// True  there is no connection.
        /// False there is connection.
        /// </summary>
        /// <returns></returns>
        public async static Task<bool> OffLineModeAsync()
        {
            var offline = FirstPartOfflineMode();

            if (!offline)
                offline = !(await CheckServerConnectionAsync());

            return offline;
        }

        public static bool OffLineMode()
        {

            var offline = FirstPartOfflineMode();

            if (!offline)
            {
                // Probes the server only while the last result was good. After a failure the
                // synchronous path returns offline at once and leaves recovery to the timer or to
                // network events.
                if (serverConnectivity)
                {
                    serverConnectivity = CheckServerConnection();
                }
                else
                {
                    if (!timerOn)
                    {
                        ArmTimer();
                    }
                }

                offline = !serverConnectivity;
            }

            return offline;
        }

        private static bool FirstPartOfflineMode()
        {
            if(firstTime)
            {
                CrossConnectivity.Current.ConnectivityTypeChanged += Current_ConnectivityTypeChanged;
                firstTime = false;
            }

            var offline = true;

            // Offline unless the device reports a connection. With OnlyWifi set, a connection that
            // does not include Wi-Fi still counts as offline.
            if (CrossConnectivity.Current.IsConnected)
            {
                if (_iAppSettings.OnlyWifi)
                {

                    if (CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi))
                    {
                        offline = false;
                    }
                    else
                    {
                        offline = true;
                    }
                }
                else
                {
                    offline = false;
                }
            }

            return offline;
        }

        private static void Current_ConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the probe finishes.
            CouldHaveChangedConnectionAsync();
        }


        private static void ArmTimer()
        {
            TimerCallback callback = new TimerCallback(Timer_Elapsed);
            // Disposes the previous timer first, so only one timer object is held at a time.
            if (timer != null) timer.Dispose();

            // Schedules the next reprobe 30000 ms (30 s) ahead. CouldHaveChangedConnectionAsync
            // arms it again each time the server is still unreachable.
            timer = new Timer(callback, "", 30000, 0);

            timerOn = true;
        }

        private static void DisarmTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
            }

            // Clearing timerOn lets the next synchronous check, run while the flag is false, arm a
            // new timer.
            timerOn = false;
        }

        private static void Timer_Elapsed(object state)
        {
            CouldHaveChangedConnectionAsync();
        }

        /// <summary>
        /// Runs from the timer and from network change events; with no token it leaves the flag
        /// untouched and stops the timer, so the next synchronous check rearms it.
        /// </summary>
        static async Task CouldHaveChangedConnectionAsync()
        {
            //Only checks while logged in
            if (!string.IsNullOrEmpty(ApiHelper.Token))
            {
                serverConnectivity = await CheckServerConnectionAsync();

                if (serverConnectivity)
                {
                    //Has regular connection, no need to continue timer
                    DisarmTimer();
                }
                else
                {
                    ArmTimer();
                }
            }
            else
            {
                DisarmTimer();
            }
        }

        private static async Task<bool> CheckServerConnectionAsync()
        {
            bool result = false;
            try
            {

                var loginApi = Refit.RestService.For<IAuthorizationApi>(ApiHelper.GetUrlApi(_iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath));
                // The request runs as its own task so it can race against the delay. On timeout it
                // keeps running, but its result is ignored.
                var taskGetExistsConnection = Task.Run(async () => await loginApi.GetExistsConnection((ApiHelper.GetTokenBearer())));
                // Six seconds here, against five seconds in the synchronous probe.
                var timeout = 6000;
                                    //We wait with a waiting limit 
                var task = await Task.WhenAny(taskGetExistsConnection, Task.Delay(timeout));
                //if the request doesn't finish in time, treat it as no connection
                if (task == taskGetExistsConnection)
                {
                    result = await taskGetExistsConnection;
                }
                else
                {
                    result = false;
                }
            }
            catch (System.Exception)
            {
                // Any exception from building the client or making the request counts as no
                // connection and is not logged on this path.
                result = false;
            }
            return result;
        }

        private static bool CheckServerConnection()
        {
            bool result = false;
            try
            {

                var loginApi = Refit.RestService.For<IAuthorizationApi>(ApiHelper.GetUrlApi(_iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath));
                var taskGetExistsConnection = Task.Run(async () => await loginApi.GetExistsConnection((ApiHelper.GetTokenBearer())));

                var timeout = 5000;
                                    //We wait with a waiting limit 

                var task = Task.WhenAny(taskGetExistsConnection, Task.Delay(timeout));
                // Blocks the calling thread for up to 5000 ms while waiting for whichever task
                // finishes first.
                task.Wait();


                //if the request doesn't finish in time, treat it as no connection
                if (task.Result == taskGetExistsConnection)
                {
                    result = taskGetExistsConnection.Result;
                }
                else
                {
                    result = false;
                }
            }
            catch (System.Exception e)
            {
                // Unlike the async probe, this path logs failures before returning false.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                result = false;
            }
            return result;
        }

    }
}
