/*
 * Replaces the renderer for every Xamarin.Forms Picker so its native control uses a bold asset
 * font and the platform's Small named text size.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using BelroFen.Services.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Picker), typeof(BelroFen.Droid.Renderers.MyPickerRenderer))]

namespace BelroFen.Droid.Renderers
{
    public class MyPickerRenderer : PickerRenderer
    {
        Context _context;

        public MyPickerRenderer(Context context) : base(context)
        {
            _context = context;
        }


        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            IAppSettings appSettings = new AppSettings();
			// The asset file name is the StyleIdBold setting plus ".ttf", loaded through the
			// context kept by the constructor; this runs on every element change, creating a new
			// Typeface each time.
			Typeface customFont = Typeface.CreateFromAsset(_context.Assets, appSettings.StyleIdBold + ".ttf");

            Control.Typeface = customFont;

            Control.TextSize = (float)Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label));
        }


    }
}
