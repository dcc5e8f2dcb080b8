/*
 * Keeps the Firebase client settings in one static field and uses them to set up the default
 * Firebase app, fetch a messaging token and delete the instance identity. InitializeApp must run
 * first, because GetToken reads the sender id from the settings that InitializeApp stores.
 */
using System;
using Firebase;
using BelroFen.Droid.Platform;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;

namespace BelroFen.Droid.Managers
{
    public static class FirebaseManager
    {
        /// <summary>
        /// InitializeApp replaces this object, and GetToken reads SenderId from it.
        /// </summary>
        static DTOFCMClient fcmInfo = new DTOFCMClient();

        public static void InitializeApp(DTOFCMClient fcmInfo)
        {
            FirebaseManager.fcmInfo = fcmInfo;
            // An app is built and registered only when none exists for the application context.
            // Later calls replace the stored settings, but the app keeps its first options.
            if (FirebaseApp.GetApps(Android.App.Application.Context).Count == 0)
            {
                var options = new FirebaseOptions.Builder()
                               .SetApplicationId(fcmInfo.FirebaseAppId)
    			    .SetApiKey(fcmInfo.FirebaseApiKey)
                    .SetGcmSenderId(fcmInfo.SenderId)
                    .SetDatabaseUrl(fcmInfo.FirebaseDatabaseUrl)
                    .SetStorageBucket(fcmInfo.FirebaseStorageBucket)
                               .Build();

                FirebaseApp.InitializeApp(Android.App.Application.Context, options);
            }

            AndroidFeatures.WriteLogStatic("DESPUES DE INICIALIZE Hay " + FirebaseApp.GetApps(Android.App.Application.Context).Count + " aplicaciones de firebase", BelroFen.Platform.CustomLogPriority.Debug);
        }

        public static void Unregister()
        {
            // Failures while deleting the identity are logged and not thrown, so the background
            // unsubscribe task just carries on.
            try
            {
                Firebase.Iid.FirebaseInstanceId.Instance.DeleteInstanceId();
            }
            catch (Exception ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, BelroFen.Platform.CustomLogPriority.Error);
            }
        }

        public static string GetToken()
        {
            // Requests a token scoped to the stored sender id, using the FCM scope.
            return Firebase.Iid.FirebaseInstanceId.Instance.GetToken(fcmInfo.SenderId, "FCM");
        }

        public static string GetTokenAUX(string senderID)
        {
            return "";
        }
    }
}
