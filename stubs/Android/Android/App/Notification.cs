// Stand-in for Android.App.Notification, NotificationChannel, NotificationManager and PendingIntent:
// posted notifications stay in the status bar until cancelled, after the app's process has ended too
// (the device keeps them in its storage); tapping one sends its PendingIntent, and an auto-cancel
// notification goes away.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Keeps posted notifications as JSON in a file in the user's home folder, keyed by id, so they
    /// outlive the process. Notify, Cancel and Tap each read that file, change it and write it back
    /// under one lock. A notification is flattened to its fields and its tap intent, and rebuilt
    /// from those when it is read or tapped.
    /// </summary>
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

        /// <summary>
        /// The request code and flags are ignored, so UpdateCurrent has no effect here.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);

        internal Intent Intent => intent;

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

            /// <summary>
            /// The channel id is not kept. On Android it names the channel the notification is
            /// posted to.
            /// </summary>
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
        /// <summary>
        /// Only the id is kept: the name and importance are dropped, and the light and vibration
        /// setters below do nothing.
        /// </summary>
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
        static readonly object statusBar = new object();
        readonly HashSet<string> channels = new HashSet<string>();

        /// <summary>Where the device keeps the status bar's notifications.</summary>
        static string StoreFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android_notifications");

        /// <summary>The notifications in the status bar, by id.</summary>
        public static IReadOnlyList<KeyValuePair<int, Notification>> Posted
        {
            get { lock (statusBar) return Read().Select(p => new KeyValuePair<int, Notification>(p.Key, p.Value.ToNotification())).ToList(); }
        }

        /// <summary>The user taps a notification: its intent is sent, and an auto-cancel one goes away.</summary>
        public static void Tap(int id)
        {
            Kept notification = null;
            Change(posted =>
            {
                if (posted.TryGetValue(id, out notification) && notification.AutoCancel)
                {
                    posted.Remove(id);
                }
            });
            notification?.ToNotification().ContentIntent?.Send();
        }

        public void CreateNotificationChannel(NotificationChannel channel) => channels.Add(channel.Id);

        /// <summary>
        /// Posts whatever the channel. On Android 8 and later, a notification whose channel was
        /// never created is not shown.
        /// </summary>
        public void Notify(int id, Notification notification) => Change(posted => posted[id] = Kept.Of(notification));

        public void Cancel(int id) => Change(posted => posted.Remove(id));

        static SortedDictionary<int, Kept> Read() =>
            File.Exists(StoreFile) ? JsonSerializer.Deserialize<SortedDictionary<int, Kept>>(File.ReadAllText(StoreFile)) : new SortedDictionary<int, Kept>();

        static void Change(Action<SortedDictionary<int, Kept>> change)
        {
            lock (statusBar)
            {
                var posted = Read();
                change(posted);
                File.WriteAllText(StoreFile, JsonSerializer.Serialize(posted));
            }
        }

        /// <summary>A notification as the device keeps it, with the intent its tap sends; extras hold booleans and strings.</summary>
        sealed record Kept(string Title, string Text, int Number, Dictionary<string, object> Extras, bool AutoCancel, bool Ongoing, int SmallIcon,
            string Action, string Data, string[] Categories, ActivityFlags Flags, string Component, Dictionary<string, object> IntentExtras)
        {
            public static Kept Of(Notification n)
            {
                var i = n.ContentIntent?.Intent;
                return new Kept(n.Title, n.Text, n.Number, Values(n.Extras), n.AutoCancel, n.Ongoing, n.SmallIcon,
                    i?.Action, i?.DataString, i?.Categories.ToArray(), i?.Flags ?? 0, i?.Component?.FullName, Values(i?.Extras));
            }

            public Notification ToNotification()
            {
                var intent = new Intent(Action, Data == null ? null : Android.Net.Uri.Parse(Data)) { Extras = Restore(IntentExtras) };
                intent.Component = ActivityThread.Components.FirstOrDefault(t => t.FullName == Component);
                foreach (var category in Categories ?? new string[0])
                {
                    intent.AddCategory(category);
                }
                return new Notification.Builder(null).SetContentTitle(Title).SetContentText(Text).SetNumber(Number).SetExtras(Restore(Extras))
                    .SetAutoCancel(AutoCancel).SetOngoing(Ongoing).SetSmallIcon(SmallIcon)
                    .SetContentIntent(Action == null && Component == null ? null : PendingIntent.GetActivity(null, 0, intent.SetFlags(Flags), 0)).Build();
            }

            static Dictionary<string, object> Values(Bundle bundle) => bundle?.KeySet().ToDictionary(k => k, k => bundle.GetString(k) ?? (object)bundle.GetBoolean(k));

            static Bundle Restore(Dictionary<string, object> values)
            {
                if (values == null)
                {
                    return null;
                }
                var bundle = new Bundle();
                foreach (var value in values)
                {
                    var json = (JsonElement)value.Value;
                    if (json.ValueKind == JsonValueKind.String)
                    {
                        bundle.PutString(value.Key, json.GetString());
                    }
                    else
                    {
                        bundle.PutBoolean(value.Key, json.GetBoolean());
                    }
                }
                return bundle;
            }
        }
    }
}
