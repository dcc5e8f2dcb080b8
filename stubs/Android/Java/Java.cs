// Stand-in for Java.IO.File, Java.Util.Date and Java.Util.Locale.
namespace Java.IO
{
    public class File
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public override string ToString() => path;
    }
}

namespace Java.Util
{
    public class Date
    {
        public Date(long time)
        {
            Time = time;
        }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; }
    }

    public class Locale
    {
        /// <summary>
        /// Has no language or country in this stub, unlike Java's US locale.
        /// </summary>
        public static readonly Locale Us = new Locale();
    }
}
