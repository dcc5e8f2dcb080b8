// Stand-in for the series of Syncfusion.SfChart.XForms (Syncfusion.Xamarin.SfChart): each holds its
// bound data, binding paths, colour, label and marker settings; the renderer draws them.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartSeries), Color.Default);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(ChartSeries), null);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsVisibleOnLegend { get; set; } = true;
        public bool EnableTooltip { get; set; }
        public DataTemplate TooltipTemplate { get; set; }
        public bool EnableAnimation { get; set; }
        public double AnimationDuration { get; set; }
        public bool ListenPropertyChange { get; set; }
        public ChartDataMarker DataMarker { get; set; }
    }

    public class LineSeries : ChartSeries
    {
    }

    public class FastLineSeries : ChartSeries
    {
    }

    public class StepLineSeries : ChartSeries
    {
    }

    public class RangeAreaSeries : ChartSeries
    {
        public string High { get; set; }
        public string Low { get; set; }
        public Color StrokeColor { get; set; }
    }

    /// <summary>
    /// Only Ellipse is defined in this stub, unlike Syncfusion's DataMarkerType, which also offers
    /// shapes such as Rectangle, Triangle and Diamond.
    /// </summary>
    public enum DataMarkerType
    {
        Ellipse
    }

    /// <summary>
    /// Only Center is defined in this stub, unlike Syncfusion's DataMarkerLabelPosition, which also
    /// has Auto, Inner and Outer.
    /// </summary>
    public enum DataMarkerLabelPosition
    {
        Center
    }

    public class ChartDataMarker
    {
        public bool ShowLabel { get; set; }
        public bool ShowMarker { get; set; }
        public DataMarkerType MarkerType { get; set; }
        public double MarkerWidth { get; set; }
        public double MarkerHeight { get; set; }
        public Color MarkerColor { get; set; }
        public DataMarkerLabelStyle LabelStyle { get; } = new DataMarkerLabelStyle();
    }

    public class DataMarkerLabelStyle
    {
        public DataMarkerLabelPosition LabelPosition { get; set; }
    }
}
