// Stand-in for Android.Util.Log and Android.Icu.Text.SimpleDateFormat: logcat is the standard error
// stream here; a date format's fields (yyyy, MM, dd, HH, mm, ss) read the date in the device's zone.
using System;
using System.Globalization;

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
    }

    public static class Log
    {
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            Console.Error.WriteLine("{0}/{1}: {2}", "VDIWEA"[(int)priority - 2], tag, msg);
            return msg.Length;
        }
    }
}

namespace Android.Icu.Text
{
    public class SimpleDateFormat
    {
        readonly string pattern;

        public SimpleDateFormat(string pattern)
        {
            this.pattern = pattern;
        }

        /// <summary>The digits are always Latin here, whatever the locale.</summary>
        public SimpleDateFormat(string pattern, Java.Util.Locale locale) : this(pattern)
        {
        }

        public string Format(Java.Util.Date date) =>
            DateTimeOffset.FromUnixTimeMilliseconds(date.Time).LocalDateTime.ToString(pattern, CultureInfo.InvariantCulture);
    }
}
