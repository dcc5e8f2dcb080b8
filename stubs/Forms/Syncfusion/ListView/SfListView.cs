// Stand-in for Syncfusion.ListView.XForms (Syncfusion.Xamarin.SfListView): SfListView and the
// types its callers name. The list makes one row per item from ItemTemplate (a DataTemplateSelector
// too) with BindingContext = item, keeps the selection, and raises the tap and swipe events; the
// device stand-in drives it through RaiseItemTapped, Swipe and ScrollToRow. Drawing is a renderer's
// job: none here.
using System;
using System.Collections;
using System.Collections.Specialized;
using Syncfusion.GridCommon.ScrollAxis;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        Height,
        DynamicHeight
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum SwipeDirection
    {
        Left,
        Right
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);

        readonly StackLayout rows = new StackLayout { Spacing = 0 };
        DataTemplate itemTemplate;

        public SfListView()
        {
            Content = rows;
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipingEventArgs> Swiping;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                ResetRows();
            }
        }

        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate FooterTemplate { get; set; }
        public bool IsStickyHeader { get; set; }
        public bool IsStickyFooter { get; set; }
        public DataTemplate LeftSwipeTemplate { get; set; }
        public DataTemplate RightSwipeTemplate { get; set; }
        public bool AllowSwiping { get; set; }
        public double SwipeOffset { get; set; }
        public double SwipeThreshold { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public Color SelectionBackgroundColor { get; set; }

        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();

        // Read by the app through reflection (GetRuntimeProperties), as the real control's.
        internal VisualContainer VisualContainer { get; } = new VisualContainer();

        /// <summary>
        /// Closes an open swipe view. This stand-in draws none, so no row stays open.
        /// </summary>
        public void ResetSwipe(bool animate = true)
        {
        }

        /// <summary>
        /// A tap on row <paramref name="index"/> (device stand-in): raises ItemTapped with the row's item,
        /// then selects it unless SelectionMode is None.
        /// </summary>
        public void RaiseItemTapped(int index)
        {
            var item = DataSource.Items[index];
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
            if (SelectionMode != SelectionMode.None)
            {
                SelectedItem = item;
            }
        }

        /// <summary>
        /// A swipe of row <paramref name="index"/> that is released at <paramref name="offset"/> (device
        /// stand-in). Swiping left uncovers RightSwipeTemplate and right LeftSwipeTemplate, so a side with
        /// no template does not move; a handler may cancel the swipe in SwipeStarted. Returns whether
        /// the row moved.
        /// </summary>
        public bool Swipe(int index, SwipeDirection direction, double offset)
        {
            var template = direction == SwipeDirection.Left ? RightSwipeTemplate : LeftSwipeTemplate;
            if (!AllowSwiping || template == null || index < 0 || index >= DataSource.Items.Count)
            {
                return false;
            }
            var started = new SwipeStartedEventArgs(index, direction);
            SwipeStarted?.Invoke(this, started);
            if (started.Cancel)
            {
                return false;
            }
            offset = Math.Min(Math.Abs(offset), SwipeOffset);
            Swiping?.Invoke(this, new SwipingEventArgs(index, direction, offset));
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(index, offset));
            return true;
        }

        /// <summary>
        /// Scrolls so that row <paramref name="index"/> is the last one shown (device stand-in); as a
        /// finger's scroll does, it passes each row on the way, raising the scroll axis' Changed event.
        /// </summary>
        public void ScrollToRow(int index)
        {
            var scrollRows = VisualContainer.ScrollRows;
            index = Math.Max(-1, Math.Min(index, DataSource.Items.Count - 1));
            int step = Math.Sign(index - scrollRows.LastBodyVisibleLineIndex);
            do
            {
                scrollRows.SetLastBodyVisibleLineIndex(scrollRows.LastBodyVisibleLineIndex + step, true);
            }
            while (scrollRows.LastBodyVisibleLineIndex != index);
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }
            ResetRows();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    InsertRow(e.NewStartingIndex + i, e.NewItems[i]);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                {
                    DataSource.Items.RemoveAt(e.OldStartingIndex);
                    rows.Children.RemoveAt(e.OldStartingIndex);
                }
            }
            else
            {
                ResetRows();
                return;
            }
            ClampScroll();
        }

        void ResetRows()
        {
            DataSource.Items.Clear();
            rows.Children.Clear();
            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    InsertRow(DataSource.Items.Count, item);
                }
            }
            ClampScroll();
        }

        void InsertRow(int index, object item)
        {
            var template = itemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : itemTemplate;
            var content = template?.CreateContent();
            var view = content as View;
            if (content is ViewCell cell)
            {
                cell.BindingContext = item;
                cell.Parent = this;
                view = cell.View;
            }
            view = view ?? new Label { Text = item?.ToString() };
            DataSource.Items.Insert(index, item);
            rows.Children.Insert(index, view);
            view.BindingContext = item;
        }

        void ClampScroll()
        {
            var scrollRows = VisualContainer.ScrollRows;
            scrollRows.SetLastBodyVisibleLineIndex(Math.Min(scrollRows.LastBodyVisibleLineIndex, DataSource.Items.Count - 1), false);
        }
    }

    public class VisualContainer
    {
        // Read by the app through reflection (GetRuntimeProperties), as the real control's.
        internal ScrollAxisBase ScrollRows { get; } = new ScrollAxisBase();
    }

    public class ItemTappedEventArgs : EventArgs
    {
        internal ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        internal SwipeStartedEventArgs(int itemIndex, SwipeDirection swipeDirection)
        {
            ItemIndex = itemIndex;
            SwipeDirection = swipeDirection;
        }

        public int ItemIndex { get; }
        public SwipeDirection SwipeDirection { get; }
        public bool Cancel { get; set; }
    }

    public class SwipingEventArgs : EventArgs
    {
        internal SwipingEventArgs(int itemIndex, SwipeDirection swipeDirection, double swipeOffSet)
        {
            ItemIndex = itemIndex;
            SwipeDirection = swipeDirection;
            SwipeOffSet = swipeOffSet;
        }

        public int ItemIndex { get; }
        public SwipeDirection SwipeDirection { get; }
        public double SwipeOffSet { get; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        internal SwipeEndedEventArgs(int itemIndex, double swipeOffset)
        {
            ItemIndex = itemIndex;
            SwipeOffset = swipeOffset;
        }

        public int ItemIndex { get; }
        public double SwipeOffset { get; set; }
    }
}
