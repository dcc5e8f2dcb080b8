using System;
using System.Reflection;

using Android.Icu.Text;

using Syncfusion.SfChart.XForms.Droid;

using Xamarin.Forms.Platform.Android;

using BelroFen.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BelroFen.Controls.SfChartExt), typeof(BelroFen.Droid.Renderers.MyChartRenderer))]

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// Chart renderer that listens to zoom and scroll of the native chart.
    /// </summary>
    public partial class MyChartRenderer : SfChartRenderer
    {
        /// <summary>
        /// The chart.
        /// </summary>
        private SfChartExt chart;

        /// <summary>
        /// Called when [element changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfChart.XForms.SfChart> e)
        {
            // The base creates the native chart; Control is null before this call.
            base.OnElementChanged(e);

            // A hard cast: any element that is not an SfChartExt throws here.
            this.chart = (SfChartExt)e.NewElement;

            // Handlers are attached on every element change and never detached.
            this.Control.ZoomEnd += this.Control_ZoomEnd;
            this.Control.Scroll += this.Control_Scroll;
        }

        /// <summary>
        /// Sets a property by name.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="obj">The object.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">The value.</param>
        public static void SetInternalProperty(Type type, object obj, string propertyName, object value)
        {
            // Looks up public instance properties only; an unknown name does nothing rather than
            // throwing.
            PropertyInfo property = type.GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(obj, value);
            }
        }

        /// <summary>
        /// Converts a Java date to a DateTime.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>The date time.</returns>
        private object ConvertToDateTime(object date)
        {
            // A null date maps to null so callers can pass empty axis values straight through.
            if (date == null)
            {
                return null;
            }

            Java.Util.Date javaDate = (Java.Util.Date)date;

            // Each field is read in the device's default time zone, so the DateTime holds local
            // wall-clock time with Kind Unspecified.
            int year = int.Parse(new SimpleDateFormat("yyyy", Java.Util.Locale.Us).Format(javaDate));
            int month = int.Parse(new SimpleDateFormat("MM", Java.Util.Locale.Us).Format(javaDate));
            int day = int.Parse(new SimpleDateFormat("dd", Java.Util.Locale.Us).Format(javaDate));
            int hour = int.Parse(new SimpleDateFormat("HH", Java.Util.Locale.Us).Format(javaDate));
            int minute = int.Parse(new SimpleDateFormat("mm", Java.Util.Locale.Us).Format(javaDate));
            int second = int.Parse(new SimpleDateFormat("ss", Java.Util.Locale.Us).Format(javaDate));
            // The formats carry no milliseconds, so they come from the epoch value; 1 700 000 000
            // 123 ms gives 123.
            double milliseconds = javaDate.Time % 1000L;

            DateTime dateTime = new DateTime(year, month, day, hour, minute, second);
            dateTime = dateTime.AddMilliseconds(milliseconds);

            return dateTime;
        }
    }
}
