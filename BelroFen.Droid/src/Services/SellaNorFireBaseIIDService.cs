/*
 * Reacts to Firebase token refreshes by starting RegistrationIntentService to redo the API-driven
 * Firebase setup and topic subscriptions, then logs the new token and passes it to
 * SendRegistrationToServer.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebase.Iid;
using BelroFen.Droid.Platform;
using BelroFen.Platform;

namespace BelroFen.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class SellaNorFireBaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "SellaNorFireBaseIIDService";
        public override void OnTokenRefresh()
        {
            var intent = new Intent(this, typeof(RegistrationIntentService));
            // StartService only queues the intent, so registration runs later on the service's
            // worker thread while this method continues.
            StartService(intent);
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            AndroidFeatures.WriteLogStatic($"FCM -Refreshed token: {refreshedToken}", CustomLogPriority.Info);
            SendRegistrationToServer(refreshedToken);
        }
        void SendRegistrationToServer(string token)
        {
        }
    }
}
