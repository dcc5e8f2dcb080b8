/*
 * Stores picture bytes as files in the app's personal folder, each named by a string or by an id's
 * decimal text, so SavePictureToDiskAsync(url, 42) writes the file "42" that
 * GetPictureFromDisk(42) reads back. One HttpClient serves every instance.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using SMFramework.Interfaces;

namespace SMFramework.Droid
{
    /// <summary>
    /// Pictures are files in the app's personal folder, named by their name or id.
    /// </summary>
    public class Picture : IPicture
    {
        private static readonly HttpClient Http = new HttpClient();

        private static string PathOf(string fileName)
        {
            // The Create option makes the personal folder if it is missing, so a first save does
            // not fail on it.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), fileName);
        }

        public byte[] GetPictureFromDisk(long imageId)
        {
            return File.ReadAllBytes(PathOf(imageId.ToString()));
        }

        public Task<byte[]> GetPictureFromDiskAsync(string fileName)
        {
            string path = PathOf(fileName);
            // A missing file gives null instead of an exception; the read runs at once and comes
            // back as a completed task.
            return Task.FromResult(File.Exists(path) ? File.ReadAllBytes(path) : null);
        }

        public void SavePictureToDisk(string fileName, byte[] image)
        {
            File.WriteAllBytes(PathOf(fileName), image);
        }

        public async Task SavePictureToDiskAsync(string url, long imageId)
        {
            byte[] image = await Http.GetByteArrayAsync(url);
            SavePictureToDisk(imageId.ToString(), image);
        }
    }
}
