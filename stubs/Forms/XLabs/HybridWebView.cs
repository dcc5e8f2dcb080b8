// Stand-in for XLabs.Forms.Controls.HybridWebView (XLabs.Forms 2.x). No page loads and no
// JavaScript runs here (that is the renderer's and the device's): the view keeps its Source, the
// HTML given to LoadContent, the scripts injected and the functions called, in order, and the
// callbacks registered by name, which the device stand-in or a test calls with InvokeCallback and
// tells a page has loaded with OnLoadFinished.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using XLabs.Serialization;

namespace XLabs.Forms.Controls
{
    public class HybridWebView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(Uri), typeof(HybridWebView));

        private readonly IJsonSerializer jsonSerializer;
        private readonly Dictionary<string, Action<string>> callbacks = new Dictionary<string, Action<string>>();
        private string content;

        public HybridWebView() : this(new XLabs.Serialization.JsonNET.JsonSerializer())
        {
        }

        public HybridWebView(IJsonSerializer jsonSerializer)
        {
            this.jsonSerializer = jsonSerializer;
        }

        public event EventHandler LoadFinished;

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>The HTML last given to LoadContent (raises PropertyChanged).</summary>
        public string Content
        {
            get { return content; }
            private set
            {
                content = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Each script injected and each function call, as JavaScript text, in order.</summary>
        public ObservableCollection<string> Scripts { get; } = new ObservableCollection<string>();

        public IList<string> CallbackNames
        {
            get
            {
                lock (callbacks)
                    return callbacks.Keys.ToList();
            }
        }

        public void RegisterCallback(string name, Action<string> action)
        {
            lock (callbacks)
                callbacks[name] = action;
        }

        public void InjectJavaScript(string script)
        {
            Scripts.Add(script);
        }

        /// <summary>Adds "funcName(args);", each argument written as JSON.</summary>
        public void CallJsFunction(string funcName, params object[] parameters)
        {
            Scripts.Add(funcName + "(" + string.Join(",", parameters.Select(jsonSerializer.Serialize)) + ");");
        }

        public void LoadContent(string content)
        {
            Content = content;
        }

        /// <summary>
        /// What the page's Native(name, data) call does: runs the callback registered under
        /// name; false when there is none.
        /// </summary>
        public bool InvokeCallback(string name, string data)
        {
            Action<string> action;
            lock (callbacks)
            {
                if (!callbacks.TryGetValue(name, out action))
                    return false;
            }
            action(data);
            return true;
        }

        public void OnLoadFinished()
        {
            LoadFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
