/*
 * Registers the device for push messages on a background IntentService: it fetches Firebase
 * settings and the user's client ids from the REST API, initialises Firebase with those settings,
 * then subscribes to one topic for the user and one per client. State lives in static fields
 * shared with the static Subscribe, so Subscribe only sees the topic, client list and settings
 * left by the constructor and a previous OnHandleIntent.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;
using System;
using System.Collections.Generic;
using BelroFen.Services.Rest;
using BelroFen.Helpers;
using BelroFen.Services.Settings;
using Refit;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;
using BelroFen.Droid.Platform;
using BelroFen.Platform;
using Autofac;
using SMFramework.Bootstrapping;
using SMFramework.Repositories;
using SMFramework.Database;
using BelroFen.Droid.Managers;

namespace BelroFen.Droid.Services
{
    [Service]
    public class RegistrationIntentService : IntentService
    {

        public static string userTopic;
        public static List<int> Clients;
        /// <summary>
        /// Guards the initialise-then-subscribe sequence in OnHandleIntent; being public and
        /// static, any code can take the same lock.
        /// </summary>
        public static object locker = new object();

        private IClientApi _clientApi;
        private static IAppSettings appSettings;
        private readonly IClientsRepository _clientsRepository;
        public RegistrationIntentService() : base("RegistrationIntentService")
        {
            // The Autofac container in Bootstrapper must already be built when Android
            // instantiates this service, or resolving the database fails.
            var database = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
            _clientsRepository = new ClientsRepository(database);
            appSettings = new AppSettings();
            _clientApi = RestService.For<IClientApi>(ApiHelper.GetUrlApi(appSettings.Server, appSettings.Port, appSettings.ApiPath));
        }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                var infoRequestService = RestService.For<IInfoRequestApi>(ApiHelper.GetUrlApi(appSettings.Server, appSettings.Port, appSettings.ApiPath));
                // GetResult blocks the IntentService worker thread, not the UI thread; if this
                // call fails, the outer catch logs it and nothing is initialised or subscribed.
                DTOFCMClient fcmInfo = infoRequestService.GetFCMInfo(ApiHelper.GetTokenBearer()).GetAwaiter().GetResult();

                //Registramos todos los clientes
                try
                {
                    Clients = _clientApi.GetTokenClients(ApiHelper.GetTokenBearer()).GetAwaiter().GetResult();
                    // Stored as a comma-separated list, e.g. ids 3 and 7 become "3,7"; if the
                    // fetch fails, Clients keeps whatever a previous run left.
                    appSettings.Clients = string.Join(",", Clients.ToArray());
                    AndroidFeatures.WriteLogStatic(appSettings.Clients, CustomLogPriority.Info);
                }
                catch (Exception ex)
                {
                    AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
                }

                // E.g. user 42 gives "/topics/u42"; the user topic is set even when the client
                // fetch failed.
                userTopic = $"/topics/u{Helpers.Settings.User}";

                lock (locker)
                {

                    FirebaseManager.InitializeApp(fcmInfo);
                    Subscribe();
                }
            }
            catch (Exception ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }

        public static void Subscribe()
        {
            //Nos subscribimos al topic de este user
            try
            {
                FirebaseMessaging.Instance.SubscribeToTopic(userTopic);
                appSettings.UnregisteredFromNotifications = false;
            }
            catch (Exception ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }

            //Nos subscribimos al topic de cada una de sus clientes
            if (Clients != null)
            {
                foreach (var client in Clients)
                {
                    try
                    {
                        // Client 7 yields "/topics/c7"; each subscription has its own try, so one
                        // failure doesn't stop the rest.
                        string clientTopic = $"/topics/c{client}";
                        FirebaseMessaging.Instance.SubscribeToTopic(clientTopic);
                        appSettings.UnregisteredFromNotifications = false;
                    }
                    catch (Exception ex)
                    {
                        AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
                    }
                }
            }
            else
            {
                AndroidFeatures.WriteLogStatic("No hay clientes al momento del registro", CustomLogPriority.Info);
            }
        }
    }
}
