// Generated, not written by hand. Debian's aapt (1:10.0.0+r36) made R.java from Resources/ and
// AndroidManifest.xml:
//   aapt package -f -m -J gen -M AndroidManifest.xml -S Resources -I /usr/share/android-framework-res/framework-res.apk
// Each R.<type> class became Resource.<Type> as Xamarin.Android names them (anim -> Animation), and each
// "public static final int name=0x7f...;" a decimal "public const int". Make it again when a resource changes.
namespace BelroFen.Droid
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int enter = 2130968576;
            public const int exit = 2130968577;
        }

        public partial class Drawable
        {
            public const int border_entry = 2130837504;
            public const int inbox_icon = 2130837505;
        }

        public partial class Layout
        {
            public const int toolbar = 2130903040;
        }

        public partial class Style
        {
            public const int BelroFenTheme = 2131034112;
            public const int BelroFenTheme_Splash = 2131034113;
        }
    }
}
