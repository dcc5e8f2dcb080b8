// Stand-in for Syncfusion.SfAutoComplete.XForms (Syncfusion.Xamarin.SfAutoComplete): a text field
// that offers the AutoCompleteSource entries starting with the typed text (all of them on focus
// with no text, when ShowSuggestionsOnFocus is set) and raises FocusChanged when it gains or loses
// the focus (IsFocused, which the device stand-in sets as a renderer does). In Suggest mode the
// text is left as typed. Drawing is a renderer's job: none here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public enum AutoCompleteMode
    {
        Suggest
    }

    public enum SuggestionBoxPlacement
    {
        Bottom
    }

    public class SfAutoComplete : View
    {
        public SfAutoComplete()
        {
            Focused += (sender, e) => FocusChanged?.Invoke(this, new FocusChangedEventArgs(true));
            Unfocused += (sender, e) => FocusChanged?.Invoke(this, new FocusChangedEventArgs(false));
        }

        public event EventHandler<FocusChangedEventArgs> FocusChanged;

        public string Text { get; set; } = string.Empty;
        public IEnumerable AutoCompleteSource { get; set; }
        public AutoCompleteMode AutoCompleteMode { get; set; }
        public bool ShowSuggestionsOnFocus { get; set; }
        public SuggestionBoxPlacement SuggestionBoxPlacement { get; set; }
        public double TextSize { get; set; }

        /// <summary>The entries the suggestion box shows for the current text.</summary>
        public IReadOnlyList<string> Suggestions
        {
            get
            {
                var items = AutoCompleteSource?.Cast<object>().Select(item => item?.ToString()) ?? Enumerable.Empty<string>();
                if (string.IsNullOrEmpty(Text))
                {
                    return ShowSuggestionsOnFocus && IsFocused ? items.ToList() : new List<string>();
                }
                return items.Where(item => item != null && item.StartsWith(Text, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
        }
    }

    public class FocusChangedEventArgs : EventArgs
    {
        internal FocusChangedEventArgs(bool hasFocus)
        {
            HasFocus = hasFocus;
        }

        public bool HasFocus { get; }
    }
}
