/*
 * Platform text storage that saves and loads text by file name, or reads text from a resource
 * stream.
 */
namespace BelroFen.Platform
{
    public interface ISaveAndLoad
    {
        void SaveText(string filename, string text);
        string LoadText(string filename);
        string LoadTextFromResource(System.IO.Stream resource);
    }
}
