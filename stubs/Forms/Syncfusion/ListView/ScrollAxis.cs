// Stand-in for Syncfusion.GridCommon.ScrollAxis (Syncfusion GridCommon, shipped with
// Syncfusion.Xamarin.SfListView): the row scroll axis of an SfListView, which the app reads by
// reflection to page in more rows when the user scrolls near the end.
using System;

namespace Syncfusion.GridCommon.ScrollAxis
{
    public class ScrollAxisBase
    {
        public event EventHandler<ScrollChangedEventArgs> Changed;

        /// <summary>Index of the last row shown (header and footer rows counted); -1 when none is.</summary>
        public int LastBodyVisibleLineIndex { get; private set; } = -1;

        internal void SetLastBodyVisibleLineIndex(int index, bool raise)
        {
            if (index == LastBodyVisibleLineIndex && !raise)
            {
                return;
            }
            LastBodyVisibleLineIndex = index;
            Changed?.Invoke(this, new ScrollChangedEventArgs());
        }
    }

    public class ScrollChangedEventArgs : EventArgs
    {
    }
}
