// Stand-in for Android.Graphics (Color, Canvas, Paint, Shader, LinearGradient, Typeface) and
// Android.Graphics.Drawables.Drawable: what the renderers paint with. Nothing is drawn here.
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int r, int g, int b, int a)
        {
            argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }
    }

    public class Canvas
    {
        public void DrawPaint(Paint paint)
        {
        }
    }

    public class Paint
    {
        public bool Dither { get; set; }

        /// <summary>
        /// Returns the shader without keeping it; Android's Paint also stores it for drawing.
        /// </summary>
        public Shader SetShader(Shader shader) => shader;
    }

    public class Shader
    {
        public enum TileMode
        {
            Clamp,
            Mirror,
            Repeat,
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
        {
        }
    }

    public class Typeface
    {
        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface();
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Drawable(int id)
        {
        }
    }
}
