/*
 * Registered for every Xamarin.Forms TextCell, so it overrides the stock text cell renderer; after
 * the base class builds or reuses the native view, the cell's AutomationId is written into
 * ContentDescription for accessibility and UI-test lookup.
 */
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Android.Views;
using Android.Content;
using Xamarin.Forms;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TextCell), typeof(BelroFen.Droid.Renderers.AutomationTextCellRenderer))]

namespace BelroFen.Droid.Renderers
{
    public class AutomationTextCellRenderer : TextCellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            AView cell = base.GetCellCore(item, convertView, parent, context);

            cell.ContentDescription = Cell.AutomationId;

            return cell;

        }
    }
}
