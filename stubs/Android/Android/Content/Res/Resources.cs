// Stand-in for Android.Content.Res.Resources and AssetManager: the app's resources by id and its
// assets. Nothing is drawn here, so a drawable is its id.
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
    public class Resources
    {
        public Drawable GetDrawable(int id) => new Drawable(id);
    }

    public class AssetManager
    {
    }
}
