/*
 * Registers this renderer for AutoCompleteRounded, so those autocomplete controls get the
 * border_entry drawable as their native background instead of the default one.
 */
using Android.Content;
using Android.Graphics;
using Syncfusion.SfAutoComplete.XForms.Droid;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BelroFen.Controls.AutoCompleteRounded), typeof(BelroFen.Droid.Renderers.AutoCompleteRenderer))]

namespace BelroFen.Droid.Renderers
{
    public class AutoCompleteRenderer : SfAutoCompleteRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfAutoComplete.XForms.SfAutoComplete> e)
        {
            // The base call creates Control, so the border is applied after it.
            base.OnElementChanged(e);
            // If Control is still null after the base call, no background is set.
            if (Control != null)
            {
                Control.Background = this.Resources.GetDrawable(Resource.Drawable.border_entry);

            }
        }
    }
}
