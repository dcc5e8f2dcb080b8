using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using BelroFen.Controls;

using SMFramework.Interfaces;
using Xamarin.Forms;

namespace BelroFen.Controls
{
    /// <summary>
    /// Extended Grid
    /// </summary>
    public class ExtendedGrid : Grid
    {
        /// <summary>
		/// The item selected command.
		/// </summary>
		readonly ICommand _selectedCommand;
        /// <summary>
        /// Incremented once per created view and passed to GetItemView as its index.
        /// </summary>
        int counter = 0;

        /// <summary>
        /// The items source property.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IList), typeof(ExtendedGrid), null, BindingMode.OneWay, null, ItemsSourceChanged);

        /// <summary>
        /// The selected item property.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create<ExtendedGrid, object>(p => p.SelectedItem, null, BindingMode.TwoWay, null, OnSelectedItemChanged);

        /// <summary>
        /// The item template property.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create<ExtendedGrid, DataTemplate>(p => p.ItemTemplate, default(DataTemplate));

        /// <summary>
        /// The max number items per row property.
        /// </summary>
        public static readonly BindableProperty MaxNumberItemsPerRowProperty =
            BindableProperty.Create<ExtendedGrid, int>(p => p.MaxNumberItemsPerRow, 2);

        /// <summary>
		/// The selected grid item command property.
		/// </summary>
		public static readonly BindableProperty SelectedGridItemCommandProperty =
            BindableProperty.Create<ExtendedGrid, ICommand>(bp => bp.SelectedGridItemCommand, null);

        /// <summary>
        /// Occurs when selected item cell.
        /// </summary>
        public event EventHandler<ListEventArgs> SelectedItemCell;

        /// <summary>
        /// Cleared after SelectedGridItemCommand runs and set back by a 500 ms timer, so the
        /// command runs at most once per half second.
        /// </summary>
        bool _allowClick = true;

        public ExtendedGrid()
        {
            // A tap assigns SelectedItem, which runs OnSelectedItemChanged and then
            // SetSelectedItems.
            _selectedCommand = new Command<object>((item) =>
            {
                SelectedItem = item;
            });
        }

        public void RaiseSelectedItemCell(object obj)
        {
            if (SelectedItemCell != null)
            {
                // Handlers receive the object as the single element of Data.
                var data = new ListEventArgs();
                data.Add(obj);

                SelectedItemCell(this, data);
            }
        }

        /// <summary>
		/// Gets or sets the items source.
		/// </summary>
		/// <value>The items source.</value>
		public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the item template.
        /// </summary>
        /// <value>The item template.</value>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Raises the items source changed event.
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected static async void ItemsSourceChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            // async void, so only cancellation is swallowed here and any other exception is not
            // caught.
            try
            {
                // A null source leaves the existing children in place.
                if (newValue != null)
                {
                    ExtendedGrid grid = bindable as ExtendedGridDashboards;
                    if (grid == null) grid = (ExtendedGrid)bindable;
                    await grid.SetItems();
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Gets or sets the max number items per row.
        /// </summary>
        /// <value>The max number items per row.</value>
        public int MaxNumberItemsPerRow
        {
            get { return (int)GetValue(MaxNumberItemsPerRowProperty); }
            set { SetValue(MaxNumberItemsPerRowProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected grid item command.
        /// </summary>
        /// <value>The selected grid item command.</value>
        public ICommand SelectedGridItemCommand
        {
            get { return (ICommand)GetValue(SelectedGridItemCommandProperty); }
            set { SetValue(SelectedGridItemCommandProperty, value); }
        }

        /// <summary>
        /// Occurs when selected item changed
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
		/// Sets the items.
		/// </summary>
		/// <returns>The items.</returns>
		protected virtual async Task SetItems()
        {
            // Cleared first so that rebinding replaces the children rather than adding to them.
            Children.Clear();

            if (ItemsSource == null)
                return;

            // Get Cols & Rows
            setGridSpacings();

            int itemsCount = ItemsSource.Count;

            // MaxNumberItemsPerRow must be above zero or this division throws. With 5 items and 2
            // per row, indexRow is 2 and lastIndexRow is 1, so rows 0 and 1 are full and row 2
            // holds one item.
            int indexRow = itemsCount / MaxNumberItemsPerRow;
            int lastIndexRow = itemsCount % MaxNumberItemsPerRow;

            int totalRows = indexRow + 1;

            // Fills the full rows only. Any partial row is handled below.
            for (int i = 0; i < totalRows - 1; i++)
            {
                for (int j = 0; j < MaxNumberItemsPerRow; j++)
                {
                    int index = i * MaxNumberItemsPerRow + j;
                    var item = ItemsSource[index];

                    var itemView = GetItemView(item, counter);
                    Children.Add(itemView, j, i);
                    counter++;
                }
            }

            // Leftover items go left to right in the last row, leaving the rest of its columns
            // empty.
            if (lastIndexRow != 0)
            {
                for (int i = 0; i < lastIndexRow; i++)
                {
                    int index = indexRow * MaxNumberItemsPerRow + i;
                    var item = ItemsSource[index];
                    Children.Add(GetItemView(item, counter), i, totalRows - 1);
                    counter++;
                }
            }
        }

        /// <summary>
        /// Sets the grid spacings.
        /// </summary>
        protected virtual void setGridSpacings()
        {
            // Get Cols & Rows
            int itemsCount = ItemsSource.Count;

            int indexRow = itemsCount / MaxNumberItemsPerRow;
            int lastIndexRow = itemsCount % MaxNumberItemsPerRow;

            int totalRows = indexRow + 1;

            // Fresh collections make the row and column counts match the current source.
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();

            // Always one more row than there are full rows. When the count is an exact multiple,
            // the last Auto row gets no children.
            for (int i = 0; i < totalRows; i++)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            for (int i = 0; i < MaxNumberItemsPerRow; i++)
            {
                // Equal star widths give every column the same share of the width.
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
        }

        /// <summary>
        /// Raises the selected event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void OnSelected(object sender, EventArgs e)
        {
            SetSelectedItems(sender);
        }

        /// <summary>
        /// Gets the item view.
        /// </summary>
        /// <returns>The item view.</returns>
        /// <param name="item">Item.</param>
        protected View GetItemView(object item, int index)
        {
            try
            {
                // The template must create a ViewCell. Any failure here makes the method return
                // null.
                var content = ItemTemplate.CreateContent();
                var view = (content as ViewCell).View;

                try
                {
                    view.BindingContext = item;
                }
                catch (Exception) { }

                (content as ViewCell).BindingContext = item;

                // The parameter is the item, so selection can match it against ItemsSource.
                var itemGesture = new TapGestureRecognizer { Command = _selectedCommand, CommandParameter = item };

                AddGesture(view, itemGesture);

                return view;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Recurses so that taps on nested children also fire. Only Layout&lt;View&gt; containers
        /// are descended into.
        /// </summary>
        private void AddGesture(View view, TapGestureRecognizer gesture)
        {
            view.GestureRecognizers.Add(gesture);

            var layout = view as Layout<View>;

            if (layout == null)
                return;

            foreach (var child in layout.Children)
            {
                AddGesture(child, gesture);
            }
        }

        /// <summary>
        /// Raises the selected item changed event.
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        static void OnSelectedItemChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            var control = (ExtendedGrid)bindable;

            // Reference comparison on object.
            if (newValue == oldValue) return;

            // Null is ignored, so clearing SelectedItem at the end does not recurse.
            if (newValue != null)
            {
                control.SetSelectedItems(newValue);
            }
        }

        /// <summary>
        /// Sets the selected items.
        /// </summary>
        /// <param name="selectedItem">Selected item.</param>
        private void SetSelectedItems(object selectedItem)
        {
            // Items that are not ISelectable are skipped and do not count toward the index.
            var selectables = ItemsSource.OfType<ISelectable>();

            int selectedIndex = 0;
            int currentIndex = -1;

            foreach (var selectable in selectables)
            {
                // Every other selectable is deselected, so at most the matching items stay
                // selected.
                selectable.IsSelected = (selectable == selectedItem);

                if (selectable == selectedItem)
                    currentIndex = selectedIndex;

                selectedIndex++;
            }

            // Raised even when nothing matched, in which case currentIndex stays -1.
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);

            if (SelectedGridItemCommand != null && SelectedGridItemCommand.CanExecute(null) && _allowClick)
            {
                SelectedGridItemCommand.Execute(currentIndex);
                _allowClick = false;
            }

            // Started on every selection, whether or not the command ran. Returning false makes it
            // fire once.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                _allowClick = true;
                return false;
            });

            // Reset so that picking the same value again still counts as a change.
            SelectedItem = null;
        }
    }
}
