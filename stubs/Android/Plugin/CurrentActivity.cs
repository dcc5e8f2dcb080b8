// Stand-in for Plugin.CurrentActivity: the activity in the foreground, followed from the activity
// given to Init on through every activity that comes to the front.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
                ActivityThread.Resumed -= OnResumed;
                ActivityThread.Resumed += OnResumed;
            }

            void OnResumed(object sender, Activity activity) => Activity = activity;
        }
    }
}
