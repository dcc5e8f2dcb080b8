/*
 * Picks values and image controls by runtime platform. ValueForDevice returns the iOS argument
 * only on iOS, and the Android argument on every other platform. GetImageObject and
 * GetImageSourceProperty make the same Android check, so a caller binding an image source should
 * pair the view from the first with the property from the second. On Android that is an
 * FFImageLoading CachedImage with CachedImage.SourceProperty; elsewhere it is a plain Image with
 * Image.SourceProperty.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;


namespace BelroFen.Helpers
{
    public class DeviceHelper
    {
        public static T ValueForDevice<T>(T valueIOS, T valueAndroid)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return valueIOS;
                case Device.Android:
                    return valueAndroid;
                default:
                    return valueAndroid;
            }
        }

        public static View GetImageObject()
        {
            
            View _view;

            if (Device.RuntimePlatform == Device.Android)
            {
                _view = new CachedImage();
            }
            else
            {
                _view = new Image();
            }

            return _view;
        }
        public static BindableProperty GetImageSourceProperty()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                return CachedImage.SourceProperty;
            }
            return Image.SourceProperty;
        }
    }
}
