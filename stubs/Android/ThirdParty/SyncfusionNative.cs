// Stand-in for Syncfusion's native Android controls (Com.Syncfusion.Charts, Com.Syncfusion.Sfautocomplete):
// the chart's series and axes, its zoom and scroll events, and the autocomplete's view. Nothing draws
// them: the headless platform makes no native views.
using System;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Com.Syncfusion.Charts
{
    public class ChartAxis
    {
        /// <summary>The first value shown (a Java.Util.Date on a date-time axis).</summary>
        public object VisibleMinimum { get; set; }

        /// <summary>The last value shown (a Java.Util.Date on a date-time axis).</summary>
        public object VisibleMaximum { get; set; }
    }

    public class ChartSeries
    {
        public object ItemsSource { get; set; }
    }

    public class FastLineSeries : ChartSeries
    {
        protected virtual void DrawDataMarker(int index, Canvas canvas, Paint fillPaint, Paint strokePaint, float pointX, float pointY)
        {
        }
    }

    public class ChartSeriesCollection : Collection<ChartSeries>
    {
    }

    public class SfChart : ViewGroup
    {
        public SfChart(Context context) : base(context)
        {
        }

        public event EventHandler<ZoomEndEventArgs> ZoomEnd;

        public event EventHandler<ScrollEventArgs> Scroll;

        public ChartAxis PrimaryAxis { get; set; } = new ChartAxis();

        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();

        public class ZoomEndEventArgs : EventArgs
        {
            public ChartAxis Axis { get; set; }
        }

        public class ScrollEventArgs : EventArgs
        {
            public ChartAxis Axis { get; set; }
        }
    }
}

namespace Com.Syncfusion.Sfautocomplete
{
    public class SfAutoComplete : View
    {
        public SfAutoComplete(Context context) : base(context)
        {
        }
    }
}
