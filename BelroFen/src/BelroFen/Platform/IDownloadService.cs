/*
 * Platform hook that downloads a URL into a named file and later reads that file back as a stream.
 */
using System.IO;

namespace BelroFen.Platform
{
    public interface IDownloadService
    {
        bool DownloadFile(string url, string fileName);
        Stream GetFile(string fileName);
    }
}
