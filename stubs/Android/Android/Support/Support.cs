// Stand-in for the Android Support v4 library (ActivityCompat, ContextCompat, FragmentTransaction):
// runtime permissions go to the system, which asks the user.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            ActivityThread.RequestPermissions(activity, permissions, requestCode);
    }

    public class FragmentTransaction
    {
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}
