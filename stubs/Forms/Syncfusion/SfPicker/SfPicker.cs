// Stand-in for Syncfusion.SfPicker.XForms (Syncfusion.Xamarin.SfPicker): a picker dialog that shows
// ItemsSource while IsOpen and keeps the chosen SelectedItem; the device stand-in chooses with
// Pick, which closes the dialog and raises OkButtonClicked. Drawing is a renderer's job: none here.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Dialog
    }

    public class SfPicker : View
    {
        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;

        public IEnumerable ItemsSource { get; set; }
        public object SelectedItem { get; set; }
        public bool IsOpen { get; set; }
        public string HeaderText { get; set; }
        public PickerMode PickerMode { get; set; }
        public double PickerHeight { get; set; }
        public double PickerWidth { get; set; }
        public bool ShowFooter { get; set; }

        /// <summary>
        /// The user chooses <paramref name="item"/> and taps OK (device stand-in).
        /// </summary>
        public void Pick(object item)
        {
            SelectedItem = item;
            IsOpen = false;
            OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs());
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        internal SelectionChangedEventArgs()
        {
        }
    }
}
