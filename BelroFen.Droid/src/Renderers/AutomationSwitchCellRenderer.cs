/*
 * Replaces the default renderer for every SwitchCell: the stock SwitchCellRenderer builds the row
 * and its switch, then the cell's AutomationId is copied into ContentDescription so accessibility
 * and UI-test tooling can find it.
 */
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Android.Views;
using Android.Content;
using Xamarin.Forms;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SwitchCell), typeof(BelroFen.Droid.Renderers.AutomationSwitchCellRenderer))]

namespace BelroFen.Droid.Renderers
{
	internal class AutomationSwitchCellRenderer : SwitchCellRenderer
	{
		protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
		{
			AView cell = base.GetCellCore(item, convertView, parent, context);

			cell.ContentDescription = Cell.AutomationId;

			return cell;

		}

	}
}
