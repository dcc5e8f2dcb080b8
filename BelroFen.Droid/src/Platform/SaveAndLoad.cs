/*
 * Saves and loads text files in the app's personal folder, and reads text from a stream it is
 * given. The load methods catch every failure and return an empty string, so a caller cannot tell
 * a missing file from an empty one.
 */
using System;
using System.IO;
using BelroFen.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(BelroFen.Droid.Platform.SaveAndLoad))]

namespace BelroFen.Droid.Platform
{
    class SaveAndLoad : ISaveAndLoad
    {
        public void SaveText(string filename, string text)
        {
            var personalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(personalPath, filename);
            // Creates the file or overwrites an existing one; errors are not caught here.
            System.IO.File.WriteAllText(filePath, text);
        }

        public string LoadText(string filename)
        {
            var personalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filePath = Path.Combine(personalPath, filename);

            try
            {
                // A missing or unreadable file falls through to the catch and returns an empty
                // string.
                return System.IO.File.ReadAllText(filePath);
            }
            catch
            {
                return "";
            }
        }

        public string LoadTextFromResource(Stream resource)
        {
            try
            {
                // Fetch the input, read the data
                string responseString = "";
                // Disposing the reader also closes the stream that was passed in, so the caller
                // cannot reuse it afterwards.
                using (var reader = new StreamReader(resource))
                {
                    responseString = reader.ReadToEnd();
                }

                return responseString;
            }
            catch
            {
                return "";
            }
        }
    }
}
