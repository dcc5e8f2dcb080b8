// Stand-in for Syncfusion.SfRangeSlider.XForms (Syncfusion.Xamarin.SfRangeSlider): a two-knob
// slider that keeps its range (RangeStart/RangeEnd, bound two-way) on a Minimum..Maximum track;
// the device stand-in moves the knobs by setting RangeStart and RangeEnd. Drawing is a renderer's
// job: none here.
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public enum Orientation
    {
        Horizontal
    }

    public enum TickPlacement
    {
        BottomRight
    }

    public enum ToolTipPlacement
    {
        BottomRight
    }

    public enum SnapsTo
    {
        Ticks
    }

    public class SfRangeSlider : View
    {
        public static readonly BindableProperty RangeStartProperty = BindableProperty.Create(nameof(RangeStart), typeof(double), typeof(SfRangeSlider), 0d, BindingMode.TwoWay);
        public static readonly BindableProperty RangeEndProperty = BindableProperty.Create(nameof(RangeEnd), typeof(double), typeof(SfRangeSlider), 0d, BindingMode.TwoWay);

        public double RangeStart
        {
            get { return (double)GetValue(RangeStartProperty); }
            set { SetValue(RangeStartProperty, value); }
        }

        public double RangeEnd
        {
            get { return (double)GetValue(RangeEndProperty); }
            set { SetValue(RangeEndProperty, value); }
        }

        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double TickFrequency { get; set; }
        public Orientation Orientation { get; set; }
        public bool ShowValueLabel { get; set; }
        public TickPlacement TickPlacement { get; set; }
        public ToolTipPlacement ToolTipPlacement { get; set; }
        public SnapsTo SnapsTo { get; set; }
        public Color KnobColor { get; set; }
        public Color TrackColor { get; set; }
        public Color TrackSelectionColor { get; set; }
    }
}
