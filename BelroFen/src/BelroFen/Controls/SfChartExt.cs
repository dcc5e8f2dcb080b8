/*
 * A Syncfusion chart that exposes a VisibleRangeChanged event; the event is raised only when code
 * calls TriggerScrollEvent, and nothing happens if there are no subscribers.
 */
using System;
using Syncfusion.SfChart.XForms;

namespace BelroFen.Controls
{
	public class SfChartExt : SfChart
	{

		private event EventHandler<ScrollEventArgs> visibleRangeChanged;
		public event EventHandler<ScrollEventArgs> VisibleRangeChanged
		{
			add { visibleRangeChanged += value; }
			remove { visibleRangeChanged -= value; }
		}

		public SfChartExt()
		{

		}

		public void TriggerScrollEvent(ScrollEventArgs args)
		{
			if (visibleRangeChanged != null)
				visibleRangeChanged(this, args);
		}
	}
}
