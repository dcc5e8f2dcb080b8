/*
 * Extends the chart library's scroll arguments with the minimum and maximum of the visible date
 * range.
 */
using System;
using Syncfusion.SfChart.XForms;

namespace BelroFen.Controls
{
	public class ScrollEventArgs : ChartScrollEventArgs
	{
		public DateTime VisibleMinimum { get; set; }
		public DateTime VisibleMaximum { get; set; }
	}
}
