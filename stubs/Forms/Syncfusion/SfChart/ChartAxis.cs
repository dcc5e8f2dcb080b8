// Stand-in for the axes and strip lines of Syncfusion.SfChart.XForms (Syncfusion.Xamarin.SfChart):
// property holders whose BindingContext comes from the chart and passes on to the title and strip
// lines.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartAxis : BindableObject
    {
        public ChartAxisTitle Title { get; } = new ChartAxisTitle();
        public ChartAxisLabelStyle LabelStyle { get; } = new ChartAxisLabelStyle();
        public bool ShowMajorGridLines { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public double ZoomFactor { get; set; } = 1;
        public double ZoomPosition { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetInheritedBindingContext(Title, BindingContext);
        }
    }

    public class DateTimeAxis : ChartAxis
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(DateTime?), typeof(DateTimeAxis), null);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(DateTime?), typeof(DateTimeAxis), null);

        public DateTime? Minimum
        {
            get { return (DateTime?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public DateTime? Maximum
        {
            get { return (DateTime?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }

    /// <summary>
    /// Only Auto is defined in this stub, unlike Syncfusion's NumericalPadding, which also has
    /// values such as None, Round and Additional.
    /// </summary>
    public enum NumericalPadding
    {
        Auto
    }

    public class NumericalAxis : ChartAxis
    {
        public NumericalAxis()
        {
            StripLines.CollectionChanged += (sender, e) => InheritContext(e);
        }

        public NumericalPadding RangePadding { get; set; }

        public ChartStripLineCollection StripLines { get; } = new ChartStripLineCollection();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var stripLine in StripLines)
            {
                SetInheritedBindingContext(stripLine, BindingContext);
            }
        }

        void InheritContext(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ChartStripLine stripLine in e.NewItems)
                {
                    SetInheritedBindingContext(stripLine, BindingContext);
                }
            }
        }
    }

    public class ChartAxisTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartAxisTitle), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    public class ChartAxisLabelStyle
    {
        public string LabelFormat { get; set; }
    }

    public class ChartStripLineCollection : ObservableCollection<ChartStripLine>
    {
    }

    public abstract class ChartStripLine : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartStripLine), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ChartStripLineLabelStyle LabelStyle { get; } = new ChartStripLineLabelStyle();
        public Color FillColor { get; set; }
    }

    public class NumericalStripLine : ChartStripLine
    {
        public double Start { get; set; }
        public double Width { get; set; }
    }

    public class ChartStripLineLabelStyle
    {
        public Font Font { get; set; }
    }
}
