// Stand-in for the Android renderers of Syncfusion's Forms controls (SfChartRenderer with its static
// property helpers and ChartSeriesMapping, SfAutoCompleteRenderer): each makes its native control
// (Com.Syncfusion.*), and the properties set on a Forms series can be copied onto a native one.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Syncfusion.SfChart.XForms.Droid
{
    public class SfChartRenderer : ViewRenderer<Syncfusion.SfChart.XForms.SfChart, Com.Syncfusion.Charts.SfChart>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfChart.XForms.SfChart> e)
        {
            Control = Control ?? new Com.Syncfusion.Charts.SfChart(Context);
            base.OnElementChanged(e);
        }

        /// <summary>The names of the bindable properties of the type that are set on the object.</summary>
        public static IEnumerable<string> GetPropertiesChanged(Type type, object obj)
        {
            var bindable = (BindableObject)obj;
            return type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Select(f => f.GetValue(null)).OfType<BindableProperty>()
                .Where(bindable.IsSet).Select(p => p.PropertyName).ToList();
        }

        /// <summary>Makes the native object the one that stands for the Forms object; no native chart draws here.</summary>
        public static void SetNativeObject(Type type, object formsObject, object nativeObject)
        {
        }
    }

    public static class ChartSeriesMapping
    {
        public static void OnFastLineSeriesPropertiesChanged(string propertyName, FastLineSeries formsSeries, Com.Syncfusion.Charts.FastLineSeries nativeSeries)
        {
            if (propertyName == nameof(ChartSeries.ItemsSource))
            {
                nativeSeries.ItemsSource = formsSeries.ItemsSource;
            }
        }
    }
}

namespace Syncfusion.SfAutoComplete.XForms.Droid
{
    public class SfAutoCompleteRenderer : ViewRenderer<Syncfusion.SfAutoComplete.XForms.SfAutoComplete, Com.Syncfusion.Sfautocomplete.SfAutoComplete>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfAutoComplete.XForms.SfAutoComplete> e)
        {
            Control = Control ?? new Com.Syncfusion.Sfautocomplete.SfAutoComplete(Context);
            base.OnElementChanged(e);
        }
    }
}
