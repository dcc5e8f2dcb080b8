/*
 * Formats a byte count as a readable size, and builds label text with a bold title followed by a
 * plain description.
 */
using Xamarin.Forms;

namespace BelroFen.Helpers
{
    public static class FormatHelper
    {
        public static string FormatBytesSize(int bytes)
        {
            string[] Suffix = {"B", "KB", "MB", "GB", "TB"};
            double dblBytes = bytes;
            int i = 0;
            // Divides by 1024 until the value is below 1024 or reaches TB: 1536 gives "1.5 KB" and
            // 500 gives "500 B". Negative input stays in bytes.
            while (dblBytes >= 1024 && i < Suffix.Length - 1)
            {
                dblBytes /= 1024;
                i ++;
            }
            return string.Format("{0:0.##} {1}", dblBytes, Suffix[i]);
        }

        /// <summary>
        /// Formatear un título y descripción en un label
        /// </summary>
        /// <param name="title"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public static FormattedString FormatTitleDescriptionLabel(string title, string desc)
        {
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span() { Text = title, FontAttributes = FontAttributes.Bold });
            // A space is added before the description so it does not run into the title.
            formattedString.Spans.Add(new Span() { Text = " " + desc });

            return formattedString;
        }
    }
}
