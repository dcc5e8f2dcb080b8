// Stand-in for FFImageLoading.Forms.CachedImage (Xamarin.FFImageLoading.Forms 2.x): a view that
// shows an ImageSource; loading and caching the picture is the renderer's, and there is no screen.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
