// Stand-in for Syncfusion.DataSource.DataSource (Syncfusion.Xamarin.DataSource): the items an
// SfListView shows, in the order it shows them.
using System.Collections.Generic;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        internal readonly List<object> Items = new List<object>();

        public IReadOnlyList<object> DisplayItems => Items;
    }
}
