/*
 * Receives FCM data messages, drops any whose id was already seen, shows the title and description
 * as a single system notification, and reports the id back to the backend as received. A static
 * circular buffer of ids and a pending-notification counter kept in AppSettings are shared across
 * messages; the counter drives the badge number, and CancelNotification resets it and removes the
 * notification.
 */
using System;

using Android.App;
using Android.Util;
using Firebase.Messaging;
using BelroFen.Droid.Platform;
using Android.Content;
using Android.Content.PM;
using static Android.OS.Build;
using System.Threading.Tasks;
using Xamarin.Forms;
using BelroFen.Controls;
using BelroFen.Services.Rest;
using Refit;
using BelroFen.Helpers;
using System.Net;
using BelroFen.Services.Settings;
using SMFramework.ViewModels;
using Android.OS;
using BelroFen.Platform;
using Autofac;
using SMFramework.Bootstrapping;
using SMFramework.Repositories;
using SMFramework.Database;

namespace BelroFen.Droid.Services
{
    /// <summary>
    /// Esta clase es el receptor de los mensajes de FCM
    /// </summary>
    [Service(DirectBootAware = true, Enabled = true, Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class SellaNorFirebaseMessagingService : FirebaseMessagingService
    {
        // Keys of the message's data payload; OnMessageReceived reads the id, title and
        // description entries.
        public const string Fecha = "fecha";
        public const string Descripcion = "descripcion";
        public const string Destinatario = "destinatario";
        public const string Estado = "estado";
        public const string CodigoError = "codigoError";
        public const string Severidad = "severidad";
        public const string Titulo = "titulo";
        public const string Id = "id";

        //Buffer circular con los identificadores de la notificaciones recibidas. No queremos que se muestre la misma notificación varias veces
        public static CircularBuffer<string> receivedNotifications = new CircularBuffer<string>(MAX_REMEMBERED_NOTIFICATIONS);

        public const string Bundle = "bundle";
        private INotificationApi _notificationApi;
        private static NotificationManager notificationManager;
        public SellaNorFirebaseMessagingService()
        {
        }

        // Recreates the API client on every message from the current server settings, so the
        // background acknowledgement in Received uses the endpoint configured at receipt time.
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                AndroidFeatures.WriteLogStatic($"FCM-Recibida notificación from={message.From}", CustomLogPriority.Info);

                var appSettings = new AppSettings();
                _notificationApi = RestService.For<INotificationApi>(ApiHelper.GetUrlApi(appSettings.Server, appSettings.Port, appSettings.ApiPath));

                string id = message.Data[Id];
                //Si esta recibida esa notificación, no la procesamos
                if (receivedNotifications.Contains(id))
                {
                    AndroidFeatures.WriteLogStatic($"FCM-Notificación repetida, no la procesamos. from={message.From}", CustomLogPriority.Info);
                    return;
                }

                // The id is recorded before the notification is shown, so a redelivery of the same
                // message is skipped even if displaying it failed.
                receivedNotifications.Enqueue(id);

                string body = message.Data[Descripcion];

                string title = message.Data[Titulo];

                var bundle = new Bundle();

                SendNotification(title, body);
                // The acknowledgement runs on the thread pool without being awaited; Received logs
                // its own failures, so the message is not retried here.
                Task.Run(() => { Received(id); });
                AndroidFeatures.WriteLogStatic($"FCM-Terminada de procesar notificación", CustomLogPriority.Info);
            }
            catch (Exception ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }



        #region Send notifications

        /// <summary>
        /// Envía una notificación alertando al cliente con un texto
        /// </summary>
        void SendNotification(string title, string message)
        {
            try
            {
                //Creamos un intent para lanzar cuando pulsen en la notificación
                var intent = PackageManager.GetLaunchIntentForPackage(PackageName);
                // SingleTop reuses the activity if it is already on top instead of stacking a new
                // copy.
                intent.AddFlags(ActivityFlags.IncludeStoppedPackages);
                intent.AddFlags(ActivityFlags.SingleTop);

                //Incrementamos en uno el número de notificaciones pendientes
                IAppSettings appSettings = new AppSettings();
                // E.g. with two unread messages the third raises the counter to 3; that value
                // becomes both the menu badge and the notification's number.
                appSettings.NumberOfPendingNotifs++;

                try
                {
                    // Failures updating the menu badge are ignored so the notification is still
                    // posted.
                    BaseMenuViewModel.NotificationsMenuOption.NumberOfNotifications = appSettings.NumberOfPendingNotifs;
                }
                catch (Exception) { }

                Bundle extras = new Bundle();
                extras.PutBoolean("Notificacion", true);
                // The flag goes both into the notification's extras and onto the launch intent;
                // the intent's copy is what reaches the launched activity. Request code 0 with
                // UpdateCurrent makes every message reuse one PendingIntent and overwrite its
                // extras.
                intent.PutExtra("Notificacion", true);

                //Lanzamos el intent con las extras 
                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent);
                // Kept in the static field so CancelNotification can reuse this manager.
                notificationManager = (NotificationManager)GetSystemService(NotificationService);

                // Android 8.0 (O) and later require a channel; creating one with an id that
                // already exists doesn't add a duplicate.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    NotificationChannel notificationChannel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "My Notifications", NotificationImportance.Max);

                    // Configure the notification channel.
                    notificationChannel.Description = "Channel description";
                    notificationChannel.EnableLights(true);
                    notificationChannel.LightColor = 1;
                    // Pattern in milliseconds: wait 0, vibrate 1000, pause 500, vibrate 1000.
                    notificationChannel.SetVibrationPattern(new long[] { 0, 1000, 500, 1000 });
                    notificationChannel.EnableVibration(true);
                    notificationManager.CreateNotificationChannel(notificationChannel);

                    Notification.Builder builder = new Notification.Builder(this, NOTIFICATION_CHANNEL_ID)
                     .SetSmallIcon(Resource.Drawable.inbox_icon)
                     .SetContentTitle(title)
                     .SetContentText(message)
                     .SetExtras(extras)
                     .SetNumber(appSettings.NumberOfPendingNotifs)
                     .SetContentIntent(pendingIntent)
                     .SetAutoCancel(true)
                     .SetOngoing(true);

                    // Fixed id 0 means each new message replaces the previous notification rather
                    // than adding another; SetOngoing keeps it from being swiped away, and
                    // AutoCancel removes it on tap.
                    notificationManager.Notify(0, builder.Build());
                }
                else
                {
                    Notification.Builder notificationBuilder =
                       new Notification.Builder(this)
                       .SetSmallIcon(Resource.Drawable.inbox_icon)
                       .SetContentTitle(title)
                       .SetContentText(message)
                       .SetExtras(extras)
                       .SetNumber(appSettings.NumberOfPendingNotifs)
                       .SetContentIntent(pendingIntent)
                       .SetAutoCancel(true)
                       .SetOngoing(true);

                    // Same notification without a channel for versions before O.
                    notificationManager.Notify(0, notificationBuilder.Build());
                }
            }
            catch (Exception ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }
        #endregion
        #region Recepción de notificaciones

       

        /// <summary>
        /// Marca la notificación en la web/backend como recibida
        /// </summary>
        /// <param name="id"></param>
        private async void Received(string id)
        {
            try
            {
                var appSettings = new AppSettings();
                // Uses the _notificationApi instance set by OnMessageReceived just before the task
                // started; Refit API errors, network errors and anything else are all only logged.
                await _notificationApi.Received(id, ApiHelper.GetTokenBearer());
            }
            catch (ApiException ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
            catch (WebException webEx)
            {
                AndroidFeatures.WriteLogExceptionStatic(webEx, CustomLogPriority.Error);
            }
            catch (Exception ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }
        #endregion
        #region Crear y cancelar notificaciones
       
        const string ACTION_DELETE_NOTIFICATION = "ACTION_DELETE_NOTIFICATION";
        // Capacity of the receivedNotifications buffer; C# lets the static initializer above use
        // this constant declared later.
        const int MAX_REMEMBERED_NOTIFICATIONS = 100;
        // Channel id shared by channel creation and the O-and-later builder in SendNotification.
        const string NOTIFICATION_CHANNEL_ID = "my_channel_id_01";
        #endregion

        /// <summary>
        /// Cancela todas las notificaciones recibidas
        /// </summary>
        public static void CancelNotification()
        {
            try
            {
                IAppSettings appSettings = new AppSettings();

                // Nothing is cancelled when the counter is already zero, even if a notification is
                // still shown; otherwise the counter resets and the single id-0 notification is
                // removed.
                if (appSettings.NumberOfPendingNotifs > 0)
                {
                    appSettings.NumberOfPendingNotifs = 0;
                    // When no message has arrived in this process, the manager is fetched from the
                    // application context instead.
                    if (notificationManager == null)
                        notificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
                    notificationManager.Cancel(0);
                }
            }
            catch (Exception ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
            }
        }
    }
}
