/*
 * Supplies the data for an alarm details screen. ReceiveParam takes an Alarm and turns its fields
 * into an ordered list of label and value rows, DetailData, that a grid can bind to through
 * DataGridData. The constructor starts background work that reads the offline state and the
 * current time, then sets a one-second date range, an empty chart collection and the sample count
 * from GraphsVM. Each property stores its value through SetProperty, and DetailData does the same
 * for its two fields so a row can change in place.
 */
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using Autofac;
using Humanizer;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Platform;
using BelroFen.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SMFramework.ViewModels;
using SQLite;
using Syncfusion.SfChart.XForms;
using System;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Forms;
using static Syncfusion.SfChart.XForms.ChartSeries;
using SellaNor.WebAPI.Basic;
using SellaNor.WebAPI.Basic.DTOs.Graphs;
using SellaNor.Enums;

namespace BelroFen.ViewModels
{
    public class AlarmDetailsVM : SellaNorBaseViewModel
    {
        AlarmManager alarmManager;
        SignalManager signalManager;
        Alarm _alarm;
        Color _realTimeValueColor;
        string _alarmName, _descripcion, _status;
        CustomObservableCollection<DetailData> _dataGridData;
        CustomObservableCollection<FormattedLineData> _lineData;
        DTOGraphData data;
        Guid sessionID = Guid.Empty;
        public AppSettings _appSettings = new AppSettings();
        string _noDataStripLineText;
        Color _chartColor;
        DateTime? _startDate, _endDate;
        /// <summary>
        /// Static, so one value is shared by every AlarmDetailsVM; it is a separate field from
        /// SignalDetailsVM.recharging even though the names match.
        /// </summary>
        public static bool recharging = false;
        bool shouldMakeAppearing = false;
        int numMuestras;

        public Color RealTimeValueColor
        {
            get
            {
                return _realTimeValueColor;
            }
            set
            {
                SetProperty(ref _realTimeValueColor, value);
            }
        }

        public string AlarmName
        {
            get
            {
                return _alarmName;
            }
            set
            {
                SetProperty(ref _alarmName, value);
            }
        }

        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                SetProperty(ref _descripcion, value);
            }
        }

        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                SetProperty(ref _status, value);
            }
        }

        public CustomObservableCollection<DetailData> DataGridData
        {
            get
            {
                return _dataGridData;
            }
            set
            {
                SetProperty(ref _dataGridData, value);
            }
        }

        public CustomObservableCollection<FormattedLineData> LineData
        {
            get
            {
                return _lineData;
            }
            set
            {
                SetProperty(ref _lineData, value, "LineData", false);
            }
        }

        public string NoDataStripLineText
        {
            get
            {
                return _noDataStripLineText;
            }
            set
            {
                SetProperty(ref _noDataStripLineText, value);
            }
        }

        public Color ChartColor
        {
            get
            {
                return _chartColor;
            }
            set
            {
                SetProperty(ref _chartColor, value);
            }
        }

        public DateTime? StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                SetProperty(ref _startDate, value);
            }
        }

        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                SetProperty(ref _endDate, value);
            }
        }
        /// <summary>
        /// The work that needs the network state and the clock runs on the thread pool and is not
        /// awaited, so these properties may still be unset when the constructor returns or when
        /// ReceiveParam runs; the two run independently.
        /// </summary>
        public AlarmDetailsVM()
        {
            Title = AppResources.Details;
            alarmManager = new AlarmManager();
            signalManager = new SignalManager();
            Task.Run(async () =>
            {
                bool offline = await ConnectionManager.OffLineModeAsync();
                var now = await DatesHelper.GetDateTimeNowAsync(offline);
                NetworkStatusOffline = offline;
                EndDate = now;
                // The range is one second wide and ends at the current time: with now at 10:00:05,
                // EndDate is 10:00:05 and StartDate is 10:00:04.
                StartDate = now.AddSeconds(-1);
                LineData = new CustomObservableCollection<FormattedLineData>();
                numMuestras = GraphsVM.GetNumMuestras();
            });
        }
        /// <summary>
        /// obj must be an Alarm: the cast throws InvalidCastException for any other type, and a
        /// null obj or a null Pid fails at _alarm.Pid.Trim() when the first row is built.
        /// </summary>
        public override Task ReceiveParam(object obj)
        {
            _alarm = (Alarm)obj;

            // Builds twelve rows in a fixed order. Dates use dd/MM/yyyy HH:mm:ss, so 9:05:03 in
            // the evening appears as 21:05:03 after the day, month and year, and EndDate and
            // AckDate show an empty string when they have no value. Severity and state are turned
            // into text by AlarmManager and SignalManager instead of being shown as raw numbers.
            DataGridData = new CustomObservableCollection<DetailData>
            {
                new DetailData { name = AppResources.SignalPid, value = _alarm.Pid.Trim() },
                new DetailData { name = AppResources.SignalDescripcion, value = _alarm.Description },
                new DetailData { name = AppResources.Date, value = _alarm.Date.ToString("dd/MM/yyyy HH:mm:ss") },
                new DetailData { name = AppResources.EndDate, value = _alarm.EndDate.HasValue ? _alarm.EndDate.Value.ToString("dd/MM/yyyy HH:mm:ss") : "" },
                new DetailData { name = AppResources.NotificationSeverity, value = AlarmManager.GetSeverityDescription(_alarm.Severity) },
                new DetailData { name = AppResources.Ack, value = _alarm.Ack.ToString() },
                new DetailData { name = AppResources.AckDate, value = _alarm.AckDate.HasValue ? _alarm.AckDate.Value.ToString("dd/MM/yyyy HH:mm:ss") : "" },
                new DetailData { name = AppResources.AckUser, value = _alarm.AckUser },
                new DetailData { name = AppResources.State, value = signalManager.FormatStringStates(signalManager.GetStatusInfo(_alarm.State, false)) },
                new DetailData { name = AppResources.Type, value = _alarm.Type },
                new DetailData { name = AppResources.ColumnValue, value = _alarm.ValueWithFormat },
                new DetailData { name = AppResources.Duration, value = _alarm.Duration }
            };
            // Returns the base class's task, so a caller awaiting ReceiveParam waits for the base
            // work, while the grid has already been set synchronously above.
            return base.ReceiveParam(obj);
        }
    }
    /// <summary>
    /// A label and value pair shown as one grid row. Both properties go through SetProperty, so an
    /// in-place change to value, as SignalDetailsVM.AssignRealTime makes to its status row, passes
    /// through the same setter as the first assignment.
    /// </summary>
    public class DetailData : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// The backing fields are public, so code that writes _name or _value directly skips the
        /// SetProperty call that the properties make.
        /// </summary>
        public string _name, _value;
        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public string value
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);
            }
        }
        #endregion
    }
}
