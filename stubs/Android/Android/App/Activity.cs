// Stand-in for Android.App.Activity, Application, Service, IntentService and their attributes: the
// app's components. ActivityThread creates them and calls their lifecycle methods in Android's order.
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Theme { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public bool SupportsPictureInPicture { get; set; }

        public bool ResizeableActivity { get; set; }

        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool DirectBootAware { get; set; }

        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The process's application context, made when the process starts.</summary>
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        internal enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal State state;

        public Intent Intent { get; set; }

        public bool IsFinishing => state == State.Destroyed;

        /// <summary>
        /// This stub ignores the theme, while Android applies it to the activity.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
        }

        /// <summary>
        /// In this stub, pause and destroy run at once, while Android's finish only asks for them
        /// and the callbacks come later.
        /// </summary>
        public void Finish() => ActivityThread.Finish(this);

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void PerformCreate()
        {
            state = State.Created;
            OnCreate(null);
        }

        internal void PerformStart()
        {
            if (state == State.Stopped)
            {
                OnRestart();
            }
            state = State.Started;
            OnStart();
        }

        internal void PerformResume()
        {
            state = State.Resumed;
            OnResume();
            OnPostResume();
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformPause()
        {
            if (state == State.Resumed)
            {
                state = State.Paused;
                OnPause();
            }
        }

        internal void PerformStop()
        {
            PerformPause();
            if (state == State.Paused || state == State.Started || state == State.Created)
            {
                state = State.Stopped;
                OnStop();
            }
        }

        internal void PerformDestroy()
        {
            PerformStop();
            state = State.Destroyed;
            OnDestroy();
        }
    }

    public abstract class Service : Context
    {
        /// <summary>Handles a start request (Android's onStartCommand).</summary>
        internal abstract void Start(Intent intent);
    }

    public abstract class IntentService : Service
    {
        /// <summary>
        /// Android names the worker thread with this name, while here it is ignored.
        /// </summary>
        protected IntentService(string name)
        {
        }

        protected abstract void OnHandleIntent(Intent intent);

        /// <summary>
        /// In this stub, each intent gets its own pool task, so they may overlap, while Android
        /// handles them one at a time on one worker thread.
        /// </summary>
        internal override void Start(Intent intent) => Task.Run(() => OnHandleIntent(intent));
    }
}
