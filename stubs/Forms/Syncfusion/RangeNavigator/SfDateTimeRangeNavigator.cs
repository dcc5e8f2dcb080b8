// Stand-in for Syncfusion.RangeNavigator.XForms (Syncfusion.Xamarin.SfChart): a date range
// navigator that holds its full range (Minimum/Maximum) and the range in view, and raises
// RangeChanged when the range in view changes (after DeferredUpdateDelay ms when EnableDeferredUpdate
// is set, once for a burst of changes). The device stand-in moves the view range by setting
// ViewRangeStart and ViewRangeEnd. Drawing is a renderer's job: none here.
using System;
using Xamarin.Forms;

namespace Syncfusion.RangeNavigator.XForms
{
    public class SfDateTimeRangeNavigator : ContentView
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(DateTime?), typeof(SfDateTimeRangeNavigator), null);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(DateTime?), typeof(SfDateTimeRangeNavigator), null);
        public static readonly BindableProperty ViewRangeStartProperty = BindableProperty.Create(nameof(ViewRangeStart), typeof(DateTime?), typeof(SfDateTimeRangeNavigator), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfDateTimeRangeNavigator)bindable).OnViewRangeChanged());
        public static readonly BindableProperty ViewRangeEndProperty = BindableProperty.Create(nameof(ViewRangeEnd), typeof(DateTime?), typeof(SfDateTimeRangeNavigator), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfDateTimeRangeNavigator)bindable).OnViewRangeChanged());

        int pendingChanges;

        public event EventHandler<RangeChangedEventArgs> RangeChanged;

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

        public DateTime? ViewRangeStart
        {
            get { return (DateTime?)GetValue(ViewRangeStartProperty); }
            set { SetValue(ViewRangeStartProperty, value); }
        }

        public DateTime? ViewRangeEnd
        {
            get { return (DateTime?)GetValue(ViewRangeEndProperty); }
            set { SetValue(ViewRangeEndProperty, value); }
        }

        public bool EnableDeferredUpdate { get; set; }

        /// <summary>Milliseconds; infinite means the range is reported only when a drag ends.</summary>
        public double DeferredUpdateDelay { get; set; } = 500;

        public string TooltipFormat { get; set; }

        void OnViewRangeChanged()
        {
            if (!EnableDeferredUpdate)
            {
                RaiseRangeChanged();
                return;
            }
            if (double.IsInfinity(DeferredUpdateDelay))
            {
                return;
            }
            var change = ++pendingChanges;
            Device.StartTimer(TimeSpan.FromMilliseconds(DeferredUpdateDelay), () =>
            {
                if (change == pendingChanges)
                {
                    RaiseRangeChanged();
                }
                return false;
            });
        }

        void RaiseRangeChanged()
        {
            RangeChanged?.Invoke(this, new RangeChangedEventArgs(ViewRangeStart.GetValueOrDefault(), ViewRangeEnd.GetValueOrDefault()));
        }
    }

    public class RangeChangedEventArgs : EventArgs
    {
        internal RangeChangedEventArgs(DateTime viewRangeStartDate, DateTime viewRangeEndDate)
        {
            ViewRangeStartDate = viewRangeStartDate;
            ViewRangeEndDate = viewRangeEndDate;
        }

        public DateTime ViewRangeStartDate { get; }
        public DateTime ViewRangeEndDate { get; }
    }
}
