/*
 * Alarm record that is stored in SQLite and also bound to the UI as a view model. Setting Date
 * refreshes its formatted text, and setting Ack refreshes the action icon and status text.
 * Duration is computed on each read from Date and EndDate. Members marked Ignore, such as Value
 * and the swipe state, are kept in memory and not mapped to table columns.
 */
using Humanizer;
using Humanizer.Localisation;
using BelroFen.Helpers;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using SMFramework.Entities;
using SMFramework.Styles;
using SMFramework.ViewModels;
using SQLite;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelroFen.Models
{
    public class Alarm : BaseViewModel, IEntity
    {
        private DateTime _date;
        private string _dateWithFormat;
        private string _valueWithFormat;

        private ImageSource _imgSeverity;
        private Color _swipeViewBackgroundColor;

        private bool _swipeDetailsVisibility;

        private string _statusDescriptionAction;
        private ImageSource _imageAction;
        private IAppSettings appSettings = new AppSettings();
        private bool _ack;

        /// <summary>
        /// SQLite's auto-incremented key; the string Id below is a separate value with no unique
        /// constraint.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int IdAutoIncrement { get; set; }

        public string Id { get; set; }

        public string Pid { get; set; }

        public string Description { get; set; }

        public DateTime Date
        {
            get => _date;
            // The formatted text is derived here, so every assignment keeps DateWithFormat in step
            // with Date, including one made through the setter when a row is loaded.
            set
            {
                _date = value;
                DateWithFormat = DatesHelper.FormatDate(Date);
            }
        }

        public DateTime? EndDate { get; set; }

        public int Severity { get; set; }

        public bool Ack
        {
            get => _ack;
            set
            {
                // SetProperty runs first so listeners see the new Ack; the icon and text below are
                // recomputed on every assignment, even when the value is unchanged.
                SetProperty(ref _ack, value);

                string text = "";

                // The icon is the action still to take: not acknowledged shows "recognize",
                // acknowledged shows "recognized".
                if (!_ack)
                {
                    text = AppResources.NotifStatusRecognizeAction;
                    this.imageAction = "ic_recognize_action";
                }
                else
                {
                    this.imageAction = "ic_recognized_action";
                    text = AppResources.NotifStatusRecognize;
                }

                StatusDescripcionAction = text;
            }
        }

        public DateTime? AckDate { get; set; }

        public string AckUser { get; set; }

        public int State { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Not mapped to a column, so it does not survive a reload from SQLite, while
        /// FormattedValue and Units do.
        /// </summary>
        [Ignore]
        public object Value { get; set; }

        public string FormattedValue { get; set; }

        public string Units { get; set; }

        public int Id_Agrupacion { get; set; }

        #region Properties UI

        [Ignore]
        public string DateWithFormat
        {
            get => _dateWithFormat;
            set => SetProperty(ref _dateWithFormat, value, nameof(DateWithFormat), false);
        }


        [Ignore]
        public string ValueWithFormat
        {
            get => _valueWithFormat;
            // Assigns the field without SetProperty, so bindings get no change notification.
            set => _valueWithFormat = value;
        }

        [Ignore]
        public Color ValueColor { get; set; }


        [Ignore]
        public ImageSource ImgSeverity
        {
            get => _imgSeverity;
            set => SetProperty(ref _imgSeverity, value);
        }

        [Ignore]
        public string Duration
        {
            get
            {
                // With no end date the alarm is still open and shows the localized Active text.
                if (EndDate == null)
                {
                    return AppResources.Active;
                }
                else
                {
                    // Humanizes the span with up to six parts, from years down to seconds, in
                    // English; e.g. Date 10:00:00 and EndDate 11:30:05 give a span with three
                    // parts: hours, minutes and seconds.
                    return (EndDate - Date).Value.Humanize(6, new CultureInfo("en"), TimeUnit.Year, TimeUnit.Second);
                }
            }
        }

        /// <summary>
        /// Unlike the icon, this has no Ignore attribute, so the status text is also mapped as a
        /// column.
        /// </summary>
        public string StatusDescripcionAction
        {
            get { return _statusDescriptionAction; }
            set { SetProperty(ref _statusDescriptionAction, value); }
        }

        [Ignore]
        public ImageSource imageAction
        {
            get { return _imageAction; }
            set { SetProperty(ref _imageAction, value); }
        }

        #endregion

        [Ignore]
        public Color SwipeViewBackgroundColor
        {
            get
            {
                return _swipeViewBackgroundColor;
            }
            set
            {
                SetProperty(ref _swipeViewBackgroundColor, value);
            }
        }

        [Ignore]
        public bool SwipeDetailsVisibility
        {
            get
            {
                return _swipeDetailsVisibility;
            }
            set
            {
                SetProperty(ref _swipeDetailsVisibility, value);
            }
        }
    }
}
