using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Content;
using Android.Graphics;

using BelroFen.Services.Settings;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(BelroFen.Droid.Renderers.MyDatePickerRenderer))]

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// My date picker renderer.
    /// </summary>
    public class MyDatePickerRenderer : DatePickerRenderer
    {
        /// <summary>
        /// The context.
        /// </summary>
        private Context _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:BelroFen.Droid.Renderers.MyDatePickerRenderer"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public MyDatePickerRenderer(Context context) : base(context)
        {
            // Kept to load font assets later in OnElementChanged.
            this._context = context;
        }

        /// <summary>
        /// Called when [element changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            // The base builds the native control that the font is applied to.
            base.OnElementChanged(e);

            IAppSettings appSettings = new AppSettings();

            // Loads assets/<bold style id>.ttf; if the asset is missing, CreateFromAsset throws.
            Typeface font = Typeface.CreateFromAsset(this._context.Assets, appSettings.StyleIdBold + ".ttf");

            this.Control.Typeface = font;
        }
    }
}
