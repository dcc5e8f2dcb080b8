// Stand-in for the drawing part of Splat (Splat.BitmapLoader, IBitmapLoader, IBitmap): a bitmap
// loaded from an app resource is known by its resource name; no pixels are decoded (no screen).
using System.Threading.Tasks;

namespace Splat
{
    public interface IBitmap
    {
    }

    public interface IBitmapLoader
    {
        Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight);
    }

    public static class BitmapLoader
    {
        public static IBitmapLoader Current { get; set; } = new ResourceBitmapLoader();
    }

    public class ResourceBitmap : IBitmap
    {
        public ResourceBitmap(string source)
        {
            Source = source;
        }

        public string Source { get; private set; }

        public override string ToString() => Source;
    }

    public class ResourceBitmapLoader : IBitmapLoader
    {
        public Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight)
        {
            return Task.FromResult<IBitmap>(new ResourceBitmap(source));
        }
    }
}
