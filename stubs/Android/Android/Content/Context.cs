// Stand-in for Android.Content.Context: the app's window on the system. Activities, services and
// the application are contexts; the system part they reach (activities, services, permissions,
// notifications) is ActivityThread's.
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public partial class Context
    {
        public const string NotificationService = "notification";

        public Context ApplicationContext => Application.Context;

        public ApplicationInfo ApplicationInfo => new ApplicationInfo();

        public AssetManager Assets => new AssetManager();

        public Java.IO.File CacheDir => new Java.IO.File(Path.Combine(Path.GetTempPath(), PackageName, "cache"));

        public PackageManager PackageManager => PackageManager.Instance;

        public string PackageName => PackageManager.Instance.Package;

        public Permission CheckSelfPermission(string permission) => ActivityThread.CheckPermission(permission);

        public void StartActivity(Intent intent) => ActivityThread.StartActivity(intent);

        public void StartService(Intent intent) => ActivityThread.StartService(intent);

        public object GetSystemService(string name) => name == NotificationService ? NotificationManager.Instance : null;
    }
}
