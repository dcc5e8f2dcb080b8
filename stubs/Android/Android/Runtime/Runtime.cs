// Stand-in for Android.Runtime (AndroidEnvironment, RaiseThrowableEventArgs, GeneratedEnumAttribute,
// JNIEnv, JValue) and Android.Manifest.Permission. There is no Java VM here: no Java exception is
// ever raised, and a static Java method called through JNI does nothing.
using System;

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public struct JValue
    {
        public JValue(bool value)
        {
        }
    }

    public static class JNIEnv
    {
        public static IntPtr FindClass(Type type) => IntPtr.Zero;

        public static IntPtr GetStaticMethodID(IntPtr jclass, string name, string sig) => IntPtr.Zero;

        public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
