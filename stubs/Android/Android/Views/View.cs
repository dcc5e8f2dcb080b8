// Stand-in for Android.Views (View, ViewGroup, IViewParent, GravityFlags) and
// Android.Views.InputMethods.ImeAction: the native views the renderers set up. Nothing is drawn.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    [System.Flags]
    public enum GravityFlags
    {
        CenterVertical = 0x10,
    }

    public interface IViewParent
    {
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => new Resources();

        public string ContentDescription { get; set; }

        public Drawable Background { get; set; }

        public IViewParent Parent { get; internal set; }

        /// <summary>Nothing is laid out here, so the height in pixels stays 0.</summary>
        public int Height { get; }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }
    }

    public class ViewGroup : View, IViewParent
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public void RemoveAllViews()
        {
        }

        public void RemoveAllViewsInLayout()
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }
}
