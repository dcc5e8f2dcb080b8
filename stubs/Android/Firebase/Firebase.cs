// Stand-in for Firebase (FirebaseApp, FirebaseOptions, Iid, Messaging) and Google Play services'
// availability check, as the device's Play services run them: an initialised app gets an instance
// token if it has none, whose creation the app's instance-id service hears; the device keeps its topic
// subscriptions; a message sent to a subscribed topic starts the app's messaging service, which
// gets it off the main thread. Deleting the instance id drops the token and the subscriptions (a
// later subscription makes a new token). The token and the subscriptions stay on the device from
// one start of the app to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Firebase
{
    public sealed class FirebaseOptions
    {
        public string ApplicationId { get; private set; }

        public string ApiKey { get; private set; }

        public string GcmSenderId { get; private set; }

        public string DatabaseUrl { get; private set; }

        public string StorageBucket { get; private set; }

        public sealed class Builder
        {
            readonly FirebaseOptions options = new FirebaseOptions();

            public Builder SetApplicationId(string id) { options.ApplicationId = id; return this; }

            public Builder SetApiKey(string key) { options.ApiKey = key; return this; }

            public Builder SetGcmSenderId(string id) { options.GcmSenderId = id; return this; }

            public Builder SetDatabaseUrl(string url) { options.DatabaseUrl = url; return this; }

            public Builder SetStorageBucket(string bucket) { options.StorageBucket = bucket; return this; }

            public FirebaseOptions Build() => options;
        }
    }

    public sealed class FirebaseApp
    {
        static readonly List<FirebaseApp> apps = new List<FirebaseApp>();

        public static IList<FirebaseApp> GetApps(Context context)
        {
            lock (apps) return apps.ToList();
        }

        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
        {
            if (string.IsNullOrEmpty(options.ApplicationId))
            {
                throw new ArgumentException("ApplicationId must be set.");
            }
            var app = new FirebaseApp();
            lock (apps) apps.Add(app);
            if (Iid.FirebaseInstanceId.Instance.Token == null)
            {
                Iid.FirebaseInstanceId.Instance.Refresh();
            }
            return app;
        }
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>Where the device keeps the token (first line) and the topics (the others).</summary>
        internal static string StoreFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".firebase_instance");

        public string Token
        {
            get { return File.Exists(StoreFile) ? File.ReadLines(StoreFile).First() : null; }
            private set { Messaging.FirebaseMessaging.Instance.Save(value, new string[0]); }
        }

        public string GetToken(string authorizedEntity, string scope)
        {
            if (FirebaseApp.GetApps(null).Count == 0)
            {
                throw new InvalidOperationException("Default FirebaseApp is not initialized in this process.");
            }
            return Token;
        }

        public void DeleteInstanceId() => File.Delete(StoreFile);

        /// <summary>Issues a new token and tells the app's instance-id service.</summary>
        internal void Refresh()
        {
            Token = Guid.NewGuid().ToString("N");
            ActivityThread.StartService(new Intent("com.google.firebase.INSTANCE_ID_EVENT"));
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }

        internal override void Start(Intent intent) => Task.Run(() => OnTokenRefresh());
    }
}

namespace Firebase.Messaging
{
    public sealed class RemoteMessage
    {
        internal RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }
    }

    public sealed class FirebaseMessaging
    {
        const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The topics this device is subscribed to.</summary>
        public IReadOnlyList<string> Topics
        {
            get { lock (this) return File.Exists(Iid.FirebaseInstanceId.StoreFile) ? File.ReadLines(Iid.FirebaseInstanceId.StoreFile).Skip(1).ToList() : new List<string>(); }
        }

        public void SubscribeToTopic(string topic)
        {
            if (FirebaseApp.GetApps(null).Count == 0)
            {
                throw new InvalidOperationException("Default FirebaseApp is not initialized in this process.");
            }
            // A deleted instance id is made anew when it is needed.
            if (Iid.FirebaseInstanceId.Instance.Token == null)
            {
                Iid.FirebaseInstanceId.Instance.Refresh();
            }
            lock (this) Save(Iid.FirebaseInstanceId.Instance.Token, Topics.Union(new[] { topic.StartsWith("/topics/") ? topic.Substring(8) : topic }).OrderBy(t => t));
        }

        internal void Save(string token, IEnumerable<string> topics)
        {
            lock (this) File.WriteAllLines(Iid.FirebaseInstanceId.StoreFile, new[] { token }.Concat(topics));
        }

        /// <summary>
        /// A message sent to a topic reaches this device if it is subscribed to that topic: the
        /// app's messaging service gets it. Returns whether it was delivered.
        /// </summary>
        public static bool Send(string topic, IDictionary<string, string> data)
        {
            if (!Instance.Topics.Contains(topic))
            {
                return false;
            }
            var intent = new Intent(MessagingEvent).PutExtra("from", "/topics/" + topic);
            foreach (var pair in data)
            {
                intent.PutExtra(pair.Key, pair.Value);
            }
            ActivityThread.StartService(intent);
            return true;
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        internal override void Start(Intent intent)
        {
            var extras = intent.Extras;
            var data = extras.KeySet().Where(k => k != "from").ToDictionary(k => k, k => extras.GetString(k));
            Task.Run(() => OnMessageReceived(new RemoteMessage(extras.GetString("from"), data)));
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>The device has Play services.</summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => "Google Play services error " + errorCode;
    }
}
