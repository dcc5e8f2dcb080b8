/*
 * Supplies the data for a signal details screen: a grid of attributes, a chart of recent values
 * and a live current value. ReceiveParam fills the grid from a Signal and then, in the background,
 * calls GetGraphData and GetRealTime. GetGraphData reads the offline mode and the server version,
 * loads the last numMuestras points into LineData and, when there are any, starts
 * UpdateRealTimeGraph, which polls GetRealTime and slides the chart window. AssignRealTime writes
 * each current value, status and prediction into properties and a status row of the grid. The
 * static recharging flag and the disappeared field end polling, and OnAppearing reloads through
 * RechargeGraph.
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
using System.Collections.Generic;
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
    public class SignalDetailsVM : SellaNorBaseViewModel
    {
        /// <summary>
        /// Static reference to the most recently constructed instance; OnDisappearing sets it to
        /// null, so it can be null while an instance is still alive.
        /// </summary>
        public static SignalDetailsVM singleton;
        GraphManager graphManager;
        RealTimeManager realTimeManager;
        SignalManager signalManager;
        Signal _signal;
        Color _realTimeValueColor;
        string _realTime, _nextValue, _adquisitionTime, _signalName, _descripcion, _status, _comentarios;
        List<PuntoCampoExtra> _camposExtra;
        CustomObservableCollection<DetailData> _dataGridData;
        CustomObservableCollection<FormattedLineData> _lineData;
        DTOGraphData data;
        bool _isVisibleComments, _isRunningActivity, _isEnabledSwitch, _hasPredictedValue;
        /// <summary>
        /// Starts empty. On servers where both version checks fail, GetGraphData copies
        /// data.SessionID here and GetRealTime replaces it with each response's sessionID, so the
        /// current value is sent back on the next call.
        /// </summary>
        Guid sessionID = Guid.Empty;
        public AppSettings _appSettings = new AppSettings();
        string _noDataStripLineText;
        Color _chartColor;
        DateTime? _startDate, _endDate;
        /// <summary>
        /// Static, so it is shared by every SignalDetailsVM. UpdateRealTimeGraph sets it true while
        /// polling; when RechargeGraph, OnDisappearing or an exception in any instance sets it
        /// false, every running loop ends at its next check.
        /// </summary>
        public static bool recharging = false;
        /// <summary>
        /// Becomes true only after the first background load started by ReceiveParam ends, whether
        /// or not the real-time call succeeded; until then OnAppearing does not call RechargeGraph.
        /// </summary>
        bool shouldMakeAppearing = false;
        /// <summary>
        /// Set in OnDisappearing and cleared in OnAppearing. While it is set, this instance's
        /// polling loop does not start, and a running one ends after its current pass.
        /// </summary>
        bool disappeared;
        int numMuestras;
        /// <summary>
        /// True when VersionManager reports version 2.3 or, failing that, 2.1. It picks the
        /// ChargeRealTime overload in GetRealTime and keeps IsEnabledSwitch false, and it keeps its
        /// previous value when GetGraphData runs offline.
        /// </summary>
        bool isVersion23;
        /// <summary>
        /// Refreshed at the start of each GetGraphData call and passed to both ChargeRealTime
        /// calls.
        /// </summary>
        bool OfflineMode;
        #region Properties
        public string RealTime
        {
            get
            {
                return _realTime;
            }
            set
            {
                SetProperty(ref _realTime, value);
            }
        }

        public string NextValue
        {
            get
            {
                return _nextValue;
            }
            set
            {
                SetProperty(ref _nextValue, value);
            }
        }

        public string AdquisitionTime
        {
            get
            {
                return _adquisitionTime;
            }
            set
            {
                SetProperty(ref _adquisitionTime, value);
            }
        }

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

        public string SignalName
        {
            get
            {
                return _signalName;
            }
            set
            {
                SetProperty(ref _signalName, value);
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

        public string Comentarios
        {
            get
            {
                return _comentarios;
            }
            set
            {
                SetProperty(ref _comentarios, value);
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

        public bool IsVisibleComments
        {
            get
            {
                return _isVisibleComments;
            }
            set
            {
                SetProperty(ref _isVisibleComments, value);
            }
        }

        public bool IsRunningActivity
        {
            get
            {
                return _isRunningActivity;
            }
            set
            {
                SetProperty(ref _isRunningActivity, value);
            }
        }

        public bool IsEnabledSwitch
        {
            get
            {
                return _isEnabledSwitch;
            }
            set
            {
                SetProperty(ref _isEnabledSwitch, value);
            }
        }

        public bool HasPredictedValue
        {
            get
            {
                return _hasPredictedValue;
            }
            set
            {
                SetProperty(ref _hasPredictedValue, value);
            }
        }

        public List<PuntoCampoExtra> CamposExtra
        {
            get
            {
                return _camposExtra;
            }
            set
            {
                SetProperty(ref _camposExtra, value);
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
        #endregion
        /// <summary>
        /// Creating an instance replaces the static singleton. numMuestras is set synchronously at
        /// the end, so it is ready before any later ReceiveParam call starts its background load.
        /// </summary>
        public SignalDetailsVM()
        {
            singleton = this;
            Title = AppResources.Details;
            graphManager = new GraphManager();
            realTimeManager = new RealTimeManager();
            signalManager = new SignalManager();
            // This work is queued on the main thread, so it may run after ReceiveParam has loaded
            // the graph; it then leaves the loaded graph and values as they are.
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool offline = await ConnectionManager.OffLineModeAsync();
                var now = await DatesHelper.GetDateTimeNowAsync(offline);
                if (LineData == null)
                {
                    EndDate = now;
                    StartDate = now.AddSeconds(-1);
                    // Clears the current-value display: empty value and prediction, state 0, and
                    // an acquisition time formatted from now.
                    AssignRealTime(EndDate.Value, "", "");
                    LineData = new CustomObservableCollection<FormattedLineData>();
                    IsEnabledSwitch = false;
                    HasPredictedValue = false;
                }
            });
            numMuestras = GraphsVM.GetNumMuestras();
        }
        /// <summary>
        /// obj must be a Signal; a null Descripcion or PID throws at Trim before the background
        /// load is started. IsRunningActivity stays true until GetGraphData sets it false.
        /// </summary>
        public override Task ReceiveParam(object obj)
        {
            IsRunningActivity = true;
            _signal = (Signal)obj;
            Descripcion = _signal.Descripcion.Trim();
            string tipo = "";
            // The numeric TipoPunto is cast to the enum; any value outside the four listed cases
            // shows as SignalTypeUndefined.
            switch ((TipoPunto)_signal.TipoPunto)
            {
                case TipoPunto.Analogic:
                    tipo = AppResources.SignalTypeAnalogic;
                    break;
                case TipoPunto.Digital:
                    tipo = AppResources.SignalTypeDigital;
                    break;
                case TipoPunto.Discrete:
                    tipo = AppResources.SignalTypeDiscrete;
                    break;
                case TipoPunto.String:
                    tipo = AppResources.SignalTypeString;
                    break;
                default:
                    tipo = AppResources.SignalTypeUndefined;
                    break;
            }
            Comentarios = string.IsNullOrEmpty(_signal.Comentarios) ? "" : _signal.Comentarios.Trim();
            IsVisibleComments = !string.IsNullOrEmpty(_signal.Comentarios);
            CustomObservableCollection<DetailData> dataList = new CustomObservableCollection<DetailData>();
            SignalName = _signal.PID.Trim();
            dataList.Add(new DetailData { name = AppResources.SignalTipoPunto, value = tipo });
            // Only analogic signals get the units, decimals and format rows, so the list has five
            // rows before the extra fields for TipoPunto 0 and two rows for any other type.
            if (_signal.TipoPunto == 0) //analogic
            {
                dataList.Add(new DetailData { name = AppResources.SignalUnidades, value = string.IsNullOrEmpty(_signal.unidades) ? "" : _signal.unidades.Trim() });
                dataList.Add(new DetailData { name = AppResources.SignalMaxDecimales, value = $"{_signal.MaxDecimales}" });
                dataList.Add(new DetailData { name = AppResources.SignalFormato, value = string.IsNullOrEmpty(_signal.FormatoDato) ? "" : _signal.FormatoDato.Trim() });
            }
            dataList.Add(new DetailData { name = AppResources.SignalOrigen, value = string.IsNullOrEmpty(_signal.Origen) ? "" : _signal.Origen.Trim() });
            CamposExtra = _signal.CamposExtra;
            // A null CamposExtra adds no rows; each extra field becomes one row with its Nombre
            // and Valor.
            if (CamposExtra != null)
            {
                foreach (var item in CamposExtra)
                {
                    dataList.Add(new DetailData { name = item.Nombre, value = item.Valor });
                }
            }
            ChartColor = StylesSellaNor.Colors.colorModel[0];
            // The finished list is assigned in one step. AssignRealTime may later insert a status
            // row at index 0, which shifts every row built here down by one.
            DataGridData = dataList;

            // Not awaited, so ReceiveParam returns while the graph and real-time data are still
            // loading.
            Task.Run(async () =>
            {
                await GetGraphData(false, _appSettings.AnomaliesEnabled);

                try
                {
                    // Offline, GetGraphData does not assign data, so on a first load data is still
                    // null and no real-time request is made.
                    if (data != null && data.Datos != null)
                    {
                        var res = await GetRealTime();
                        // Only the first result is used, because GetRealTime always asks for this
                        // single signal. An empty result throws, and the catch block just logs it.
                        // The grid's collection is bound, so it is changed on the main thread.
                        await Device.InvokeOnMainThreadAsync(() => AssignRealTime(res.signalsWithRealTime[0].realTimeValue.Moment, res.signalsWithRealTime[0].realTimeValue.RealValue, res.signalsWithRealTime[0].realTimeValue.NextDataFormattedValue, res.signalsWithRealTime[0].realTimeValue.State));
                    }
                }
                catch (Exception e)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                }
                // Set after the try block, so a failed real-time request still lets later
                // OnAppearing calls reload.
                shouldMakeAppearing = true;
            });
            return base.ReceiveParam(obj);
        }
        /// <summary>
        /// Asks for the current value of _signal alone, as a one-element list. The two
        /// ChargeRealTime overloads differ by server: the 2.3 path passes the offline mode and
        /// true, while the other also passes the anomalies setting, sessionID and numMuestras.
        /// </summary>
        private async Task<RealTimeRes> GetRealTime()
        {
            RealTimeRes res = new RealTimeRes();
            List<Signal> signals = new List<Signal>(1);
            signals.Add(_signal);
            if (isVersion23)
            {
                res = await realTimeManager.ChargeRealTime(signals, OfflineMode, true);
            }
            else
            {
                res = await realTimeManager.ChargeRealTime(signals, _appSettings.AnomaliesEnabled, sessionID, numMuestras, OfflineMode, false);
                // Keeps the returned session so the next poll sends back the value this one
                // received.
                sessionID = res.sessionID;
            }
            return res;
        }
        /// <summary>
        /// Reloads the chart from the server. waitBeforeRealTime delays the start of polling by one
        /// interval, and getAnomalies is passed to GetGraphLastValues. Offline, it leaves data as
        /// it was, empties the chart and starts no polling.
        /// </summary>
        public async Task GetGraphData(bool waitBeforeRealTime, bool getAnomalies)
        {
            bool offline = await ConnectionManager.OffLineModeAsync();
            OfflineMode = offline;
            NetworkStatusOffline = OfflineMode;
            if (!OfflineMode)
            {
                // A 2.1 server takes the same path as a 2.3 server, so isVersion23 is true for
                // either.
                bool _isVersion23 = await VersionManager.IsVersion23();
                if (!_isVersion23)
                {
                    _isVersion23 = await VersionManager.IsVersion21();
                }
                isVersion23 = _isVersion23;
                // The new object is replaced at once by the awaited result, which may be null; the
                // sessionID copy below checks for that.
                data = new DTOGraphData();
                data = await graphManager.GetGraphLastValues(_signal.PID.Trim(), numMuestras, StatisticFields.value, 0, getAnomalies, isVersion23);
                if (!isVersion23 && data != null)
                {
                    sessionID = data.SessionID;
                }
                FormattedLineData.isVersion23 = isVersion23;
                // This local LineData hides the property until the next line assigns it. Analogic
                // signals are charted by value, and all other types by status.
                var LineData = await FormattedLineData.FormatLineDataObsCollection(data, _signal.TipoPunto == 0 ? StatisticFields.value : StatisticFields.status, 0, _signal, null);
                this.LineData = LineData;
                // The switch is enabled only on servers that failed both version checks.
                IsEnabledSwitch = !isVersion23;
            }
            else
            {
                LineData = new CustomObservableCollection<FormattedLineData>();
                IsEnabledSwitch = false;
            }
            
            StartDate = null;
            EndDate = null;
            NoDataStripLineText = LineData != null && LineData.Count > 0 ? "" : AppResources.NoDataFound;
            IsRunningActivity = false;
            // Polling needs at least one point, because UpdateRealTimeGraph compares each new
            // value with the chart's last point.
            if (LineData.Count > 0)
            {
                if (waitBeforeRealTime)
                {
                    // For example, with RechargingSecondsRealTime at 5 the wait is 5 × 1000 + 100
                    // = 5100 ms.
                    await Task.Delay(_appSettings.RechargingSecondsRealTime * 1000 + 100);
                }
                // Not awaited on purpose. The polling loop runs until recharging becomes false or
                // the screen disappears, so awaiting it here would block this method.
                Task.Run(async () => {
                    await UpdateRealTimeGraph();
                });
            }
        }
        /// <summary>
        /// disappeared is cleared before any reload so that the new polling loop is allowed to
        /// start; the reload happens only after the first load from ReceiveParam has ended.
        /// </summary>
        public override Task OnAppearing()
        {
            disappeared = false;
            if (shouldMakeAppearing)
            {
                RechargeGraph();
            }
            return base.OnAppearing();
        }
        /// <summary>
        /// Setting recharging to false first makes any running loop exit at its next check.
        /// GetGraphData is called with waitBeforeRealTime true, so the new loop starts only after a
        /// full interval plus 100 ms, which leaves an old loop one pause in which to read the false
        /// flag.
        /// </summary>
        public void RechargeGraph()
        {
            recharging = false;
            Task.Run(async () =>
            {
                IsRunningActivity = true;
                IsEnabledSwitch = false;
                await GetGraphData(true, _appSettings.AnomaliesEnabled);
            });
        }
        public override Task OnDisappearing()
        {
            // Stops polling in every instance, because recharging is static, and marks this
            // instance as gone so that a reload still in progress does not start a new loop.
            recharging = false;
            disappeared = true;
            singleton = null;
            return base.OnDisappearing();
        }
        /// <summary>
        /// Polls for the latest value every interval. The chart stays a fixed-size window: for each
        /// new point, the oldest point is removed and the new one is added. Any exception, or the
        /// screen disappearing, ends the loop.
        /// </summary>
        private async Task UpdateRealTimeGraph()
        {
            try
            {
                if (LineData.Count > 0 && !disappeared)
                {
                    recharging = true;
                    while (recharging && !disappeared)
                    {
                        // Each pass makes one request; an empty signalsWithRealTime result throws
                        // at index 0 and ends the loop through the catch block.
                        var res = await GetRealTime();
                        FormattedLineData fLineData = new FormattedLineData();
                        fLineData.XValue = res.signalsWithRealTime[0].realTimeValue.Moment;
                        fLineData.IsAnomaly = res.signalsWithRealTime[0].realTimeValue.isAnomal;
                        // Only a point strictly newer than the chart's last point is added; a
                        // repeated Moment skips the update, and the loop just waits for the next
                        // pass.
                        if (DateTime.Compare(fLineData.XValue, LineData[LineData.Count - 1].XValue) > 0)
                        {
                            if (res.signalsWithRealTime[0].realTimeValue.Value is string)
                            {
                                // Text values are parsed under the invariant culture with each
                                // comma turned into a dot, so "12,5" becomes 12.5; text that does
                                // not parse throws and ends the loop.
                                fLineData.YValue = Convert.ToDouble(res.signalsWithRealTime[0].realTimeValue.Value.ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                fLineData.YValue = Convert.ToDouble(res.signalsWithRealTime[0].realTimeValue.Value);
                            }
                            // A lookup from state number to label, used below with the value
                            // rounded to an integer as its index.
                            var digitalFormat = FormattedLineData.DigitalFormat(StatisticFields.value, (TipoPunto)_signal.TipoPunto, _signal);
                            string tooltip = "";
                            if (_signal.TipoPunto == 0)
                            {
                                // N2 uses the current culture, and the units follow with no space:
                                // 12.5 with units "bar" gives "12.50bar" in a culture with a dot
                                // decimal separator, followed by the time on a second line.
                                tooltip = fLineData.YValue.ToString("N2") + _signal.unidades + "\n" + fLineData.XValue.ToString("dd/MM/yyyy HH:mm:ss");
                            }
                            else
                            {
                                // When the lookup throws, for example because no label exists for
                                // that number, the tooltip shows the number with no decimals
                                // instead.
                                try
                                {
                                    tooltip = digitalFormat[Convert.ToInt32(fLineData.YValue)] + "\n" + fLineData.XValue.ToString("dd/MM/yyyy HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    tooltip = fLineData.YValue.ToString("N0") + "\n" + fLineData.XValue.ToString("dd/MM/yyyy HH:mm:ss");
                                }
                            }
                            fLineData.ToolTip = tooltip;
                            // Queued and not awaited, so the loop goes on to its delay while the
                            // UI update is pending. The removal and the addition run in one
                            // callback, so a chart loaded with 100 points keeps 100.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                //borrar primero
                                LineData.RemoveAt(0);

                                //añadir despues
                                LineData.Add(fLineData);

                                AssignRealTime(res.signalsWithRealTime[0].realTimeValue.Moment, res.signalsWithRealTime[0].realTimeValue.RealValue, res.signalsWithRealTime[0].realTimeValue.NextDataFormattedValue, res.signalsWithRealTime[0].realTimeValue.State);
                            });
                        }

                        // The same pause as in GetGraphData, RechargingSecondsRealTime seconds
                        // plus 100 ms, is taken between requests whether or not a point was added.
                        await Task.Delay(_appSettings.RechargingSecondsRealTime * 1000 + 100);
                    }
                }
            }
            catch (Exception e)
            {
                // Because recharging is static, one failing loop also ends the loops of other
                // instances.
                recharging = false;
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }
        /// <summary>
        /// Updates the current-value properties and keeps a status row at index 0 of the grid. The
        /// row is inserted the first time GetStatusInfo returns entries and is updated in place
        /// after that. When GetStatusInfo returns none, an existing row keeps its place with an
        /// empty value. With an empty grid, only the properties change.
        /// </summary>
        private void AssignRealTime(DateTime moment, string value, string nextValue, int state = 0)
        {
            if (DataGridData != null && DataGridData.Count > 0)
            {
                var info = signalManager.GetStatusInfo(state, false);
                if (info.Count > 0)
                {
                    if (DataGridData[0].name == AppResources.SignalStatusMeaning)
                    {
                        DataGridData[0].value = signalManager.FormatStringStates(info);
                    }
                    else
                    {
                        DataGridData.Insert(0, new DetailData { name = AppResources.SignalStatusMeaning,
                            value = signalManager.FormatStringStates(info)
                        });
                    }
                }
                else if(DataGridData[0].name == AppResources.SignalStatusMeaning)
                {
                    DataGridData[0].value = "";
                }
            }
            // The color and the description come from the state's priority, separately from the
            // status row's text above.
            var statusInfo = signalManager.GetPriorityStateInfo(state);
            RealTimeValueColor = statusInfo.Color;
            // Status must be set before FormatRealTime below, which reads it to add the state
            // description.
            Status = statusInfo.Descripcion;
            AdquisitionTime = DatesHelper.FormatDate(moment);
            RealTime = FormatRealTime(value, state);
            // An empty predicted value stays empty, so HasPredictedValue becomes false and no
            // units or state are appended.
            NextValue = String.IsNullOrEmpty(nextValue) ? "" : FormatRealTime(nextValue, state);
            HasPredictedValue = !String.IsNullOrEmpty(NextValue);
        }
        /// <summary>
        /// Appends the trimmed units and, for a non-zero state, the current Status in parentheses:
        /// "12.5" with units " bar " gives "12.5 bar" at state 0, and "12.5 bar (Alarm)" at a state
        /// whose Status is Alarm.
        /// </summary>
        private string FormatRealTime(string value, int state)
        {
            return (_signal == null || String.IsNullOrEmpty(_signal.unidades) ? value : value + " " + _signal.unidades.Trim())
                + (state != 0 ? " ("+Status+")" : "");
        }
    }
}
