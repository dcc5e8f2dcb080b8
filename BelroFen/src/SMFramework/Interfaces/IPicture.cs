using System.Threading.Tasks;

namespace SMFramework.Interfaces
{
    /// <summary>
    /// Pictures kept on the device's disk by name; a numeric id is a name too. Each platform
    /// registers its implementation in DependencyService.
    /// </summary>
    public interface IPicture
    {
        /// <summary>
        /// Throws FileNotFoundException when no picture was saved under the id.
        /// </summary>
        byte[] GetPictureFromDisk(long imageId);

        /// <summary>
        /// Returns null when no picture was saved under the name.
        /// </summary>
        Task<byte[]> GetPictureFromDiskAsync(string fileName);

        void SavePictureToDisk(string fileName, byte[] image);

        /// <summary>
        /// Downloads the picture at the url and saves it under the id.
        /// </summary>
        Task SavePictureToDiskAsync(string url, long imageId);
    }
}
