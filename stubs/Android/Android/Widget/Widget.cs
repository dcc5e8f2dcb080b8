// Stand-in for Android.Widget (TextView, EditText, ListView, Toast) and Android.Text.InputTypes: the
// text views renderers style, whose editor action (the keyboard's action key, which the device
// presses) reaches their listeners, and toasts, which the screen shows until it has been read.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        TextFlagNoSuggestions = 0x80000,
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public Typeface Typeface { get; set; }

        public float TextSize { get; set; }

        public GravityFlags Gravity { get; set; }

        public InputTypes InputType { get; set; }

        public ImeAction ImeOptions { get; set; }

        public void SetHintTextColor(Color color)
        {
        }

        /// <summary>The input method's action key: the editor action listeners are told.</summary>
        public virtual void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs());

        public class EditorActionEventArgs : EventArgs
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast
    {
        static readonly List<string> shown = new List<string>();
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            lock (shown) shown.Add(text);
        }

        /// <summary>The toasts shown since the last call; once read they are gone.</summary>
        public static IReadOnlyList<string> TakeShown()
        {
            lock (shown)
            {
                var texts = shown.ToArray();
                shown.Clear();
                return texts;
            }
        }
    }
}
