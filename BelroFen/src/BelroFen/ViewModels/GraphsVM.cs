/*
 * Loads and prepares time-series data for a chart of up to five selected signals. It turns a
 * visible date range into a wider download window and fetches each signal's graph data through
 * GraphManager. The results are published as five line properties, plus one extended series and a
 * colour for a range navigator. ReceiveParam stores the signals and version flag, waits, then
 * calls Reload. Reload runs ComputeDatesAsync/ComputeDates on the main thread, resets the chart
 * zoom and calls ReloadData, which either re-enters Reload once with secondTime set or hands off
 * to LoadData for formatting. Methods share the private *Aux date fields written by ComputeDates
 * and the ignoreDatesChangedEvents and IsEnabledRangeNavigator flags raised around a reload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SellaNor.Enums;
using SellaNor.WebAPI.Basic.DTOs.Graphs;
using SMFramework.ViewModels;
using Xamarin.Forms;
using BelroFen.Managers;
using XLabs.Platform.Device;
using BelroFen.Models;
using BelroFen.Services.Settings;
using BelroFen.Helpers;
using BelroFen.Controls;
using BelroFen.Platform;
using Humanizer;
using Humanizer.Localisation;
using BelroFen.Resources;

namespace BelroFen.ViewModels
{
    public class GraphsVM : BaseViewModel
    {
        #region Fields

		/// <summary>
		/// Static, so shared by every GraphsVM instance. Within this class only element 0 is
		/// written, in ReloadData, while LoadData reads elements 0 to 4 and the element at the
		/// first index that has data.
		/// </summary>
		public static TipoPunto[] pointType = new TipoPunto[SignalsVM.MAXIMUM_SIGNALS];
		public Nullable<Int64> selectedInterval;
		public string selectedIntervalText = "Auto";
		public StatisticFields? selectedStatistic = StatisticFields.None;
		/// <summary>
		/// A non-null entry is passed to GetGraph and makes ReloadData, on its first pass, check
		/// whether the point cap was hit and re-centre the range. The constructor starts every
		/// entry at null with the text "Auto".
		/// </summary>
		public Nullable<Int64>[] selectedIntervalSeries; //interval that is being used to join points
		public string[] selectedIntervalTextSeries;
		public Nullable<int> selectedInterpolation;
		/// <summary>
		/// When an entry is not null, LegendTextOfElement appends the matching
		/// selectedInterpolationTextSeries text to the legend.
		/// </summary>
		public Nullable<int>[] selectedInterpolationSeries; //interpolation of series
		public string[] selectedInterpolationTextSeries;
		/// <summary>
		/// Allocated in ReceiveParam, not the constructor; ReloadData only reads it once
		/// SignalsSelected is set, which happens after this allocation. A value of 0 means no
		/// statistic chosen, and StadisticOfElement then falls back to the signal's
		/// DefaultStatistical.
		/// </summary>
		public StatisticFields[] selectedStatisticSeries;
        
        //To know the range of dates shown in the chart. The range of data downloaded is different: is larger.
        public DateTime previousVisibleRangeStartDate;
        public DateTime previousVisibleRangeEndDate;
        /// <summary>
        /// Fraction of the download window [StartDate, EndDate] that lies before the visible range.
        /// With the default centring there is half a range of margin on each side of a window twice
        /// as wide, giving 0.25; ComputeDates raises it when the window is clipped at today.
        /// </summary>
        public double zoomPositionStart = .25f;
        
		/// <summary>
		/// The visible range is half the width of the download window, which is why the chart axis
		/// zoom factor is 0.5.
		/// </summary>
		public const double ZOOM_FACTOR = .5f;
        public bool shouldNotRechargeData = false;
        public int selectedIndexRange = 0;
        /// <summary>
        /// True when either VersionManager.IsVersion23 or IsVersion21 returns true; passed to every
        /// GetGraph call and copied to FormattedLineData.isVersion23.
        /// </summary>
        bool isVersion23;
        /// <summary>
        /// Set true by Reload while its queued main-thread work runs and cleared when that work
        /// ends; the catch in ReloadData also clears it.
        /// </summary>
        public bool ignoreDatesChangedEvents;

        #endregion

        #region Properties

        /// <summary>
        /// Read for DescriptionInsteadOfTag (legend text) and Idiom (culture used to humanize
        /// intervals).
        /// </summary>
        private IAppSettings _appSettings;

        //URL Web - Only for debbuging purposes
        private string _url;
        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value, "Url"); }
        }

        private GraphManager graphManager;

        List<FormattedLineData> _line0ExtendedData;
        /// <summary>
        /// Series of the first signal that has data, fetched over the extended window; LoadData
        /// pairs it with RangeNavigatorColor from the same index.
        /// </summary>
        public List<FormattedLineData> Line0ExtendedData
        {
            get { return _line0ExtendedData; }
            set { SetProperty(ref _line0ExtendedData, value, "Line0ExtendedData"); }
        }

        List<FormattedLineData> _line0Data;
        /// <summary>
        /// Line0Data to Line4Data map by position to SignalsSelected[0] to [4]; a slot with no
        /// signal gets an empty list, not null.
        /// </summary>
        public List<FormattedLineData> Line0Data
        {
            get { return _line0Data; }
            set { SetProperty(ref _line0Data, value, "Line0Data"); }
        }
        
        List<FormattedLineData> _line1Data;
        public List<FormattedLineData> Line1Data
        {
            get { return _line1Data; }
            set { SetProperty(ref _line1Data, value, "Line1Data"); }
        }

        List<FormattedLineData> _line2Data;
        public List<FormattedLineData> Line2Data
        {
            get { return _line2Data; }
            set { SetProperty(ref _line2Data, value, "Line2Data"); }
        }

        List<FormattedLineData> _line3Data;
        public List<FormattedLineData> Line3Data
        {
            get { return _line3Data; }
            set { SetProperty(ref _line3Data, value, "Line3Data"); }
        }
        
        List<FormattedLineData> _line4Data;
        public List<FormattedLineData> Line4Data
        {
            get { return _line4Data; }
            set { SetProperty(ref _line4Data, value, "Line4Data"); }
        }

        string _line0Info;
        /// <summary>
        /// Line0Info to Line4Info hold legend text from LegendTextOfElement, or just the PID when
        /// no data was found.
        /// </summary>
        public string Line0Info
        {
            get { return _line0Info; }
            set { SetProperty(ref _line0Info, value, "Line0Info"); }
        }

        string _line1Info;
        public string Line1Info
        {
            get { return _line1Info; }
            set { SetProperty(ref _line1Info, value, "Line1Info"); }
        }

        string _line2Info;
        public string Line2Info
        {
            get { return _line2Info; }
            set { SetProperty(ref _line2Info, value, "Line2Info"); }
        }

        string _line3Info;
        public string Line3Info
        {
            get { return _line3Info; }
            set { SetProperty(ref _line3Info, value, "Line3Info"); }
        }

        string _line4Info;
        public string Line4Info
        {
            get { return _line4Info; }
            set { SetProperty(ref _line4Info, value, "Line4Info"); }
        }

        string _iconSerie0;
        /// <summary>
        /// IconSerie0 to IconSerie4 hold the key built by IconTextOfElement, "st" followed by the
        /// statistic's integer value.
        /// </summary>
        public string IconSerie0
        {
            get { return _iconSerie0; }
            set { SetProperty(ref _iconSerie0, value, "IconSerie0"); }
        }
        string _iconSerie1;
        public string IconSerie1
        {
            get { return _iconSerie1; }
            set { SetProperty(ref _iconSerie1, value, "IconSerie1"); }
        }
        string _iconSerie2;
        public string IconSerie2
        {
            get { return _iconSerie2; }
            set { SetProperty(ref _iconSerie2, value, "IconSerie2"); }
        }
        string _iconSerie3;
        public string IconSerie3
        {
            get { return _iconSerie3; }
            set { SetProperty(ref _iconSerie3, value, "IconSerie3"); }
        }
        string _iconSerie4;
        public string IconSerie4
        {
            get { return _iconSerie4; }
            set { SetProperty(ref _iconSerie4, value, "IconSerie4"); }
        }

        DTOGraphData[] _graphData;
        /// <summary>
        /// One entry per selected signal, fetched over the download window [_startDateAux,
        /// _endDateAux] with twice GetNumMuestras points.
        /// </summary>
        public DTOGraphData[] GraphData
        {
            get { return _graphData; }
            set { SetProperty(ref _graphData, value, "GraphData"); }
        }

        DTOGraphData _graphDataExtended;
        public DTOGraphData GraphDataExtended
        {
            get { return _graphDataExtended; }
            set { SetProperty(ref _graphDataExtended, value, "GraphDataExtended"); }
        }
        
		public List<Signal> SignalsSelected { get; set; }

        DateTime _startDate;
        /// <summary>
        /// Download window: the visible range widened by half its width on each side, with the end
        /// clipped to today.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value, "StartDate"); }
        }

        DateTime _endDate;
        public DateTime EndDate
        {
            get { return _endDate; }
            set { SetProperty(ref _endDate, value, "EndDate"); }
        }

        DateTime _startDateExtended;
        /// <summary>
        /// Extended window: the visible range widened by its full width on each side, with only the
        /// end clipped to today.
        /// </summary>
        public DateTime StartDateExtended
        {
            get { return _startDateExtended; }
            set { SetProperty(ref _startDateExtended, value, "StartDateExtended"); }
        }

        DateTime _endDateExtended;
        public DateTime EndDateExtended
        {
            get { return _endDateExtended; }
            set { SetProperty(ref _endDateExtended, value, "EndDateExtended"); }
        }

        DateTime _visibleRangeStartDate;
        public DateTime VisibleRangeStartDate
        {
            get { return _visibleRangeStartDate; }
            set { SetProperty(ref _visibleRangeStartDate, value, "VisibleRangeStartDate"); }
        }

        DateTime _visibleRangeEndDate;
        public DateTime VisibleRangeEndDate
        {
            get { return _visibleRangeEndDate; }
            set { SetProperty(ref _visibleRangeEndDate, value, "VisibleRangeEndDate"); }
        }

		bool _isRunningActivity;
		/// <summary>
		/// True from construction until ReloadData finishes or fails; ReloadData sets it again at
		/// the start of each load.
		/// </summary>
		public bool IsRunningActivity
		{
			get { return _isRunningActivity; }
			set { SetProperty(ref _isRunningActivity, value, "IsRunningActivity"); }
		}

        string _noDataStripLineText;
        public string NoDataStripLineText
        {
            get { return _noDataStripLineText; }
            set { SetProperty(ref _noDataStripLineText, value, "NoDataStripLineText"); }
        }

        string _titleXAxis;
        public string TitleXAxis
        {
            get { return _titleXAxis; }
            set { SetProperty(ref _titleXAxis, value, "TitleXAxis"); }
        }

		Color _rangeNavigatorColor;
		public Color RangeNavigatorColor
		{
			get { return _rangeNavigatorColor; }
			set { SetProperty(ref _rangeNavigatorColor, value, "RangeNavigatorColor"); }
		}

		bool _isEnabledRangeNavigator;
		/// <summary>
		/// Turned off by Reload before the dates are recomputed and back on after ReloadData
		/// returns.
		/// </summary>
		public bool IsEnabledRangeNavigator
		{
			get { return _isEnabledRangeNavigator; }
			set { SetProperty(ref _isEnabledRangeNavigator, value, "IsEnabledRangeNavigator"); }
		}

        /// <summary>
        /// Copied from the visible range each time ComputeDates publishes dates.
        /// </summary>
        public DateTime lastZoomDataStartDate { get; set; }
        public DateTime lastZoomDataEndDate { get; set; }
        #endregion

		/// <summary>
		/// Every per-series interval starts as null ("Auto") with no interpolation. A default
		/// window of the last seven days is computed from DateTime.UtcNow rather than the
		/// offline-aware clock used later.
		/// </summary>
		public GraphsVM(IAppSettings appSettings) : base()
        {
			selectedIntervalSeries = new Nullable<long>[SignalsVM.MAXIMUM_SIGNALS];
			selectedIntervalTextSeries = new string[SignalsVM.MAXIMUM_SIGNALS];
			selectedInterpolationSeries = new Nullable<int>[SignalsVM.MAXIMUM_SIGNALS];
			selectedInterpolationTextSeries = new string[SignalsVM.MAXIMUM_SIGNALS];
			for (int i = 0; i < SignalsVM.MAXIMUM_SIGNALS; i++)
			{
				selectedIntervalSeries[i] = null;
				selectedIntervalTextSeries[i] = "Auto";
				selectedInterpolationSeries[i] = null;
				selectedInterpolationTextSeries[i] = "";
			}
            NoDataStripLineText = "";
            TitleXAxis = "";

			IsRunningActivity = true;

			_appSettings = appSettings;

			graphManager = new GraphManager();

			// ComputeDates is called with assignDatesNow true, so the bound date properties are
			// filled before any data is requested.
			DateTime dtEnd = DateTime.UtcNow,
				dtInit = dtEnd.AddDays(-7);

			ComputeDates(dtInit, dtEnd, true, dtEnd);

            // Seeding the previous range lets Reload tell whether a later request changes the
            // dates.
            previousVisibleRangeStartDate = dtInit;
            previousVisibleRangeEndDate = dtEnd;
        }

        /// <summary>
        /// obj is cast to List&lt;Signal&gt;, so any other type throws inside the queued work. The
        /// base task is returned before that work runs, so SignalsSelected is still unset when this
        /// method returns.
        /// </summary>
        public override Task ReceiveParam(object obj)
        {
			selectedStatisticSeries = new StatisticFields[SignalsVM.MAXIMUM_SIGNALS];
			Device.BeginInvokeOnMainThread(async () => {
				// "Today" comes from DatesHelper, which is told whether the app is offline; the
				// first load shows the seven days up to that moment.
				DateTime today = await DatesHelper.GetDateTimeNowAsync(await ConnectionManager.OffLineModeAsync());
				DateTime vrStartDate = today.AddDays(-7);

                SignalsSelected = (List<Signal>)obj;
                
                // Falls back to IsVersion21 and stores the result on FormattedLineData too, so
                // fetching and formatting use the same flag.
                isVersion23 = await VersionManager.IsVersion23();
                if(!isVersion23)
                {
                    isVersion23 = await VersionManager.IsVersion21();
                }
                FormattedLineData.isVersion23 = isVersion23;

                // Loading starts only after a fixed three-second wait.
                await Task.Delay(3000);

                Reload(vrStartDate, today);
			});

			selectedIndexRange = 0;
            
			return base.ReceiveParam(obj);
        }

        /// <summary>
        /// Convenience overload for a first-pass reload, with secondTime false.
        /// </summary>
        public void Reload(DateTime rInit, DateTime rEnd, SfChartExt chart = null)
        {
            Reload(rInit, rEnd, chart, false);
        }

        /// <summary>
        /// Work is done only on iOS with at least one signal, or when either endpoint differs from
        /// the last requested range according to DatesHelper.DatesAreEqual. The previous range is
        /// updated before the queued work runs, so repeating the same request while a load is
        /// pending is ignored, except on iOS.
        /// </summary>
        public void Reload(DateTime rInit, DateTime rEnd, SfChartExt chart, bool secondTime)
        {
            if ((SignalsSelected.Count > 0 && Device.RuntimePlatform == Device.iOS) ||
                (!DatesHelper.DatesAreEqual(previousVisibleRangeStartDate, rInit) ||
                !DatesHelper.DatesAreEqual(previousVisibleRangeEndDate, rEnd)))
            {
                // Navigator and event flag stay in this state until the queued work completes;
                // ReloadData catches its own exceptions, so the reset lines after it still run.
                IsEnabledRangeNavigator = false;
				ignoreDatesChangedEvents = true;
                previousVisibleRangeStartDate = rInit;
                previousVisibleRangeEndDate = rEnd;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ComputeDatesAsync(rInit, rEnd, true);

                    if (chart != null)
                    {
                        // Resetting zoom to 0.5 at zoomPositionStart makes the axis show exactly
                        // the visible range inside the wider download window just computed.
                        chart.PrimaryAxis.ZoomFactor = ZOOM_FACTOR;
                        chart.PrimaryAxis.ZoomPosition = zoomPositionStart;
                    }

                    await ReloadData(secondTime, chart);

                    IsEnabledRangeNavigator = true;
                    ignoreDatesChangedEvents = false;
                });
            }
        }

        /// <summary>
        /// Looks up the offline-aware current time, then runs ComputeDates with it as the upper
        /// limit for every computed end date.
        /// </summary>
        public async Task ComputeDatesAsync(DateTime _vrStartDate, DateTime _vrEndDate, bool assignDatesNow = false)
        {
            DateTime today = await DatesHelper.GetDateTimeNowAsync(await ConnectionManager.OffLineModeAsync());

            ComputeDates(_vrStartDate, _vrEndDate, assignDatesNow, today);
        }
        
		/// <summary>
		/// Private copies of the computed windows. ReloadData and LoadData read these rather than
		/// the public properties, so they reflect the last ComputeDates call even when
		/// assignDatesNow was false.
		/// </summary>
		DateTime _startDateAux;
		DateTime _endDateAux;
		DateTime _startDateExtendedAux;
		DateTime _endDateExtendedAux;
		/// <summary>
		/// Example: a 4-hour visible range ending 1 hour before today has a half width of 2 hours.
		/// The end would pass today, so the window becomes [vrStart-3h, today], 8 hours wide, and
		/// zoomPositionStart becomes 3/8 = 0.375. If the range ends well before today, the window
		/// is [vrStart-2h, vrEnd+2h] and zoomPositionStart stays 0.25.
		/// </summary>
		public void ComputeDates(DateTime _vrStartDate, DateTime _vrEndDate, bool assignDatesNow, DateTime today)
		{
            selectedIndexRange = -1;
            zoomPositionStart = .25f;

            // When not assigning, the arguments are ignored and the current visible range
            // properties are used instead.
            if (!assignDatesNow)
		    {
            _vrStartDate = VisibleRangeStartDate;
            _vrEndDate = VisibleRangeEndDate;
            }

			const double ONE_HOUR = 60 * 60 * 1000;
			//Minimum period with data is going to be 1h.
            if ((_vrEndDate - _vrStartDate).TotalHours < 1)
            {
                // Ranges shorter than one hour are widened backwards to exactly one hour; for
                // example, a 20-minute range has its start moved 40 minutes earlier.
                _vrStartDate = _vrStartDate.AddMilliseconds(-(ONE_HOUR - (_vrEndDate - _vrStartDate).TotalMilliseconds));
            }
            
			TimeSpan tsVisibleRange = _vrEndDate - _vrStartDate;
			
			double MILLSECS_VISIBLERANGE_HALF = tsVisibleRange.TotalMilliseconds / 2f;

            // The extended start is one full range width earlier, so an unclipped extended window
            // is three range widths wide.
            _startDateExtendedAux = _vrStartDate.AddMilliseconds(-tsVisibleRange.TotalMilliseconds);
            
			DateTime endDateExtend = _vrEndDate.AddMilliseconds(tsVisibleRange.TotalMilliseconds);
			if (endDateExtend > today)
				endDateExtend = today;
            _endDateExtendedAux = endDateExtend;
            
            // The download window adds half a range on each side, making it twice the visible
            // width, which matches ZOOM_FACTOR.
            _startDateAux = _vrStartDate.AddMilliseconds(-MILLSECS_VISIBLERANGE_HALF);
            _endDateAux = _vrEndDate.AddMilliseconds(MILLSECS_VISIBLERANGE_HALF);
			// When the end would pass today, the end is clipped and the lost margin is moved to
			// the start. This keeps the window twice the visible width, and zoomPositionStart
			// records the new share before the visible start.
			if (_endDateAux > today)
			{
				TimeSpan tsMinusDiff = today - _vrEndDate;
				_endDateAux = today;
				_startDateAux = _vrStartDate.AddMilliseconds(-(tsVisibleRange.TotalMilliseconds - tsMinusDiff.TotalMilliseconds));

                zoomPositionStart = (tsVisibleRange.TotalMilliseconds - tsMinusDiff.TotalMilliseconds) / (tsVisibleRange.TotalMilliseconds * 2);
			}

			// Without assignDatesNow, only the *Aux fields, zoomPositionStart and
			// selectedIndexRange change; no bound property is raised.
			if (assignDatesNow)
			{
				StartDateExtended = _startDateExtendedAux;
				EndDateExtended = _endDateExtendedAux;
				StartDate = _startDateAux;
				EndDate = _endDateAux;
				VisibleRangeStartDate = _vrStartDate;
				VisibleRangeEndDate = _vrEndDate;
                lastZoomDataStartDate = VisibleRangeStartDate;
                lastZoomDataEndDate = VisibleRangeEndDate;
			}
		}

        /// <summary>
        /// Convenience overload for a first-pass load.
        /// </summary>
        public async Task ReloadData(SfChartExt chart)
        {
            await ReloadData(false, chart);
        }

        /// <summary>
        /// Does nothing when no signals are selected. Any exception is logged and both the busy
        /// flag and ignoreDatesChangedEvents are cleared.
        /// </summary>
        public async Task ReloadData(bool secondTime, SfChartExt chart)
        {
            try
            {
                if (SignalsSelected != null && SignalsSelected.Count > 0)
				{
					pointType[0] = (TipoPunto)SignalsSelected[0].TipoPunto;
                    IsRunningActivity = true;
                    GraphData = new DTOGraphData[SignalsSelected.Count];

                    // Point count comes from half the screen width. The download window is twice
                    // the visible width, so 2 × numMuestras is requested to keep about one point
                    // per two screen units inside the visible range.
                    int numMuestras = GetNumMuestras(); // Points list
                    for (int i = 0; i < SignalsSelected.Count; i++)
                    {
                        string pid = SignalsSelected[i].PID;
                        // Signals are fetched one after another, and each entry of GraphData
                        // matches SignalsSelected by index.
                        DTOGraphData dtoGraphData = await graphManager.GetGraph(pid, _startDateAux, _endDateAux,
                            selectedStatisticSeries[i], selectedIntervalSeries[i], selectedInterpolationSeries[i],
                            numMuestras * 2, isVersion23);
                        GraphData[i] = dtoGraphData;
                    }

                    //If the signals don't have data in selected dates, should we reload the dates?
                    bool isDataFound = false;
                    int firstIndexHasData = 0;

                    // A signal counts as having data only with more than one point; the loop
                    // records the first such index for the extended series.
                    for (int i = 0; i < SignalsSelected.Count && !isDataFound; i++)
                    {
                        isDataFound = GraphData.Length != 0 && GraphData[i] != null && GraphData[i].Datos != null && GraphData[i].Datos.Count > 1;

                        if (isDataFound)
                        {
                            firstIndexHasData = i;
                            break;
                        }
                    }

                    if (isDataFound)
                    {
                        bool shouldMakeLoadData = true;

                        // Runs only on the first pass. For a signal with an explicit interval
                        // whose full-window fetch hit the requested 2 × numMuestras cap, the
                        // visible range is fetched alone and the date of its last point becomes
                        // the new end. Reload is then called with secondTime true and LoadData is
                        // skipped.
                        for (int i = 0; i < SignalsSelected.Count; i++)
                        {
                            //If data has been downloaded with an interval, means that is needed to ensure
                            //the interval is beeing used giving correct numbers of points.
                            if (selectedIntervalSeries[i] != null && !secondTime)
                            {
                                // All five lines are cleared as soon as any signal has an explicit
                                // interval, even if no reload follows.
                                Line0Data = new List<FormattedLineData>();
                                Line0Info = "";
                                IconSerie0 = "";
                                Line1Data = new List<FormattedLineData>();
                                Line1Info = "";
                                IconSerie1 = "";
                                Line2Data = new List<FormattedLineData>();
                                Line2Info = "";
                                IconSerie2 = "";
                                Line3Data = new List<FormattedLineData>();
                                Line3Info = "";
                                IconSerie3 = "";
                                Line4Data = new List<FormattedLineData>();
                                Line4Info = "";
                                IconSerie4 = "";

                                //Get last date of returned data of graph to check that all the numMuestras*2 are returned.
                                DateTime? vrRndDate = null;
                                int numMuestrasReturned = 0;
                                if (GraphData.Length != 0 && GraphData[i] != null && GraphData[i].Datos != null && GraphData[i].Datos.Count > 1)
                                {
                                    numMuestrasReturned = GraphData[i].Datos.Count;
                                    // The date of the last returned point is recovered from its x
                                    // value through FormattedLineData.ObtenerFechaAsync.
                                    vrRndDate = await FormattedLineData.ObtenerFechaAsync(GraphData[i].Datos[GraphData[i].Datos.Count - 1].x);

                                    if (vrRndDate != null && numMuestras * 2 <= numMuestrasReturned)
                                    {
                                        DTOGraphData dtoGraphData = await graphManager.GetGraph(SignalsSelected[i].PID, VisibleRangeStartDate, VisibleRangeEndDate,
                                            selectedStatisticSeries[i], selectedIntervalSeries[i], selectedInterpolationSeries[i],
                                            numMuestras, isVersion23);
                                        // When the visible-range fetch returns nothing, checking
                                        // moves on to the next signal.
                                        if (dtoGraphData == null || dtoGraphData.Datos == null || dtoGraphData.Datos.Count == 0)
                                            continue;
                                        vrRndDate = await FormattedLineData.ObtenerFechaAsync(dtoGraphData.Datos[dtoGraphData.Datos.Count - 1].x);

                                        DependencyService.Get<IPlatformFeatures>().WriteLog(
                                            "DEBUG BORRAR- ANTES DE RELOAD VisibleRangeStartDate=" + VisibleRangeStartDate +
                                            " vrRndDate.Value=" + vrRndDate.Value + " secondTime=" + secondTime,
                                            CustomLogPriority.Error);

                                        // Reload only queues its work, so this toggle covers just
                                        // its synchronous part; the queued work sets the flag
                                        // again itself.
                                        ignoreDatesChangedEvents = true;
                                        Reload(VisibleRangeStartDate, (DateTime)vrRndDate, chart, true);
                                        ignoreDatesChangedEvents = false;

                                        // Only the first signal that qualifies triggers a reload;
                                        // the rest are not checked.
                                        shouldMakeLoadData = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (shouldMakeLoadData)
                        {
                            await LoadData(numMuestras, firstIndexHasData);
                        }
                    }
                    else
                    {
                        // No signal has more than one point, so every line is emptied and its
                        // legend shows just the PID; icons and extended data keep their previous
                        // values.
                        NoDataStripLineText = AppResources.NoDataFound;
                        Line0Data = new List<FormattedLineData>();
                        Line0Info = SignalsSelected.Count > 0 ? SignalsSelected[0].PID : "";
                        Line1Data = new List<FormattedLineData>();
                        Line1Info = SignalsSelected.Count > 1 ? SignalsSelected[1].PID : "";
                        Line2Data = new List<FormattedLineData>();
                        Line2Info = SignalsSelected.Count > 2 ? SignalsSelected[2].PID : "";
                        Line3Data = new List<FormattedLineData>();
                        Line3Info = SignalsSelected.Count > 3 ? SignalsSelected[3].PID : "";
                        Line4Data = new List<FormattedLineData>();
                        Line4Info = SignalsSelected.Count > 4 ? SignalsSelected[4].PID : "";
                    }
					
					// Cleared even when the interval branch has queued a second reload, which sets
					// it true again when its ReloadData starts.
					IsRunningActivity = false;
                }
            }
            catch(Exception e)
            {
                ignoreDatesChangedEvents = false;
                IsRunningActivity = false;
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e);
            }
        }
        
        /// <summary>
        /// Fetches the extended series only for firstIndexHasData, requesting numMuestras points
        /// over a window up to three range widths wide, then formats every line slot.
        /// </summary>
        private async Task LoadData(int numMuestras, int firstIndexHasData)
        {
            NoDataStripLineText = "";
            GraphDataExtended = await graphManager.GetGraph(SignalsSelected[firstIndexHasData].PID, _startDateExtendedAux, _endDateExtendedAux,
                                                 selectedStatisticSeries[firstIndexHasData], selectedIntervalSeries[firstIndexHasData], selectedInterpolationSeries[firstIndexHasData],
                                                 numMuestras, isVersion23);

			// Formatting is given EndDateExtended, the public property, not _endDateExtendedAux.
			List<FormattedLineData> lineData = await FormattedLineData.FormatLineData(GraphDataExtended, selectedStatisticSeries[firstIndexHasData], pointType[firstIndexHasData], null, EndDateExtended);
			Line0ExtendedData = lineData;
            // The navigator colour is taken from the colour model at the same index as the
            // extended series, so it matches that signal's line.
            RangeNavigatorColor = ((List<Color>)StylesSellaNor.Colors.colorModel)[firstIndexHasData];

			if (SignalsSelected.Count > 0)
			{
                // GraphData has one entry per signal, so the length checks only guard against an
                // empty or shorter array.
                lineData = await FormattedLineData.FormatLineData(GraphData.Length != 0 ? GraphData[0] : null, selectedStatisticSeries[0], pointType[0], SignalsSelected[0], EndDateExtended);
				Line0Data = lineData;
				Line0Info = LegendTextOfElement(0);
				IconSerie0 = IconTextOfElement(0);
			}
			else
			{
                Line0Data = new List<FormattedLineData>();
				Line0Info = "";
				IconSerie0 = "";
			}
			// Slots 1 to 4 repeat the same pattern: format when a signal exists at that index,
			// otherwise empty the line, legend and icon.
			if (SignalsSelected.Count > 1)
            {
                lineData = await FormattedLineData.FormatLineData(GraphData.Length > 1 ? GraphData[1] : null, selectedStatisticSeries[1], pointType[1], SignalsSelected[1], EndDateExtended);
				Line1Data = lineData;
				Line1Info = LegendTextOfElement(1);
				IconSerie1 = IconTextOfElement(1);                
            }
            else
            {
                Line1Data = new List<FormattedLineData>();
				Line1Info = "";
				IconSerie1 = "";
            }
			if (SignalsSelected.Count > 2)
            {
                lineData = await FormattedLineData.FormatLineData(GraphData.Length > 2 ? GraphData[2] : null, selectedStatisticSeries[2], pointType[2], SignalsSelected[2], EndDateExtended);
				Line2Data = lineData;
				Line2Info = LegendTextOfElement(2);
				IconSerie2 = IconTextOfElement(2);
            }
            else
            {
                Line2Data = new List<FormattedLineData>();
				Line2Info = "";
				IconSerie2 = "";
            }
			if (SignalsSelected.Count > 3)
            {
                lineData = await FormattedLineData.FormatLineData(GraphData.Length > 3 ? GraphData[3] : null, selectedStatisticSeries[3], pointType[3], SignalsSelected[3], EndDateExtended);
				Line3Data = lineData;
				Line3Info = LegendTextOfElement(3);
				IconSerie3 = IconTextOfElement(3);
            }
            else
            {
                Line3Data = new List<FormattedLineData>();
				Line3Info = "";
				IconSerie3 = "";
            }
			if (SignalsSelected.Count > 4)
            {
                lineData = await FormattedLineData.FormatLineData(GraphData.Length > 4 ? GraphData[4] : null, selectedStatisticSeries[4], pointType[4], SignalsSelected[4], EndDateExtended);
				Line4Data = lineData;
				Line4Info = LegendTextOfElement(4);
				IconSerie4 = IconTextOfElement(4);
            }
            else
            {
                Line4Data = new List<FormattedLineData>();
				Line4Info = "";
				IconSerie4 = "";
            }
        }

		/// <summary>
		/// Legend text is the description or PID depending on DescriptionInsteadOfTag. When graph
		/// data exists, it is followed by the humanized interval and, if an interpolation is set,
		/// its text, all in parentheses.
		/// </summary>
		private string LegendTextOfElement(int i)
		{
			string result = "";
			if (_appSettings.DescriptionInsteadOfTag)
				result = SignalsSelected[i].Descripcion;
			else
				result = SignalsSelected[i].PID;
			if (GraphData != null && GraphData[i] != null)
				result = result + " (" + ObtenerNombreMarca(GraphData[i].Intervalo) + (selectedInterpolationSeries[i] != null ? ", " + selectedInterpolationTextSeries[i] : "") + ")";
			return result;
		}

		/// <summary>
		/// A statistic of 0 is shown with the SV icon, so every series gets a non-zero key.
		/// </summary>
		private string IconTextOfElement(int i)
		{
			StatisticFields st = StadisticOfElement(i);
			if (st == 0)
				st = StatisticFields.SV;
			return "st" + (int)st;
		}

		/// <summary>
		/// A stored 0 means no choice was made, so the signal's DefaultStatistical name is parsed;
		/// a failed parse gives None.
		/// </summary>
		private StatisticFields StadisticOfElement(int i)
        {
			StatisticFields st;
            if (selectedStatisticSeries[i] == 0)
			{
				if (!Enum.TryParse(SignalsSelected[i].DefaultStatistical, out st))
					st = StatisticFields.None;
			}
			else
				st = selectedStatisticSeries[i];
			return st;
        }

		#region Private Methods
		
		/// <summary>
		/// Gets the name of the mark.
		/// </summary>
		/// <returns>The name of the mark.</returns>
		/// <param name="intervalo">Intervalo (milliseconds).</param>
		private string ObtenerNombreMarca(long intervalo)
		{
			// An interval of 0 shows the raw-data label. Otherwise up to two units from years down
			// to seconds are used, in the Idiom culture or "en"; for example, 5,400,000 ms becomes
			// "1 hour, 30 minutes".
			string result = "";
			if (intervalo != 0)
			{
				result = TimeSpan.FromMilliseconds(intervalo).Humanize(2, new System.Globalization.CultureInfo(!string.IsNullOrEmpty(_appSettings.Idiom) ? _appSettings.Idiom : "en"), TimeUnit.Year, TimeUnit.Second, ", ");
			}
			else
            {
                result = AppResources.RawData;
            }
			
			return result;
		}

		#endregion

		#region public static methods

        /// <summary>
        /// Half the screen width in device-independent units. iOS uses the platform feature, other
        /// platforms divide Display.Width by Display.Scale; for example, 1080 px at scale 3 gives
        /// 360 / 2 = 180. When resolving or measuring fails, the error is logged and 500 is used.
        /// </summary>
        public static int GetNumMuestras()
        {
            int numMuestras = 500;
            try
            {
                IDevice device = XLabs.Ioc.Resolver.Resolve<IDevice>();
                numMuestras = (((Device.RuntimePlatform == Device.iOS) ? DependencyService.Get<IPlatformFeatures>().GetScreenWidth() : (int)(device.Display.Width / device.Display.Scale)) / 2);
            }
            catch(Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e);
            }

            return numMuestras;
        }

		#endregion
    }
}
