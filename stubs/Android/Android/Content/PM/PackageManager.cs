// Stand-in for Android.Content.PM (PackageManager, PackageInfo, ApplicationInfo, Permission,
// LaunchMode, ConfigChanges): the installed package as its AndroidManifest.xml declares it (name,
// version, permissions), and its launcher activity.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    [Flags]
    public enum ApplicationInfoFlags
    {
        Debuggable = 0x2,
    }

    public class ApplicationInfo
    {
        /// <summary>A release build: not debuggable.</summary>
        public ApplicationInfoFlags Flags => 0;
    }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly Lazy<PackageManager> instance = new Lazy<PackageManager>(() => new PackageManager());
        readonly XDocument manifest;

        PackageManager()
        {
            manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
        }

        internal static PackageManager Instance => instance.Value;

        internal string Package => (string)manifest.Root.Attribute("package");

        /// <summary>Whether the manifest asks for the permission; others are denied without asking.</summary>
        internal bool Declares(string permission) =>
            manifest.Root.Elements("uses-permission").Any(e => (string)e.Attribute(android + "name") == permission);

        /// <summary>
        /// Both arguments are ignored: any name gives this app's manifest version, where Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = (string)manifest.Root.Attribute(android + "versionName") };
        }

        /// <summary>
        /// The package name is ignored.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            intent.Component = ActivityThread.Resolve(intent, typeof(Activity));
            return intent;
        }
    }
}
