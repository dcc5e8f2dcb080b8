// Stand-in for Android.OS.Build, BuildVersionCodes and Android.OS.Process: the device runs
// Android 9 (API 28); killing the app's own process ends it.
using System;
using Android.App;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        O = 26,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                ActivityThread.EndProcess("process killed");
            }
        }
    }
}
