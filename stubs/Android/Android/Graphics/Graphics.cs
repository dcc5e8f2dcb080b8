// Stand-in for Android.Graphics (Color, Canvas, Paint, Shader, LinearGradient, Typeface) and
// Android.Graphics.Drawables.Drawable: what the renderers paint with. Nothing is drawn here.
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }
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

        public Shader Shader { get; private set; }

        public Shader SetShader(Shader shader) => Shader = shader;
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
        Typeface(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface(path);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Drawable(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
