// Stand-in for Android.Net.Uri and Android.Net.Http.SslError.
namespace Android.Net
{
    public sealed class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// A null string is accepted here; Android throws.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Net.Http
{
    public class SslError
    {
    }
}
