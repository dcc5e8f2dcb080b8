/*
 * Android chart series that draws a data marker only for points whose bound item is flagged as an
 * anomaly, looking each point up by index in the wrapped series' items source.
 */
using BelroFen.Controls;
using BelroFen.ViewModels;

namespace DataMarkerSample.Droid
{
    public class FastLineSeriesWithMarkerRenderer : Com.Syncfusion.Charts.FastLineSeries
    {
        FastLineSeriesWithMarker series;

        public FastLineSeriesWithMarkerRenderer(FastLineSeriesWithMarker series)
        {
            this.series = series;
        }

        protected override void DrawDataMarker(int index, Android.Graphics.Canvas canvas, Android.Graphics.Paint fillPaint, Android.Graphics.Paint strokePaint, float pointX, float pointY)
        {
            // The index is the point's position in the bound collection.
            var item = (series.ItemsSource as System.Collections.ObjectModel.ObservableCollection<FormattedLineData>)[index];
            // Points that are not anomalies get no marker.
            if (item.IsAnomaly)
            {
                base.DrawDataMarker(index, canvas, fillPaint, strokePaint, pointX, pointY);
            }
        }
    }
}
