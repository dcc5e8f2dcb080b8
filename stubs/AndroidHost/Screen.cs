// The device's screen, as text: the app's pages (title, toolbar, the visible views' texts, entries,
// switches, pickers, list rows), the open dialogs (Android's and Acr.UserDialogs'), toasts, the
// loading overlay and the status bar's notifications. What the user can touch is numbered; each
// number keeps the touches that the element takes (none when it is disabled), through the
// controls' own calls or the stand-ins' device calls (RaiseItemTapped, Swipe, Pull, Deliver...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Toast = Android.Widget.Toast;
using Acr.UserDialogs;
using Firebase.Messaging;
using Refractored.XamForms.PullToRefresh;
using Syncfusion.ListView.XForms;
using Syncfusion.RangeNavigator.XForms;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.SfRangeSlider.XForms;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    /// <summary>Something on the screen that the user can touch, and the touches it takes.</summary>
    sealed class Target
    {
        public string Text;
        public Action Tap;
        public Action<string> Type;
        public Action Toggle;
        public Action<string> Pick;
        public Action<bool, double> Swipe;
        public Func<string, string, bool> Call;
        public Action<string> Load;
    }

    /// <summary>An open dialog: its texts, its buttons and how the user answers it.</summary>
    sealed class Dialog
    {
        public string Title;
        public string Message;
        public IReadOnlyList<string> Buttons;
        public bool HasTextField;
        public string Text;
        public Action<string, string> Answer;
    }

    sealed class Screen
    {
        readonly List<Target> targets = new List<Target>();
        readonly StringBuilder text = new StringBuilder();
        bool inTouchable;
        bool disabled;
        static bool watchingToasts;
        static readonly List<object> newToasts = new List<object>();

        public IReadOnlyList<Target> Targets => targets;

        public List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>Whether the app shows that it is working (a busy page or a running indicator).</summary>
        public bool Loading { get; private set; }

        public override string ToString() => text.ToString();

        /// <summary>Reads the screen, on the main thread; toasts are gone once shown.</summary>
        public static Screen Capture(bool show)
        {
            var screen = new Screen();
            screen.Build(show);
            return screen;
        }

        void Line(int depth, string line) => text.Append(' ', depth * 2).AppendLine(line);

        Target Add(int depth, string line, Target target)
        {
            if (disabled)
            {
                // No touch reaches it; a web page's own calls and loads are not touches.
                target = new Target { Call = target.Call, Load = target.Load };
                line += " (disabled)";
            }
            targets.Add(target);
            target.Text = line;
            Line(depth, "[" + targets.Count + "] " + line);
            return target;
        }

        void Build(bool show)
        {
            var app = Application.Current;
            if (ActivityThread.Current == null || app == null)
            {
                Line(0, "(home screen)");
            }
            else if (ActivityThread.InBackground)
            {
                Line(0, "(home screen; the app runs in the background)");
            }
            else
            {
                BuildPages(app);
            }
            foreach (var alert in AlertDialog.Showing)
            {
                Dialogs.Add(new Dialog { Title = alert.Title, Message = alert.Message, Buttons = alert.Buttons, HasTextField = alert.HasTextField, Text = alert.Text, Answer = alert.Answer });
            }
            var dialogs = UserDialogs.Instance;
            lock (dialogs.Dialogs)
            {
                foreach (var pending in dialogs.Dialogs)
                {
                    Dialogs.Add(new Dialog
                    {
                        Title = pending.Title, Message = pending.Message, Buttons = new[] { pending.CancelText, pending.OkText },
                        HasTextField = pending.IsPrompt, Text = pending.Text, Answer = (button, typed) => pending.Answer(button == pending.OkText, typed),
                    });
                }
            }
            if (dialogs.Loading != null)
            {
                Loading = true;
                Line(0, "(loading) " + dialogs.Loading);
            }
            foreach (var dialog in Dialogs)
            {
                Line(0, "+-- " + dialog.Title);
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    Line(0, "|   " + dialog.Message);
                }
                if (dialog.HasTextField)
                {
                    Line(0, "|   text: " + dialog.Text);
                }
                Line(0, "+-- answer: " + string.Join(" | ", dialog.Buttons));
            }
            foreach (var toast in show ? Toast.TakeShown() : new string[0])
            {
                Line(0, "(toast) " + toast);
            }
            lock (dialogs.Toasts)
            {
                if (!watchingToasts)
                {
                    // A toast that came and went since the last screen is shown too.
                    watchingToasts = true;
                    dialogs.Toasts.CollectionChanged += (sender, e) => newToasts.AddRange(e.NewItems?.Cast<object>() ?? new object[0]);
                }
                foreach (var toast in newToasts.Union(dialogs.Toasts))
                {
                    Line(0, "(toast) " + toast);
                }
                if (show)
                {
                    newToasts.Clear();
                }
            }
            foreach (var posted in NotificationManager.Posted)
            {
                Line(0, "(notification " + posted.Key + ") " + posted.Value.Title + ": " + posted.Value.Text);
            }
            var topics = FirebaseMessaging.Instance.Topics;
            if (topics.Count > 0)
            {
                Line(0, "(push topics: " + string.Join(", ", topics) + ")");
            }
        }

        void BuildPages(Application app)
        {
            var pages = Platform.OnScreen(app);
            var page = pages.LastOrDefault();
            if (page == null)
            {
                Line(0, "(blank)");
                return;
            }
            Loading = pages.Any(p => p.IsBusy);
            Line(0, "== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + (Loading ? " (busy)" : "") + " ==");
            var flyout = pages.OfType<FlyoutPage>().LastOrDefault();
            if (flyout != null)
            {
                // A drawer locked closed (IsGestureEnabled false) does not open from its button.
                Add(0, "(menu " + (flyout.IsPresented ? "open" : flyout.IsGestureEnabled ? "closed" : "locked") + ")",
                    new Target { Tap = () => flyout.IsPresented = !flyout.IsPresented && flyout.IsGestureEnabled });
            }
            foreach (var item in pages.SelectMany(p => p.ToolbarItems).Distinct())
            {
                var controller = (IMenuItemController)item;
                Add(0, "(toolbar) " + (string.IsNullOrEmpty(item.Text) ? item.IconImageSource?.ToString() : item.Text), new Target { Tap = controller.Activate });
            }
            foreach (var tabbed in pages.OfType<TabbedPage>())
            {
                foreach (var tab in tabbed.Children)
                {
                    Add(0, "(tab) " + tab.Title + (tab == tabbed.CurrentPage ? " *" : ""), new Target { Tap = () => tabbed.CurrentPage = tab });
                }
            }
            Line(0, "");
            Walk(flyout != null && flyout.IsPresented ? flyout.Flyout : page, 0, false);
        }

        /// <summary>
        /// Shows an element and what is inside it. Inside a row or another touchable container
        /// (quiet), the labels are already in the container's line and are not repeated.
        /// </summary>
        void Walk(Element element, int depth, bool quiet)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is VisualElement control && !control.IsEnabled && !disabled)
            {
                // A disabled view and all inside it take no input (Android's renderer keeps the
                // finger from them), as the disabled settings cells don't.
                disabled = true;
                Walk(element, depth, quiet);
                disabled = false;
                return;
            }
            switch (element)
            {
                case ContentPage contentPage:
                    Walk(contentPage.Content, depth, quiet);
                    return;
                case Page _:
                    return;
                case Label label:
                    var labelText = label.FormattedText?.ToString() ?? label.Text;
                    if (Tappable(label) && !inTouchable && !string.IsNullOrWhiteSpace(labelText))
                    {
                        Add(depth, labelText, new Target { Tap = () => Tap(label) });
                    }
                    else if (!quiet && !string.IsNullOrWhiteSpace(labelText))
                    {
                        Line(depth, labelText);
                    }
                    return;
                case Button button:
                    Add(depth, "[" + (button.Text ?? button.ImageSource?.ToString()) + "]", new Target { Tap = button.SendClicked });
                    return;
                case ImageButton imageButton:
                    Add(depth, "[" + Name(imageButton) + "]", new Target { Tap = imageButton.SendClicked });
                    return;
                case Entry entry:
                    // Typing sets the whole text at once, so TextChanged fires once, unlike a
                    // device keyboard, which changes Text once per keystroke.
                    Add(depth, "entry " + entry.Placeholder + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text),
                        new Target { Type = value => { Focus(entry, true); entry.Text = value; Focus(entry, false); DoneKey(entry); } });
                    return;
                case Editor editor:
                    Add(depth, "editor " + editor.Placeholder + ": " + editor.Text, new Target { Type = value => { editor.Text = value; editor.SendCompleted(); } });
                    return;
                case SearchBar search:
                    Add(depth, "search " + search.Placeholder + ": " + search.Text, new Target { Type = value => { search.Text = value; search.OnSearchButtonPressed(); } });
                    return;
                case Switch toggle:
                    Add(depth, "switch " + (toggle.IsToggled ? "on" : "off"), new Target { Toggle = () => toggle.IsToggled = !toggle.IsToggled });
                    return;
                case CheckBox check:
                    Add(depth, "check " + (check.IsChecked ? "[x]" : "[ ]"), new Target { Toggle = () => check.IsChecked = !check.IsChecked });
                    return;
                case Picker picker:
                    Add(depth, "picker " + picker.Title + ": " + picker.SelectedItem + " {" + string.Join(" | ", picker.Items) + "}",
                        new Target { Pick = value => picker.SelectedIndex = Index(picker.Items, value) });
                    return;
                case DatePicker date:
                    Add(depth, "date: " + date.Date.ToString("yyyy-MM-dd"), new Target { Pick = value => date.Date = DateTime.Parse(value) });
                    return;
                case TimePicker time:
                    Add(depth, "time: " + time.Time.ToString(@"hh\:mm"), new Target { Pick = value => time.Time = TimeSpan.Parse(value) });
                    return;
                case Slider slider:
                    Add(depth, "slider " + slider.Minimum + ".." + slider.Maximum + ": " + slider.Value, new Target { Pick = value => slider.Value = double.Parse(value) });
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Loading = true;
                        Line(depth, "(loading...)");
                    }
                    return;
                case WebView web:
                    Line(depth, "(web page " + ((web.Source as UrlWebViewSource)?.Url ?? "") + ")");
                    return;
                case ZXingScannerView scanner:
                    if (Android.App.Application.Context.CheckSelfPermission(Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
                    {
                        Line(depth, "(camera: no permission)");
                        return;
                    }
                    Add(depth, "(camera " + (scanner.IsScanning && scanner.IsAnalyzing ? "scanning" : "paused") + ")", new Target { Type = text => scanner.Deliver(text) });
                    return;
                case SfListView sfList:
                    Rows(sfList, depth);
                    return;
                case SfPullToRefresh sfPull:
                    if (sfPull.IsEnabled && !sfPull.IsRefreshing)
                    {
                        Add(depth, "(pull to refresh)", new Target { Tap = () => sfPull.Pull() });
                    }
                    break;
                case PullToRefreshLayout pull:
                    if (pull.IsEnabled && !pull.IsRefreshing)
                    {
                        Add(depth, "(pull to refresh)", new Target { Tap = () => pull.Pull() });
                    }
                    break;
                case SfPicker sfPicker:
                    if (sfPicker.IsOpen)
                    {
                        var options = sfPicker.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                        Add(depth, "picker " + sfPicker.HeaderText + ": " + sfPicker.SelectedItem + " {" + string.Join(" | ", options) + "}",
                            new Target { Pick = value => sfPicker.Pick(options[Index(options.Select(o => o?.ToString()).ToList(), value)]) });
                    }
                    return;
                case SfCalendar calendar:
                    var range = calendar.SelectedRange as SelectionRange;
                    Add(depth, "calendar: " + (range == null ? "" : range.StartDate.ToString("yyyy-MM-dd") + " " + range.EndDate.ToString("yyyy-MM-dd")),
                        new Target { Pick = value => calendar.SelectedRange = new SelectionRange(Dates(value)[0], Dates(value)[1]) });
                    return;
                case SfDateTimeRangeNavigator navigator:
                    Add(depth, "range: " + navigator.ViewRangeStart + " - " + navigator.ViewRangeEnd,
                        new Target { Pick = value => { navigator.ViewRangeStart = Dates(value)[0]; navigator.ViewRangeEnd = Dates(value)[1]; } });
                    return;
                case SfRangeSlider rangeSlider:
                    Add(depth, "range " + rangeSlider.Minimum + ".." + rangeSlider.Maximum + ": " + rangeSlider.RangeStart + " " + rangeSlider.RangeEnd,
                        new Target { Pick = value => { var ends = value.Split(' '); rangeSlider.RangeStart = double.Parse(ends[0]); rangeSlider.RangeEnd = double.Parse(ends[1]); } });
                    return;
                case SfAutoComplete autoComplete:
                    Add(depth, "entry: " + autoComplete.Text + " {" + string.Join(" | ", autoComplete.Suggestions) + "}", new Target
                    {
                        Type = value =>
                        {
                            ((IElementController)autoComplete).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                            autoComplete.Text = value;
                            ((IElementController)autoComplete).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                        },
                    });
                    return;
                case SfPdfViewer pdf:
                    Line(depth, "(pdf document, " + pdf.PageCount + " pages)");
                    return;
                case SfChart chart:
                    Line(depth, "(chart, " + chart.Series.Count + " series)");
                    return;
                case HybridWebView hybrid:
                    // The address the web view is on, once its renderer has loaded it.
                    var native = (Platform.GetRenderer(hybrid) as HybridWebViewRenderer)?.Control;
                    var page = native?.Url ?? hybrid.Source?.ToString() ?? hybrid.Content ?? "";
                    Add(depth, "(web page " + (page.Length > 160 ? page.Substring(0, 160) + "..." : page) + ")", new Target { Call = hybrid.InvokeCallback, Load = native == null ? null : (Action<string>)native.LoadUrl });
                    return;
                case Image image:
                    if (Tappable(image) && !inTouchable)
                    {
                        Add(depth, "[" + Name(image) + "]", new Target { Tap = () => Tap(image) });
                    }
                    return;
                case ListView list:
                    if (list.IsPullToRefreshEnabled && list.RefreshAllowed && !list.IsRefreshing)
                    {
                        Add(depth, "(pull to refresh)", new Target { Tap = list.BeginRefresh });
                    }
                    Rows(list, depth);
                    return;
                case RefreshView refresh:
                    if (refresh.IsEnabled && !refresh.IsRefreshing)
                    {
                        Add(depth, "(pull to refresh)", new Target { Tap = () => refresh.IsRefreshing = true });
                    }
                    break;
                case ItemsView items:
                    Rows(items.ItemsSource, items.ItemTemplate, depth, item => () => (items as SelectableItemsView).SelectedItem = item);
                    return;
                case TableView table:
                    Rows(table, depth);
                    return;
            }
            bool touchable = element is View view && !quiet && Tappable(view);
            if (touchable)
            {
                // Its labels and the touchable things inside it are in its line.
                Add(depth, Texts(element), new Target { Tap = () => Tap((View)element) });
                quiet = inTouchable = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, depth, quiet);
            }
            inTouchable &= !touchable;
        }

        /// <summary>The user's finger on an entry focuses it; the keyboard's done key clears the focus.</summary>
        static void Focus(VisualElement element, bool focused) => ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        /// <summary>
        /// The keyboard's done key: an entry with a renderer of the app's (SMEntry) gets it as its
        /// native control's editor action, which that renderer listens to; another completes, as
        /// Forms' own entry renderer makes it.
        /// </summary>
        static void DoneKey(Entry entry)
        {
            if (Platform.GetRenderer(entry) is EntryRenderer renderer)
            {
                renderer.Control.OnEditorAction(renderer.Control.ImeOptions);
            }
            else
            {
                entry.SendCompleted();
            }
        }

        static int Index(IList<string> items, string value)
        {
            int index = items.IndexOf(items.FirstOrDefault(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase)));
            return index >= 0 ? index : int.Parse(value) - 1;
        }

        static DateTime[] Dates(string value) => value.Split(' ').Select(DateTime.Parse).ToArray();

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || view is MR.Gestures.Image
            || (view is MR.Gestures.StackLayout gestures && gestures.GetValue(MR.Gestures.StackLayout.TappedCommandProperty) != null);

        static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                tap.SendTapped(view);
            }
            Gestures(view);
        }

        /// <summary>
        /// MR.Gestures views see a touch that lands inside them, on an inner view too, so a finger
        /// on a touchable container reaches the gesture views it holds.
        /// </summary>
        static void Gestures(Element element)
        {
            (element as MR.Gestures.Image)?.RaiseTapped();
            (element as MR.Gestures.StackLayout)?.RaiseTapped();
            foreach (var inner in ((IElementController)element).LogicalChildren)
            {
                Gestures(inner);
            }
        }

        /// <summary>The texts of the labels inside an element, as one line.</summary>
        static string Texts(Element element)
        {
            var texts = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return;
                }
                if (e is Label label && !string.IsNullOrWhiteSpace(label.FormattedText?.ToString() ?? label.Text))
                {
                    texts.Add((label.FormattedText?.ToString() ?? label.Text).Trim());
                }
                foreach (var child in ((IElementController)e).LogicalChildren)
                {
                    Collect(child);
                }
            }
            Collect(element);
            return texts.Count > 0 ? string.Join(" | ", texts) : "(" + Name(element) + ")";
        }

        /// <summary>What names an element with no text: its automation id, or an image's file.</summary>
        static string Name(Element element)
        {
            if (!string.IsNullOrEmpty(element.AutomationId))
            {
                return element.AutomationId;
            }
            if (element is Image image && image.Source is FileImageSource file)
            {
                return file.File;
            }
            return ((IElementController)element).LogicalChildren.Select(Name).FirstOrDefault(n => n != "touchable") ?? "touchable";
        }

        void Rows(ListView list, int depth)
        {
            if (list.Header is View header)
            {
                Walk(header, depth, false);
            }
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    Line(depth, "-- " + list.GetDisplayTextFromGroup(cells.GetGroup(g).BindingContext));
                    var group = cells.GetGroup(g);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        Row(group[i], depth, () => list.NotifyRowTapped(groupIndex, index, group[index]));
                    }
                }
            }
            else
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    int index = i;
                    Row(cells[i], depth, () => list.NotifyRowTapped(index, cells[index]));
                }
            }
            if (list.Footer is View footer)
            {
                Walk(footer, depth, false);
            }
        }

        void Rows(SfListView list, int depth)
        {
            var views = (list.Content as Layout<View>)?.Children;
            var items = list.DataSource.DisplayItems;
            for (int i = 0; i < items.Count; i++)
            {
                int index = i;
                var view = views != null && i < views.Count ? views[i] : null;
                if (view != null && !view.IsVisible)
                {
                    continue;
                }
                Add(depth, "row: " + (view == null ? items[i]?.ToString() : Texts(view)), new Target
                {
                    Tap = () => list.RaiseItemTapped(index),
                    Swipe = (left, offset) => list.Swipe(index, left ? Syncfusion.ListView.XForms.SwipeDirection.Left : Syncfusion.ListView.XForms.SwipeDirection.Right, offset),
                });
                if (view != null)
                {
                    Walk(view, depth + 1, true);
                }
            }
            if (items.Count > 0)
            {
                Add(depth, "(scroll to the end)", new Target { Tap = () => list.ScrollToRow(items.Count - 1) });
            }
        }

        void Rows(TableView table, int depth)
        {
            var model = ((ITableViewController)table).Model;
            for (int s = 0; s < model.GetSectionCount(); s++)
            {
                Line(depth, "-- " + model.GetSectionTitle(s));
                for (int r = 0; r < model.GetRowCount(s); r++)
                {
                    int section = s, row = r;
                    Row((Cell)model.GetItem(s, r), depth, () => model.RowSelected(section, row));
                }
            }
        }

        void Rows(IEnumerable items, DataTemplate template, int depth, Func<object, Action> tap)
        {
            foreach (var item in items?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, null) : template)?.CreateContent();
                if (content is Cell cell)
                {
                    cell.BindingContext = item;
                    Row(cell, depth, tap(item));
                }
                else if (content is View view)
                {
                    view.BindingContext = item;
                    Add(depth, "row: " + Texts(view), new Target { Tap = tap(item) });
                    Walk(view, depth + 1, true);
                }
                else
                {
                    Add(depth, "row: " + item, new Target { Tap = tap(item) });
                }
            }
        }

        void Row(Cell cell, int depth, Action tap)
        {
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                if (!viewCell.View.IsVisible)
                {
                    return;
                }
                // A row whose view takes taps itself gets the finger, as on the device.
                Add(depth, "row: " + Texts(viewCell.View), new Target { Tap = Tappable(viewCell.View) ? () => Tap(viewCell.View) : tap });
                Walk(viewCell.View, depth + 1, true);
            }
            else if (cell is SwitchCell switchCell)
            {
                Add(depth, "row: " + switchCell.Text + ": " + (switchCell.On ? "on" : "off") + (cell.IsEnabled ? "" : " (disabled)"),
                    cell.IsEnabled ? new Target { Tap = tap, Toggle = () => switchCell.On = !switchCell.On } : new Target());
            }
            else if (cell is EntryCell entryCell)
            {
                Add(depth, "row: " + entryCell.Label + ": " + entryCell.Text + (cell.IsEnabled ? "" : " (disabled)"),
                    cell.IsEnabled ? new Target { Tap = tap, Type = value => { entryCell.Text = value; entryCell.SendCompleted(); } } : new Target());
            }
            else if (cell is TextCell textCell)
            {
                Add(depth, "row: " + textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " - " + textCell.Detail), new Target { Tap = tap });
            }
        }
    }
}
