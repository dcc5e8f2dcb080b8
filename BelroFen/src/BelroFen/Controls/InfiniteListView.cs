/*
 * Adds paging to the gesture-enabled ListView. When the item that appears is the last element of
 * an IList items source, the control runs LoadMoreCommand if it is set and can execute, so the
 * bound code can append more items.
 */
using System.Collections;
using System.Windows.Input;

using Xamarin.Forms;

namespace BelroFen.Controls
{
    /// <summary>
    /// A ListView with pagination support
    /// </summary>
    public class InfiniteListView : MR.Gestures.ListView
    {
        public InfiniteListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            ItemAppearing += InfiniteListView_ItemAppearing;
        }

        /// <summary>
        /// The flag is never read; calling this overload only chooses RetainElement caching instead
        /// of RecycleElement.
        /// </summary>
        public InfiniteListView(bool retainElement) : base(ListViewCachingStrategy.RetainElement)
        {
            ItemAppearing += InfiniteListView_ItemAppearing;
        }

        void InfiniteListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Uses object reference equality, so the appearing item must be the same instance as
            // the list's last element; a source that is not an IList never triggers loading.
            if (ItemsSource is IList itemSourceList && e.Item == itemSourceList[itemSourceList.Count - 1])
            {
                if (LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                {
                    LoadMoreCommand.Execute(null);
                }
            }
        }

        #region LoadMore Command

        /// <summary>
		/// Command invoked when there's need to load more items.
		/// </summary>
		public ICommand LoadMoreCommand 
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create<InfiniteListView, ICommand>(bp => bp.LoadMoreCommand, null);
        #endregion
    }
}
