// Stand-in for Android.App.AlertDialog: a dialog over the app with a title, a message, buttons and,
// when asked for, a text field. Show puts it on the screen; the user's answer (a button, and the
// text typed) closes it and goes back to whoever opened it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    public class AlertDialog
    {
        static readonly List<AlertDialog> showing = new List<AlertDialog>();
        readonly Action<string, string> answered;

        public AlertDialog(string title, string message, IEnumerable<string> buttons, Action<string, string> answered, bool hasTextField = false, string text = null)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            HasTextField = hasTextField;
            Text = text;
            this.answered = answered;
        }

        /// <summary>The dialogs on the screen, the newest last.</summary>
        public static IReadOnlyList<AlertDialog> Showing
        {
            get { lock (showing) return showing.ToList(); }
        }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        public bool HasTextField { get; }

        public string Text { get; }

        public void Show()
        {
            lock (showing) showing.Add(this);
        }

        /// <summary>The user presses a button, after typing the text if the dialog has a field.</summary>
        public void Answer(string button, string text = null)
        {
            lock (showing)
            {
                if (!showing.Remove(this))
                {
                    return;
                }
            }
            answered(button, text);
        }
    }
}
