using Android.Content;
using Android.Graphics;
using Syncfusion.SfAutoComplete.XForms.Droid;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BelroFen.Controls.AutoCompleteRounded), typeof(BelroFen.Droid.Renderers.AutoCompleteRenderer))]

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// The border_entry drawable comes from the generated Resource class, so renaming it needs that
    /// file made again.
    /// </summary>
    public class AutoCompleteRenderer : SfAutoCompleteRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfAutoComplete.XForms.SfAutoComplete> e)
        {
            // The border is applied only when Control already exists before the base call runs.
            if (Control != null)
            {
                // The background is replaced on the native control.
                Control.Background = this.Resources.GetDrawable(Resource.Drawable.border_entry);

            }
            base.OnElementChanged(e);
        }
    }
}
