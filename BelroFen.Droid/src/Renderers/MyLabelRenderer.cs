/*
 * Gives each Forms Label whose StyleId is set a typeface loaded from a .ttf asset named after that
 * StyleId. The font is applied once, when the element attaches.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

using Android.Content;
using Android.Graphics;
using Android.Widget;

using BelroFen.Services.Settings;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(BelroFen.Droid.Renderers.MyLabelRenderer))]

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// My label renderer.
    /// </summary>
    public class MyLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// The context.
        /// </summary>
       private Context _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:BelroFen.Droid.Renderers.MyLabelRenderer"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public MyLabelRenderer(Context context) : base(context)
        {
            this._context = context;
        }

        /// <summary>
        /// Called when [element changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            TextView formsElement = this.Control;

            // Labels without a StyleId keep the default typeface.
            if (!string.IsNullOrEmpty(e.NewElement?.StyleId))
            {
                IAppSettings appSettings = new AppSettings();

                string fontName = e.NewElement.StyleId;
                // The normal style id is mapped by weight: FontAttributes equal to exactly Bold
                // loads the bold font, and anything else, Bold plus Italic included, loads the
                // light font. Any other StyleId is used as the file name as it stands, so a
                // StyleId of A loads A.ttf.
                if (e.NewElement.StyleId == appSettings.StyleIdNormal)
                {
                    if (e.NewElement.FontAttributes == FontAttributes.Bold)
                        fontName = appSettings.StyleIdBold;
                    else
                        fontName = appSettings.StyleIdLight;
                }

                // The asset must exist in the app's Assets folder.
                Typeface font = Typeface.CreateFromAsset(this._context.Assets, fontName + ".ttf");
                formsElement.Typeface = font;
            }

        }
    }
}
