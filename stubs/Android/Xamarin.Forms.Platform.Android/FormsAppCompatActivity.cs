// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a
// Forms application. LoadApplication makes the application current and puts its pages on the
// (headless) screen; the activity's start, restart and stop become the application's OnStart,
// OnResume and OnSleep; hardware back goes to the pages first, then to the activity.
using System;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        Platform platform;
        bool stopped;

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            platform = new Platform(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (stopped)
            {
                application?.SendResume();
            }
            else
            {
                application?.SendStart();
            }
            stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (platform != null && platform.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            platform?.Dispose();
            base.OnDestroy();
        }
    }
}
