/*
 * Downloads files into the app's personal folder and opens them again for reading by name. Both
 * methods resolve the same folder, so a name passed to DownloadFile can later be opened with
 * GetFile.
 */
using BelroFen.Platform;
using System;
using System.IO;
using System.Net;

[assembly: Xamarin.Forms.Dependency(typeof(BelroFen.Droid.Platform.DownloadService))]

namespace BelroFen.Droid.Platform
{
    public class DownloadService : IDownloadService
    {
        #region IDownloadService implementation

        public bool DownloadFile(string url, string fileName)
        {
            bool result = false;

            string folder = GetPersonalPath();
            string filename = fileName;

            string localPath = Path.Combine(folder, filename);

            // Any existing file is deleted before downloading, so the old copy is gone even if the
            // download then fails.
            if (File.Exists(localPath))
            {
                File.Delete(localPath);
            }

            try
            {
                // Any download failure, such as a bad URL or a network error, becomes a false
                // result instead of an exception.
                new WebClient().DownloadFile(url, localPath);
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }
        public Stream GetFile(string fileName)
        {
            string folder = GetPersonalPath();
            string filename = fileName;

            // Opens the file read-only; a missing file throws FileNotFoundException. The caller
            // owns the returned stream and must dispose it.
            return new FileStream(Path.Combine(folder, filename), FileMode.Open, FileAccess.Read);
        }

        private string GetPersonalPath()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
        #endregion
    }
}
