// Stand-in for the renderers of Xamarin.Forms.Platform.Android that the app derives from
// (VisualElementRenderer, ViewRenderer, the label, entry, picker, date, time, table view, cell and
// navigation page renderers), ElementChangedEventArgs, ViewInitializedEventArgs and ToAndroid. They
// keep their element and make their native control, which nothing draws: the headless platform puts
// pages on the screen without renderers, but for the web views'.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Support.V4.App;
using Android.Widget;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class ViewInitializedEventArgs : EventArgs
    {
        public VisualElement View { get; set; }

        public AView NativeView { get; set; }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
    }

    public class VisualElementRenderer<TElement> : AViewGroup, IDisposable where TElement : VisualElement
    {
        protected VisualElementRenderer() : this(Forms.Context)
        {
        }

        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        /// <summary>What the platform does when it makes the renderer of an element.</summary>
        public void SetElement(TElement element)
        {
            // Unlike Forms, which throws on a null element, sets Element first and unhooks the old
            // element, this stub sets Element only in the base OnElementChanged and leaves the old
            // handler attached.
            OnElementChanged(new ElementChangedEventArgs<TElement>(Element, element));
            element.PropertyChanged += OnElementPropertyChanged;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            Element = e.NewElement;
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Empty here; Forms' renderer releases its element and views.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose() => Dispose(true);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer()
        {
        }

        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; protected set; }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            // A bare TextView that gets none of the label's text, unlike Forms' renderer.
            Control = Control ?? new TextView(Context);
            base.OnElementChanged(e);
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            Control = Control ?? new FormsEditText(Context);
            base.OnElementChanged(e);
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            Control = Control ?? new EditText(Context);
            base.OnElementChanged(e);
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            Control = Control ?? new EditText(Context);
            base.OnElementChanged(e);
        }
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, EditText>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            Control = Control ?? new EditText(Context);
            base.OnElementChanged(e);
        }
    }

    public class TableViewModelRenderer
    {
        /// <summary>
        /// Ignores its arguments; in Forms this is the adapter over the table's cells.
        /// </summary>
        public TableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view)
        {
        }
    }

    public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
    {
        protected virtual TableViewModelRenderer GetModelRenderer(global::Android.Widget.ListView listView, TableView view) =>
            new TableViewModelRenderer(Context, listView, view);
    }

    public class CellRenderer
    {
        protected Cell Cell { get; set; }

        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context)
        {
            Cell = item;
            return convertView ?? new AView(context);
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
    }

    public class TextCellRenderer : CellRenderer
    {
    }

    public class EntryCellRenderer : CellRenderer
    {
    }

    public class SwitchCellRenderer : CellRenderer
    {
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        /// <summary>
        /// Empty here; Forms' renderer sets a transition for pushes and pops.
        /// </summary>
        protected virtual void SetupPageTransition(FragmentTransaction transaction, bool isPush)
        {
        }
    }
}
