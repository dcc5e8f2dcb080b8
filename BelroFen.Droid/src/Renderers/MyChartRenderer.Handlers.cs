using BelroFen.Controls;

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// The native chart's zoom and scroll handlers: each tells the chart its new visible range.
    /// </summary>
    public partial class MyChartRenderer
    {
        private void Control_ZoomEnd(object sender, Com.Syncfusion.Charts.SfChart.ZoomEndEventArgs e)
        {
            this.RaiseVisibleRangeChanged(e.Axis);
        }

        private void Control_Scroll(object sender, Com.Syncfusion.Charts.SfChart.ScrollEventArgs e)
        {
            this.RaiseVisibleRangeChanged(e.Axis);
        }

        /// <summary>
        /// Converts the axis' Java dates and raises the chart's VisibleRangeChanged with them.
        /// </summary>
        /// <param name="axis">The axis that was zoomed or scrolled.</param>
        private void RaiseVisibleRangeChanged(Com.Syncfusion.Charts.ChartAxis axis)
        {
            var args = new ScrollEventArgs();
            SetInternalProperty(typeof(ScrollEventArgs), args, nameof(ScrollEventArgs.VisibleMinimum), this.ConvertToDateTime(axis.VisibleMinimum));
            SetInternalProperty(typeof(ScrollEventArgs), args, nameof(ScrollEventArgs.VisibleMaximum), this.ConvertToDateTime(axis.VisibleMaximum));
            this.chart.TriggerScrollEvent(args);
        }
    }
}
