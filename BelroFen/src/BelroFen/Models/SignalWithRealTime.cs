/*
 * Bindable list row that pairs a Signal with its latest RealTimeValue. Assigning realTimeValue
 * with a non-null TAG derives the value text, the timestamp text and the state colour. The colour
 * comes from a SignalManager that each row owns. Selection is shown through SelectionColor and the
 * two check image opacities, while a static counter is shared by every row.
 */
using System;
using SMFramework.ViewModels;
using SMFramework.Styles;
using BelroFen.Managers;
using Xamarin.Forms;
using BelroFen.Helpers;
using SQLite;

namespace BelroFen.Models
{
    public class SignalWithRealTime : BaseViewModel
    {
        /// <summary>
        /// Each row creates its own manager, which is used only to look up the colour for a state.
        /// </summary>
        SignalManager _signalManager = new SignalManager();

        private double _imageCheckOpacity;
        private double _imageCheckBoxOpacity;

        /// <summary>
        /// Static, so one count is shared by every instance. Nothing in this class changes it.
        /// </summary>
        public static int SignalsSelectedCount { get; set; }

        private Color _selectionColor;
        public Color SelectionColor
        {
            get { return _selectionColor; }
            set { SetProperty<Color>(ref _selectionColor, value, "SelectionColor"); }
        }

        private Color _realTimeValueColor;
        public Color RealTimeValueColor
        {
            get { return _realTimeValueColor; }
            set { SetProperty<Color>(ref _realTimeValueColor, value, "RealTimeValueColor"); }
        }

        /// <summary>
        /// Rows start unselected, with the check image hidden at opacity 0 and the empty checkbox
        /// shown at opacity 1.
        /// </summary>
        public SignalWithRealTime()
        {
            _selectionColor = Colors.noSelectedColor;
            SelectionColor = Colors.noSelectedColor;

            ImageCheckOpacity = 0d;
            ImageCheckboxOpacity = 1d;
        }

        /// <summary>
        /// Requires _realTimeValue to be set already. It looks up the priority info for its State
        /// and copies that colour.
        /// </summary>
        private void SetRealTimeValueColor()
        {
            var priorityState = _signalManager.GetPriorityStateInfo(realTimeValue.State);
            Color _colorState = priorityState.Color;
            RealTimeValueColor = _colorState;
        }

        private string _momentWithFormat;
        public string MomentWithFormat
        {
            get { return _momentWithFormat; }
            set { SetProperty<string>(ref _momentWithFormat, value, "MomentWithFormat"); }
        }

        private string _valueWithFormat;
        public string ValueWithFormat
        {
            get { return _valueWithFormat; }
            set { SetProperty<string>(ref _valueWithFormat, value, "ValueWithFormat"); }
        }

        public Signal signal { get; set; }

        private RealTimeValue _realTimeValue;
        public RealTimeValue realTimeValue
        {
            get { return _realTimeValue; }
            set
            {
                // Stored first because SetRealTimeValueColor reads realTimeValue. A null value
                // throws at the TAG check.
                _realTimeValue = value;
                // When TAG is null the value is kept, but the colour, moment and value texts
                // retain their previous contents.
                if (value.TAG != null)
                {
                    SetRealTimeValueColor();
                    MomentWithFormat = DatesHelper.FormatDate(value.Moment);
                    // Units are trimmed and appended after one space. For example, RealValue
                    // "12.5" with Units " bar " gives "12.5 bar", and empty Units gives just
                    // "12.5".
                    ValueWithFormat = (String.IsNullOrEmpty(value.Units) ? value.RealValue : value.RealValue + " " + value.Units.Trim());
                }
                // The field already holds value at this point.
                SetProperty<RealTimeValue>(ref _realTimeValue, value, "RealTimeValue", false);
            }
        }

        /// <summary>
        /// A plain auto property, so changing it raises no change notification.
        /// </summary>
        public bool IsVisibleRealTime { get; set; }


        private Color _swipeViewBackgroundColor;
        [Ignore]
        public Color SwipeViewBackgroundColor
        {
            get { return _swipeViewBackgroundColor; }
            set { SetProperty<Color>(ref _swipeViewBackgroundColor, value, "SwipeViewBackgroundColor"); }
        }

        private bool _swipeDetailsVisibility;
        [Ignore]
        public bool SwipeDetailsVisibility
        {
            get { return _swipeDetailsVisibility; }
            set { SetProperty<bool>(ref _swipeDetailsVisibility, value, "SwipeDetailsVisibility"); }
        }

        public double ImageCheckOpacity
        {
            get { return _imageCheckOpacity; }
            set { SetProperty<double>(ref _imageCheckOpacity, value, "ImageCheckOpacity"); }
        }

        public double ImageCheckboxOpacity
        {
            get { return _imageCheckBoxOpacity; }
            set { SetProperty<double>(ref _imageCheckBoxOpacity, value, "ImageCheckboxOpacity"); }
        }

    }
}
