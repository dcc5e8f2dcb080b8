// Stand-in for the Android system's side of the app's process (ActivityThread and the activity
// manager): it starts activities and services as Android does, by the class an intent names or by
// the components' intent filters; it calls each activity's lifecycle on the main looper in Android's
// order (launch modes, new intents, background and back); it keeps the permissions the user granted
// and asks for the others; and it ends the process when it is killed or its last activity finishes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public static class ActivityThread
    {
        static readonly List<Activity> activities = new List<Activity>();
        static readonly string grantsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android_permissions");
        static HashSet<string> granted;
        static IReadOnlyList<Type> components;

        /// <summary>Raised when the process ends, with the reason.</summary>
        public static event EventHandler<string> Ended;

        /// <summary>Raised when an activity comes to the foreground.</summary>
        public static event EventHandler<Activity> Resumed;

        /// <summary>The activity on top, or null when none is running.</summary>
        public static Activity Current => activities.LastOrDefault();

        /// <summary>Whether the user left the app (home) while its activities still run.</summary>
        public static bool InBackground { get; private set; }

        /// <summary>Starts an activity, as the launcher, a link or a notification does; it runs on the main looper.</summary>
        public static void StartActivity(Intent intent)
        {
            Application.Context = Application.Context ?? new Application();
            Looper.MainLooper.Post(() => Deliver(intent));
        }

        /// <summary>Starts a service, which handles the intent off the main thread.</summary>
        public static void StartService(Intent intent)
        {
            var type = intent.Component ?? Resolve(intent, typeof(Service));
            if (type == null)
            {
                Console.Error.WriteLine("W/ActivityManager: Unable to start service Intent { act=" + intent.Action + " }: not found");
                return;
            }
            Looper.MainLooper.Post(() => ((Service)Activator.CreateInstance(type)).Start(intent));
        }

        /// <summary>The process ends: its activities are gone with it, without any more callbacks.</summary>
        internal static void EndProcess(string reason)
        {
            activities.Clear();
            InBackground = false;
            Looper.MainLooper.EndProcess();
            Ended?.Invoke(null, reason);
        }

        internal static void Finish(Activity activity)
        {
            if (!activities.Remove(activity))
            {
                return;
            }
            var next = Current;
            activity.PerformPause();
            if (next != null && !InBackground)
            {
                BringToFront(next);
            }
            activity.PerformDestroy();
            if (next == null)
            {
                // Later work, such as an activity this one started, may still bring one up.
                Looper.MainLooper.Post(() =>
                {
                    if (Current == null)
                    {
                        Ended?.Invoke(null, "the app closed its last activity");
                    }
                });
            }
        }

        static void Deliver(Intent intent)
        {
            var type = intent.Component ?? Resolve(intent, typeof(Activity));
            if (type == null)
            {
                if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryHome))
                {
                    Current?.PerformStop();
                    InBackground = true;
                    return;
                }
                Console.Error.WriteLine("E/ActivityManager: No Activity found to handle Intent { act=" + intent.Action + " dat=" + intent.DataString + " }");
                return;
            }
            var top = Current;
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            var existing = activities.LastOrDefault(a => a.GetType() == type);
            bool reuse = existing != null && (mode == LaunchMode.SingleInstance || mode == LaunchMode.SingleTask
                || intent.Flags.HasFlag(ActivityFlags.ClearTop)
                || (existing == top && (mode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop))));
            Activity activity;
            if (reuse)
            {
                // The activities above it are finished; it gets the intent as a new one.
                foreach (var above in activities.Skip(activities.IndexOf(existing) + 1).Reverse().ToList())
                {
                    activities.Remove(above);
                    above.PerformDestroy();
                }
                activity = existing;
                activity.PerformPause();
                activity.PerformNewIntent(intent);
            }
            else
            {
                top?.PerformPause();
                activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                activities.Add(activity);
                activity.PerformCreate();
                if (activity.IsFinishing)
                {
                    return;
                }
            }
            InBackground = false;
            BringToFront(activity);
            if (top != null && top != activity && activities.Contains(top))
            {
                top.PerformStop();
            }
        }

        static void BringToFront(Activity activity)
        {
            if (activity.state != Activity.State.Paused && activity.state != Activity.State.Resumed)
            {
                activity.PerformStart();
            }
            if (activity.state != Activity.State.Resumed)
            {
                activity.PerformResume();
                Resumed?.Invoke(null, activity);
            }
        }

        /// <summary>The component of the app (an activity or a service) that the intent is for.</summary>
        internal static Type Resolve(Intent intent, Type kind)
        {
            var types = Components.Where(t => kind.IsAssignableFrom(t) && !t.IsAbstract);
            foreach (var type in types)
            {
                if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryLauncher))
                {
                    if (type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    {
                        return type;
                    }
                }
                else if (type.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent, kind == typeof(Activity))))
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>The classes of the installed package: the app's assemblies in its folder.</summary>
        internal static IReadOnlyList<Type> Components
        {
            get
            {
                if (components == null)
                {
                    var own = typeof(Activity).Assembly.GetName().Name;
                    components = Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Select(Load)
                        .Where(a => a != null && a.GetReferencedAssemblies().Any(r => r.Name == own))
                        .SelectMany(a => a.GetTypes()).ToList();
                }
                return components;
            }
        }

        static Assembly Load(string path)
        {
            try
            {
                return Assembly.LoadFrom(path);
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }

        static bool Matches(IntentFilterAttribute filter, Intent intent, bool activity)
        {
            var categories = filter.Categories ?? new string[0];
            if (!filter.Actions.Contains(intent.Action) || !intent.Categories.All(categories.Contains)
                || (activity && !categories.Contains(Intent.CategoryDefault)))
            {
                return false;
            }
            if (filter.DataScheme == null || intent.Data == null)
            {
                return filter.DataScheme == null && intent.Data == null;
            }
            var uri = new System.Uri(intent.DataString);
            return uri.Scheme == filter.DataScheme && (filter.DataHost == null || uri.Host == filter.DataHost)
                && (filter.DataPath == null || uri.AbsolutePath == filter.DataPath);
        }

        internal static Permission CheckPermission(string permission) => Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        static HashSet<string> Granted => granted = granted ?? new HashSet<string>(File.Exists(grantsFile) ? File.ReadAllLines(grantsFile) : new string[0]);

        /// <summary>
        /// Asks the user for each permission the manifest declares and the app doesn't hold yet, one
        /// dialog at a time; the others are denied. The results go to the activity afterwards.
        /// </summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            void Ask(int i)
            {
                for (; i < permissions.Length; i++)
                {
                    results[i] = CheckPermission(permissions[i]);
                    if (results[i] == Permission.Denied && PackageManager.Instance.Declares(permissions[i]))
                    {
                        int index = i;
                        new AlertDialog("Allow the app to use " + permissions[i] + "?", null, new[] { "Deny", "Allow" }, (button, text) =>
                        {
                            if (button == "Allow")
                            {
                                Granted.Add(permissions[index]);
                                File.WriteAllLines(grantsFile, Granted);
                                results[index] = Permission.Granted;
                            }
                            Ask(index + 1);
                        }).Show();
                        return;
                    }
                }
                Looper.MainLooper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
            }
            Ask(0);
        }
    }
}
