// Stand-in for Android.App.Notification, NotificationChannel, NotificationManager and PendingIntent:
// posted notifications stay in the status bar until cancelled; tapping one sends its PendingIntent,
// and an auto-cancel notification goes away.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
        Max = 5,
    }

    [System.Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
    }

    public sealed class PendingIntent
    {
        readonly Intent intent;

        PendingIntent(Intent intent)
        {
            this.intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);

        public void Send() => ActivityThread.StartActivity(intent);
    }

    public class Notification
    {
        public string Title { get; private set; }

        public string Text { get; private set; }

        public int Number { get; private set; }

        public Bundle Extras { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        public bool AutoCancel { get; private set; }

        public bool Ongoing { get; private set; }

        public int SmallIcon { get; private set; }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }

            public Builder SetContentText(string text) { notification.Text = text; return this; }

            public Builder SetExtras(Bundle extras) { notification.Extras = extras; return this; }

            public Builder SetNumber(int number) { notification.Number = number; return this; }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }

            public Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }

            public Notification Build() => notification;
        }
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }

        public string Description { get; set; }

        public int LightColor { get; set; }

        public void EnableLights(bool lights)
        {
        }

        public void EnableVibration(bool vibration)
        {
        }

        public void SetVibrationPattern(long[] pattern)
        {
        }
    }

    public class NotificationManager
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        static readonly SortedDictionary<int, Notification> posted = new SortedDictionary<int, Notification>();
        readonly HashSet<string> channels = new HashSet<string>();

        /// <summary>The notifications in the status bar, by id.</summary>
        public static IReadOnlyList<KeyValuePair<int, Notification>> Posted
        {
            get { lock (posted) return posted.ToList(); }
        }

        /// <summary>The user taps a notification: its intent is sent, and an auto-cancel one goes away.</summary>
        public static void Tap(int id)
        {
            Notification notification;
            lock (posted)
            {
                if (!posted.TryGetValue(id, out notification))
                {
                    return;
                }
                if (notification.AutoCancel)
                {
                    posted.Remove(id);
                }
            }
            notification.ContentIntent?.Send();
        }

        public void CreateNotificationChannel(NotificationChannel channel) => channels.Add(channel.Id);

        public void Notify(int id, Notification notification)
        {
            lock (posted) posted[id] = notification;
        }

        public void Cancel(int id)
        {
            lock (posted) posted.Remove(id);
        }
    }
}
