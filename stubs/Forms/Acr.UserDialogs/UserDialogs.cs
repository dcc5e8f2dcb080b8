// Stand-in for Acr.UserDialogs 6.x (UserDialogs.Instance, IUserDialogs and the configs the app
// passes). Nothing is drawn: every dialog, toast and loading overlay the app opens is kept in
// UserDialogs.Instance, where the device's screen (stubs/AndroidHost) or a test reads it, and a
// dialog waits until one of them answers it. UserDialogs.Init(activity) is the Android part's.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Splat;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        Number
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public Action<bool> OnAction { get; set; }

        public ConfirmConfig SetAction(Action<bool> action)
        {
            OnAction = action;
            return this;
        }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public InputType InputType { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; private set; }
        public string Value { get; private set; }
    }

    public interface IUserDialogs
    {
        void ShowImage(IBitmap image, string message, int timeoutMillis);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        IDisposable Confirm(ConfirmConfig config);
        Task<PromptResult> PromptAsync(PromptConfig config);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static UserDialogsImpl Instance { get; set; } = new UserDialogsImpl();
    }

    /// <summary>
    /// An open confirm or prompt, as the screen shows it. Answer it where the app's UI runs
    /// (Device.BeginInvokeOnMainThread): the app's answer handler runs there.
    /// </summary>
    public class PendingDialog : IDisposable
    {
        private readonly UserDialogsImpl owner;
        private readonly Action<bool, string> onAnswer;

        internal PendingDialog(UserDialogsImpl owner, bool isPrompt, string title, string message, string okText,
            string cancelText, string text, InputType inputType, Action<bool, string> onAnswer)
        {
            this.owner = owner;
            this.onAnswer = onAnswer;
            IsPrompt = isPrompt;
            Title = title;
            Message = message;
            OkText = okText ?? "OK";
            CancelText = cancelText ?? "Cancel";
            Text = text;
            InputType = inputType;
        }

        public bool IsPrompt { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string OkText { get; private set; }
        public string CancelText { get; private set; }
        /// <summary>The prompt's text as it opens.</summary>
        public string Text { get; private set; }
        public InputType InputType { get; private set; }

        /// <summary>
        /// Closes the dialog with OK (true) or Cancel; a prompt returns text, or its opening Text
        /// when text is null.
        /// </summary>
        public void Answer(bool ok, string text = null)
        {
            if (owner.Close(this))
                onAnswer(ok, text ?? Text);
        }

        /// <summary>Closes the dialog unanswered, as disposing Acr's dialog does.</summary>
        public void Dispose()
        {
            owner.Close(this);
        }

        public override string ToString() => Title + ": " + Message + " [" + OkText + "|" + CancelText + "]";
    }

    public class Toast
    {
        public Toast(IBitmap image, string message, int timeoutMillis)
        {
            Image = image;
            Message = message;
            TimeoutMillis = timeoutMillis;
        }

        public IBitmap Image { get; private set; }
        public string Message { get; private set; }
        public int TimeoutMillis { get; private set; }

        public override string ToString() => "[" + Image + "] " + Message;
    }

    public class UserDialogsImpl : IUserDialogs, INotifyPropertyChanged
    {
        private string loading;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The open dialogs, oldest first; changed under lock (Dialogs).</summary>
        public ObservableCollection<PendingDialog> Dialogs { get; } = new ObservableCollection<PendingDialog>();

        /// <summary>The toasts on screen; each goes when its time is up. Changed under lock (Toasts).</summary>
        public ObservableCollection<Toast> Toasts { get; } = new ObservableCollection<Toast>();

        /// <summary>The loading overlay's title while it shows, else null.</summary>
        public string Loading
        {
            get { return loading; }
            private set
            {
                loading = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Loading)));
            }
        }

        public void ShowImage(IBitmap image, string message, int timeoutMillis)
        {
            var toast = new Toast(image, message, timeoutMillis);
            lock (Toasts)
                Toasts.Add(toast);
            Task.Delay(timeoutMillis).ContinueWith(t =>
            {
                lock (Toasts)
                    Toasts.Remove(toast);
            });
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Open(new PendingDialog(this, false, title, message, okText, cancelText, null, InputType.Default,
                (ok, text) => answer.SetResult(ok)));
            return answer.Task;
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            return Open(new PendingDialog(this, false, config.Title, config.Message, config.OkText, config.CancelText, null,
                InputType.Default, (ok, text) => config.OnAction?.Invoke(ok)));
        }

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var answer = new TaskCompletionSource<PromptResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            Open(new PendingDialog(this, true, config.Title, config.Message, null, null, config.Text, config.InputType,
                (ok, text) => answer.SetResult(new PromptResult(ok, text))));
            return answer.Task;
        }

        public void ShowLoading(string title = null)
        {
            Loading = title ?? "";
        }

        public void HideLoading()
        {
            Loading = null;
        }

        private PendingDialog Open(PendingDialog dialog)
        {
            lock (Dialogs)
                Dialogs.Add(dialog);
            return dialog;
        }

        internal bool Close(PendingDialog dialog)
        {
            lock (Dialogs)
                return Dialogs.Remove(dialog);
        }
    }
}
