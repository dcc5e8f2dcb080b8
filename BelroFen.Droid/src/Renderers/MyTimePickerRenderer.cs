using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Content;
using Android.Graphics;

using BelroFen.Services.Settings;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BelroFen.Controls.MyTimePicker), typeof(BelroFen.Droid.Renderers.MyTimePickerRenderer))]

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// My TimePicker renderer.
    /// </summary>
    public class MyTimePickerRenderer : TimePickerRenderer
    {

        /// <summary>
        /// The context.
        /// </summary>
        private Context _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:BelroFen.Droid.Renderers.MyTimePickerRenderer"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public MyTimePickerRenderer(Context context) : base(context)
        {
            // Kept to load font assets later in OnElementChanged.
            this._context = context;
        }

        /// <summary>
        /// Called when [element changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            // The base builds the native control that the font and size are applied to.
            base.OnElementChanged(e);

            IAppSettings appSettings = new AppSettings();

            // The font file is named after the bold style id plus ".ttf"; a missing asset makes
            // CreateFromAsset throw.
            Typeface font = Typeface.CreateFromAsset(this._context.Assets, appSettings.StyleIdBold + ".ttf");

            this.Control.Typeface = font;

            // Uses the Small label size so time text matches the app's small labels.
            this.Control.TextSize = (float)Device.GetNamedSize(NamedSize.Small, typeof(Label));
        }
    }
}
