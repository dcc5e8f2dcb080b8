// Stand-in for Syncfusion.SfCalendar.XForms (Syncfusion.Xamarin.SfCalendar): a calendar that keeps
// the selected range (which the device stand-in sets through SelectedRange), the month in view and
// the last selectable date. Drawing is a renderer's job: none here.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public enum SelectionMode
    {
        RangeSelection
    }

    public class SfCalendar : View
    {
        public object SelectedRange { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public CultureInfo Locale { get; set; }
        public int FirstDayofWeek { get; set; }
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;
        public DateTime MoveToDate { get; set; }
    }

    public class SelectionRange
    {
        public SelectionRange(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
    }
}
