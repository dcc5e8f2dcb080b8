/*
 * Subclasses the Syncfusion FastLineSeries chart series, adding nothing beyond the base
 * constructor.
 */
using Syncfusion.SfChart.XForms;

namespace BelroFen.Controls
{
    public class FastLineSeriesWithMarker : FastLineSeries
    {
        public FastLineSeriesWithMarker() : base()
        {
        }
    }
}
