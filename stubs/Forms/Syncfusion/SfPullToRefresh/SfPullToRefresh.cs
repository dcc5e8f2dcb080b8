// Stand-in for Syncfusion.SfPullToRefresh.XForms (Syncfusion.Xamarin.SfPullToRefresh): a layout
// around PullableContent; a pull (Pull, called by the device stand-in) sets IsRefreshing and
// raises Refreshing, and the app clears IsRefreshing when its refresh ends. Drawing the progress
// circle is a renderer's job: none here.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);

        public event EventHandler Refreshing;

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public View PullableContent
        {
            get { return Content; }
            set { Content = value; }
        }

        public double PullingThreshold { get; set; }
        public Color ProgressBackgroundColor { get; set; }
        public Color ProgressStrokeColor { get; set; }

        /// <summary>
        /// The user pulls the content down past PullingThreshold (device stand-in). Nothing happens
        /// while the control is disabled or already refreshing. Returns whether a refresh started.
        /// </summary>
        public bool Pull()
        {
            if (!IsEnabled || IsRefreshing)
            {
                return false;
            }
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
