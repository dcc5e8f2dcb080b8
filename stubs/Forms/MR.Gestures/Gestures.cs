// Stand-in for MR.Gestures (commercial, 1.x/2.x): the Xamarin.Forms views with gesture events and
// commands the app uses. There is no touch screen: the device stand-in or a test calls RaiseTapped,
// RaiseLongPressed, RaiseDown or RaiseUp, which raise the view's event and run its bound command. The
// licence key is the Android part's (MR.Gestures.Android.Settings), which runs them unlicensed.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class TapEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The command properties, one set for every view, so a command bound through any of the
    /// views' *CommandProperty fields is the one its gesture runs.
    /// </summary>
    public static class GestureCommands
    {
        public static readonly BindableProperty TappedCommandProperty = Create("TappedCommand");
        public static readonly BindableProperty LongPressedCommandProperty = Create("LongPressedCommand");
        public static readonly BindableProperty DownCommandProperty = Create("DownCommand");
        public static readonly BindableProperty UpCommandProperty = Create("UpCommand");

        private static BindableProperty Create(string name)
        {
            return BindableProperty.Create(name, typeof(ICommand), typeof(Element));
        }

        internal static void Raise(BindableObject view, BindableProperty command, EventArgs args)
        {
            var cmd = (ICommand)view.GetValue(command);
            if (cmd != null && cmd.CanExecute(args))
                cmd.Execute(args);
        }
    }

    public class Image : Xamarin.Forms.Image
    {
        public event EventHandler<TapEventArgs> Tapped;

        public void RaiseTapped() => Tapped?.Invoke(this, new TapEventArgs());
    }

    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public static readonly BindableProperty TappedCommandProperty = GestureCommands.TappedCommandProperty;
        public static readonly BindableProperty LongPressedCommandProperty = GestureCommands.LongPressedCommandProperty;
        public static readonly BindableProperty DownCommandProperty = GestureCommands.DownCommandProperty;
        public static readonly BindableProperty UpCommandProperty = GestureCommands.UpCommandProperty;

        public void RaiseTapped() => GestureCommands.Raise(this, TappedCommandProperty, new TapEventArgs());

        public void RaiseLongPressed() => GestureCommands.Raise(this, LongPressedCommandProperty, EventArgs.Empty);

        public void RaiseDown() => GestureCommands.Raise(this, DownCommandProperty, EventArgs.Empty);

        public void RaiseUp() => GestureCommands.Raise(this, UpCommandProperty, EventArgs.Empty);
    }

    public class ViewCell : Xamarin.Forms.ViewCell
    {
        public static readonly BindableProperty TappedCommandProperty = GestureCommands.TappedCommandProperty;

        public void RaiseTapped() => GestureCommands.Raise(this, TappedCommandProperty, new TapEventArgs());
    }

    public class ListView : Xamarin.Forms.ListView
    {
        public ListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }
    }

    public class ScrollView : Xamarin.Forms.ScrollView
    {
    }
}
