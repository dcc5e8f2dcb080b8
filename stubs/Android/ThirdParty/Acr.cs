// Stand-in for the Android part of Acr.UserDialogs: UserDialogs.Init(activity). The dialogs, toasts
// and loading overlay stay in UserDialogs.Instance, which the device's screen shows and answers.
using Android.App;

namespace Acr.UserDialogs
{
    public static class UserDialogsAndroid
    {
        extension(UserDialogs)
        {
            public static void Init(Activity activity)
            {
            }
        }
    }
}
