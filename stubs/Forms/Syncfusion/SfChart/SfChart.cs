// Stand-in for Syncfusion.SfChart.XForms (Syncfusion.Xamarin.SfChart): the chart holds its series,
// axes, legend and behaviours and hands its BindingContext on to the series and axes, so their
// bindings (ItemsSource, Label, axis limits, titles, strip line texts) follow the view model.
// Drawing, zooming and scrolling are the renderer's job: none here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        ChartAxis primaryAxis;
        ChartAxis secondaryAxis;

        public SfChart()
        {
            Series.CollectionChanged += (sender, e) => InheritContext(e);
        }

        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();

        public ChartBehaviorCollection ChartBehaviors { get; } = new ChartBehaviorCollection();

        public ChartLegend Legend { get; set; }

        public ChartAxis PrimaryAxis
        {
            get { return primaryAxis; }
            set { primaryAxis = InheritContext(value); }
        }

        public ChartAxis SecondaryAxis
        {
            get { return secondaryAxis; }
            set { secondaryAxis = InheritContext(value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            InheritContext(primaryAxis);
            InheritContext(secondaryAxis);
            foreach (var series in Series)
            {
                InheritContext(series);
            }
        }

        T InheritContext<T>(T element) where T : BindableObject
        {
            if (element != null)
            {
                SetInheritedBindingContext(element, BindingContext);
            }
            return element;
        }

        void InheritContext(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ChartSeries series in e.NewItems)
                {
                    InheritContext(series);
                }
            }
        }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartZoomPanBehavior>
    {
    }

    public class ChartColorCollection : List<Color>
    {
    }

    public class ChartLegend
    {
        public ChartLegendLabelStyle LabelStyle { get; } = new ChartLegendLabelStyle();

        public bool ToggleSeriesVisibility { get; set; }
    }

    public class ChartLegendLabelStyle
    {
        public Color TextColor { get; set; }
    }

    /// <summary>
    /// Only X is defined in this stub, unlike Syncfusion's ZoomMode, which also has Y and XY.
    /// </summary>
    public enum ZoomMode
    {
        X
    }

    public class ChartZoomPanBehavior
    {
        public ZoomMode ZoomMode { get; set; }
        public bool EnableZooming { get; set; }
        public bool EnableDoubleTap { get; set; }
        public bool EnableSelectionZooming { get; set; }
        public bool EnablePanning { get; set; }
    }

    public class ChartScrollEventArgs : EventArgs
    {
    }
}
