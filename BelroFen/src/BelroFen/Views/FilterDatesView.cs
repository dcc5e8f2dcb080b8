/*
 * Shows a filter page for choosing a date range and, in graph mode, a sampling interval, statistic
 * and optional interpolation for each plotted series, then hands the choices back through
 * AcceptClicked. The constructor builds the controls with GetLayout, which uses the static
 * ComputeGridDates for the period and date rows and CreateSignalLayout for each series. Input
 * stays disabled until GetCombosValues has fetched the option lists from the REST services and
 * filled the pickers on the main thread. Each series owns slot i of several parallel arrays of
 * pickers and option dictionaries, all sized to SignalsVM.MAXIMUM_SIGNALS and bounded by
 * _signalsSelectedCount. Common pickers and series pickers keep each other in step through event
 * handlers that are detached while one side writes the other, and duplicating or removing a series
 * rebuilds or shifts those slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Refit;
using BelroFen.Controls;
using SMFramework.Styles;
using SMFramework.Views;
using Syncfusion.SfAutoComplete.XForms;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using SellaNor.Enums;
using Xamarin.Forms;
using BelroFen.Resources;
using BelroFen.ViewModels;

namespace BelroFen.Views
{
    /// <summary>
    /// A page with two modes, chosen by which constructor is used. List mode edits only a date
    /// range. Graph mode also edits an interval, a statistic and an optional interpolation per
    /// series, with common pickers that mirror the series when they agree. The page pops itself on
    /// accept. It also pops on cancel and on load errors, but only in graph mode.
    /// </summary>
    public class FilterDatesView : BaseContentPage
    {
        /// <summary>
        /// Star weights for the label column and the control column of each form row. Together they
        /// are 1.0, so the label takes 22% and the control 78% of the width left after the fixed
        /// icon column of sizeOfImage units.
        /// </summary>
        public const double leftSizeGrid = 0.22;
        public const double rightSizeGrid = 0.78;
        public const double sizeOfImage = 35;
        /// <summary>
        /// Width requests for pickers on phones and on tablets. Both are 100, so every idiom check
        /// that chooses between them gives the same width.
        /// </summary>
        public const int pickersWidthRequest = 100;
        public const int pickersWidthRequestTablet = 100;
        /// <summary>
        /// The range being edited. The constructor, the period presets and the calendar write it,
        /// and ChangeDatesLabel shows it.
        /// </summary>
        DateTime initDate;
        DateTime endDate;
        /// <summary>
        /// The range the page opened with. List mode falls back to it when the edited start is
        /// after the end.
        /// </summary>
        DateTime _initialStartDate;
        DateTime _initialEndDate;
        Label initDateFormatted;
        Label endDateFormatted;
        /// <summary>
        /// Time pickers created by ComputeGridDates. They are placed in the form only in graph
        /// mode, but list mode still holds them, and PickerRange_SelectedIndexChanged sets their
        /// times in both modes.
        /// </summary>
        MyTimePicker initHour;
        MyTimePicker endHour;
        /// <summary>
        /// Times passed in by the graph constructor. The list constructor leaves them at zero, and
        /// they are shown only when ComputeGridDates receives withHours as true.
        /// </summary>
        TimeSpan _startHour;
        TimeSpan _endHour;
        Picker pickerRange;
        /// <summary>
        /// Every per-series control and option dictionary shares one index: slot i belongs to
        /// _signalsSelected[i]. The arrays have SignalsVM.MAXIMUM_SIGNALS slots, and only the first
        /// _signalsSelectedCount are live.
        /// </summary>
        AutoCompleteRounded[] pickerIntervalSeries;

        Picker pickerStatistics;
        Picker[] pickerStatisticsSeries;
        AutoCompleteRounded pickerInterval;
        Picker pickerInterpolation;
        Picker[] pickerInterpolationSeries;
        int _selectedIndexRange;
        /// <summary>
        /// Selections handed in by the caller. They are used to restore the pickers once the
        /// options arrive.
        /// </summary>
        long?[] _selectedIntervalSeries;
        string[] _selectedIntervalTextSeries;
        long? _selectedInterval = 0;
        string _selectedIntervalText;
        int? _selectedInterpolation;
        int?[] _selectedInterpolationSeries;
        StatisticFields? _selectedStatistic;
        StatisticFields[] _selectedStatisticSeries;
        /// <summary>
        /// Copies of the caller's signals. Duplicate and remove taps change this list, and
        /// AcceptButton passes it back in the event arguments.
        /// </summary>
        List<Signal> _signalsSelected;
        /// <summary>
        /// Kept apart from _signalsSelected.Count on purpose. ButtonDuplicateSignals_Tapped appends
        /// to the list first and updates this count last, and every loop over the series pickers
        /// runs to this value.
        /// </summary>
        int _signalsSelectedCount;
        /// <summary>
        /// False for the date-only list page, true for the graph page. GetLayout, GetCombosValues,
        /// AcceptButton and CancelButton branch on it, so it must be set before GetLayout runs.
        /// </summary>
        bool isGraph = false;
        StackLayout wrapperSignalsPart, wrapperLabelSignals;
        ActivityIndicator activityIndicator;
        StackLayout wrapperCommonPart;
        ScrollView wrapperWithScroll;

        /// <summary>
        /// Supplies the server, port and API path for the REST clients, and the style ids for the
        /// labels.
        /// </summary>
        IAppSettings iAppSettings = new AppSettings();
        /// <summary>
        /// Maps each period's display text to its server mark. The personalised entry maps to null
        /// and is added last. Picker items are added by enumerating these keys, and the index logic
        /// expects that order to match the order of addition.
        /// </summary>
        Dictionary<string, MarkItem> namePeriod = new Dictionary<string, MarkItem>();
        /// <summary>
        /// The reference moment for presets and the calendar. Preset ranges end here, not at the
        /// device clock.
        /// </summary>
        public DateTime _today;
        /// <summary>
        /// Set in GetCombosValues from the series types. When it is false, the common statistic and
        /// interpolation pickers are disabled, and no series handler pushes changes back to them.
        /// </summary>
        bool allSignalsAreSameType;

        /// <summary>
        /// Maps statistic descriptions to values for the common picker. It is filled only when all
        /// series share a type.
        /// </summary>
        Dictionary<string, StatisticFields> nameStatistics = new Dictionary<string, StatisticFields>();
        /// <summary>
        /// Maps interval text to a mark. "Auto" is the first key and maps to null. The common field
        /// and every series field use this one list of suggestions, and GetInterval looks typed
        /// text up here.
        /// </summary>
        Dictionary<string, MarkItem> nameInterval = new Dictionary<string, MarkItem>();

        /// <summary>
        /// Maps interpolation names to methods for the common picker, with "None" mapped to null at
        /// index 0.
        /// </summary>
        Dictionary<string, DTOInterpolate> nameInterpolation = new Dictionary<string, DTOInterpolate>();
        /// <summary>
        /// Per-series versions of nameInterpolation and nameStatistics. Each holds one dictionary
        /// per series slot, indexed like the per-series pickers.
        /// </summary>
        Dictionary<string, DTOInterpolate>[] nameInterpolationSeries;

        Dictionary<string, StatisticFields>[] nameStatisticsSeries;
        /// <summary>
        /// Set only by the graph constructor. When it is false, no interpolation picker is created,
        /// so each use of pickerInterpolation or pickerInterpolationSeries is guarded by it.
        /// </summary>
        bool _shouldShowInterpolation;

        /// <summary>
        /// Raised by AcceptButton with a DateFilterEventArgs and a null sender, just before the
        /// page is popped.
        /// </summary>
        public event EventHandler AcceptClicked;

        /// <summary>
        /// List mode: only the period and the two dates can be edited. The per-series arrays stay
        /// null because isGraph is false, so no graph path runs.
        /// </summary>
        public FilterDatesView(DateTime startDate, DateTime endDate, DateTime today, int selectedIndexRange)
        {
            _today = today;
            Title = AppResources.NotificationFilter;
            BindingContext = new FilterDatesVM();
            ToolbarItems.Add(new ToolbarItem(AppResources.OK, "", AcceptButton, ToolbarItemOrder.Default, 0));
            _initialStartDate = startDate;
            _initialEndDate = endDate;
            initDate = startDate;
            this.endDate = endDate;
            _selectedIndexRange = selectedIndexRange;
            isGraph = false;

            Content = GetLayout();
            ChangeDatesLabel();
            // The options load in the background, and the constructor returns first. Input stays
            // disabled until GetCombosValues finishes its main-thread block. Its own catch handles
            // failures.
            Task.Run(async () =>
            {
                await GetCombosValues();
            });
        }

        /// <summary>
        /// Graph mode. The caller's selections are stored, the signals are copied and the
        /// per-series arrays are allocated, and only then is the layout built and the loading
        /// started. The order matters, because GetLayout reads isGraph and
        /// _shouldShowInterpolation, and CreateSignalLayout writes into the arrays.
        /// </summary>
        public FilterDatesView(DateTime startDate, DateTime endDate, TimeSpan startHour, TimeSpan endHour, DateTime today, int selectedIndexRange, long?[] selectedIntervalSeries, string[] selectedIntervalTextSeries, long? selectedInterval, string selectedIntervalText, int? selectedInterpolation, int?[] selectedInterpolationSeries, StatisticFields? selectedStatistic, StatisticFields[] selectedStatisticSeries, List<Signal> SignalsSelected, bool shouldShowInterpolation)
        {

            _today = today;
            Title = AppResources.ConfigureGraph;
            BindingContext = new FilterDatesVM();
            ToolbarItems.Add(new ToolbarItem(AppResources.OK, "", AcceptButton, ToolbarItemOrder.Default, 0));
            _shouldShowInterpolation = shouldShowInterpolation;

            _initialStartDate = startDate;
            _initialEndDate = endDate;
            _startHour = startHour;
            _endHour = endHour;
            initDate = startDate;
            this.endDate = endDate;
            _selectedIndexRange = selectedIndexRange;
            _selectedIntervalSeries = selectedIntervalSeries;
            _selectedIntervalTextSeries = selectedIntervalTextSeries;
            _selectedInterval = selectedInterval;
            _selectedIntervalText = selectedIntervalText;
            _selectedInterpolation = selectedInterpolation;
            _selectedInterpolationSeries = selectedInterpolationSeries;
            _selectedStatistic = selectedStatistic;
            _selectedStatisticSeries = selectedStatisticSeries;
            _signalsSelected = new List<Signal>();
            // Each signal is rebuilt as a new object with CamposExtra cleared. Flags changed here,
            // such as isLastTimeDuplicated, and series added or removed here therefore do not
            // touch the caller's list or its items.
            for (int s = 0; s < SignalsSelected.Count; s++)
            {
                _signalsSelected.Add(new Signal()
                {
                    CamposExtra = null,
                    Comentarios = SignalsSelected[s].Comentarios,
                    Descripcion = SignalsSelected[s].Descripcion,
                    ExtendedConfig = SignalsSelected[s].ExtendedConfig,
                    FormatoDato = SignalsSelected[s].FormatoDato,
                    IdAutoIncrement = SignalsSelected[s].IdAutoIncrement,
                    Id_Agrupacion = SignalsSelected[s].Id_Agrupacion,
                    MaxDecimales = SignalsSelected[s].MaxDecimales,
                    Origen = SignalsSelected[s].Origen,
                    PID = SignalsSelected[s].PID,
                    TipoPunto = SignalsSelected[s].TipoPunto,
                    unidades = SignalsSelected[s].unidades,
                    isDuplicated = SignalsSelected[s].isDuplicated,
                    DefaultStatistical = SignalsSelected[s].DefaultStatistical,
                    isLastTimeDuplicated = SignalsSelected[s].isLastTimeDuplicated,
                });
            }
            _signalsSelectedCount = _signalsSelected.Count;

            // Every per-series array is sized to the maximum rather than to the current count, so
            // a duplicate can take the next free slot without resizing.
            nameStatisticsSeries = new Dictionary<string, StatisticFields>[SignalsVM.MAXIMUM_SIGNALS];
            pickerStatisticsSeries = new Picker[SignalsVM.MAXIMUM_SIGNALS];
            pickerIntervalSeries = new AutoCompleteRounded[SignalsVM.MAXIMUM_SIGNALS];
            pickerInterpolationSeries = new Picker[SignalsVM.MAXIMUM_SIGNALS];
            nameInterpolationSeries = new Dictionary<string, DTOInterpolate>[SignalsVM.MAXIMUM_SIGNALS];
            isGraph = true;

            Content = GetLayout();
            ChangeDatesLabel();
            // Unlike the list constructor, the load is started from the main thread.
            // GetCombosValues still posts its picker filling through BeginInvokeOnMainThread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetCombosValues();
            });
        }

        /// <summary>
        /// Loads the options for every picker from the server, then fills the pickers on the main
        /// thread. Any failure shows a communication error and leaves the screen.
        /// </summary>
        async Task GetCombosValues()
        {
            try
            {
                // A null or empty result leaves only the personalised entry in namePeriod.
                List<MarkItem> periods = await new GraphManager().GetPeriods();

                if (periods != null && periods.Count > 0)
                {
                    foreach (MarkItem p in periods)
                    {
                        // Spaces are removed to build the resource key. If there is no
                        // translation, the raw server text is kept, so two periods that end up
                        // with the same name would throw on Add.
                        string name = p.Text.Replace(" ", "");

                        try
                        {
                            // If the lookup fails, or the translation is missing or empty, the raw
                            // server text is used instead.
                            name = AppResources.ResourceManager.GetString(name, AppResources.Culture);
                            if (string.IsNullOrEmpty(name)) name = p.Text;
                        }
                        catch (Exception e)
                        {
                            name = p.Text;
                        }
                        namePeriod.Add(name, p);
                    }
                }
                // A -1 index means no preset. It points at the personalised entry, which is added
                // next at position namePeriod.Count.
                if (_selectedIndexRange == -1)
                {
                    // Example: with five periods the keys take indices 0 to 4, so
                    // _selectedIndexRange becomes 5, the personalised entry.
                    _selectedIndexRange = namePeriod.Count;
                }
                namePeriod.Add(AppResources.MarkPersonalized, null);

                // The Refit client for marks is built from the app settings. Each request below
                // sends the bearer token from ApiHelper.
                IMarkApi _markApi = RestService.For<IMarkApi>(ApiHelper.GetUrlApi(iAppSettings.Server, iAppSettings.Port, iAppSettings.ApiPath));
                if (isGraph)
                {
                    // First() assumes at least one series. With an empty list, it throws and the
                    // screen closes with an error.
                    var pidType = _signalsSelected.First().TipoPunto;
                    // Null entries count as matching. Example: types A, A, B make this false, so
                    // each series fetches its own statistics and interpolations.
                    allSignalsAreSameType = _signalsSelected.All(x => x == null || x.TipoPunto == pidType);

                    // "Auto" is added first so that it is index 0 and maps to null, meaning no
                    // fixed interval.
                    MarksDTO marks = await _markApi.GetMarks(ApiHelper.GetTokenBearer());
                    nameInterval.Add(AppResources.Auto, null);
                    // A mark whose text is already a key, including one equal to the localised
                    // "Auto", throws on Add. The outer catch then shows the error and leaves the
                    // screen.
                    foreach (MarkItem m in marks.Marks)
                    {
                        nameInterval.Add(m.Text, m);
                    }

                    IHistoricApi _historicAPI = RestService.For<IHistoricApi>(ApiHelper.GetUrlApi(iAppSettings.Server, iAppSettings.Port, iAppSettings.ApiPath));
                    List<StatisticFields> listStatistics = null;
                    if (allSignalsAreSameType)
                    {
                        listStatistics = await _historicAPI.GetHistoricStatisticsParameters(pidType, ApiHelper.GetTokenBearer());
                        // These statistics are never offered for graphs. The same list is later
                        // shared by every series when all series are of the same type.
                        listStatistics.Remove(StatisticFields.OutLiers);
                        listStatistics.Remove(StatisticFields.Variance);
                        listStatistics.Remove(StatisticFields.StandardDeviation);
                        listStatistics.Remove(StatisticFields.ModeCount);
                        listStatistics.Remove(StatisticFields.SamplesTrue);
                        listStatistics.Remove(StatisticFields.SamplesFalse);
                    }

                    // In the same-type case, each series still gets its own dictionary, but every
                    // one is built from the single list fetched above.
                    for (int i = 0; i < _signalsSelectedCount; i++)
                    {
                        pidType = _signalsSelected[i].TipoPunto;
                        if (!allSignalsAreSameType)
                        {
                            // When series types differ, each series gets its own list, without the
                            // statistics left out above, and the common statistic picker stays disabled.
                            listStatistics = await _historicAPI.GetHistoricStatisticsParameters(pidType, ApiHelper.GetTokenBearer());
                            listStatistics.RemoveAll(st => st == StatisticFields.OutLiers || st == StatisticFields.Variance || st == StatisticFields.StandardDeviation || st == StatisticFields.ModeCount || st == StatisticFields.SamplesTrue || st == StatisticFields.SamplesFalse);
                        }

                        nameStatisticsSeries[i] = new Dictionary<string, StatisticFields>();
                        foreach (StatisticFields st in listStatistics)
                        {
                            // Mode and ModeValue map to the same description, so receiving both
                            // from the server would throw a duplicate key error.
                            nameStatisticsSeries[i].Add(StatisticDescription(st), st);
                        }
                    }

                    IGraphsApi _graphApi = RestService.For<IGraphsApi>(ApiHelper.GetUrlApi(iAppSettings.Server, iAppSettings.Port, iAppSettings.ApiPath));
                    // Interpolations are fetched only when the caller asked to show them.
                    // Otherwise nameInterpolation stays empty and the slots of
                    // nameInterpolationSeries stay null.
                    if (_shouldShowInterpolation)
                    {
                        pidType = _signalsSelected.First().TipoPunto;
                        List<DTOInterpolate> interpolations = null;
                        if (allSignalsAreSameType)
                        {
                            interpolations = await _graphApi.GetInterpolationMethods(pidType, ApiHelper.GetTokenBearer());
                        }

                        for (int i = 0; i < _signalsSelectedCount; i++)
                        {
                            pidType = _signalsSelected[i].TipoPunto;
                            if (!allSignalsAreSameType)
                            {
                                interpolations = await _graphApi.GetInterpolationMethods(pidType, ApiHelper.GetTokenBearer());
                            }

                            nameInterpolationSeries[i] = new Dictionary<string, DTOInterpolate>();
                            // "None" is always index 0. GetPickerInterpolationIndex and
                            // AcceptButton rely on that +1 offset.
                            nameInterpolationSeries[i].Add(AppResources.None, null);

                            foreach (DTOInterpolate i2 in interpolations)
                            {
                                // A method name that repeats, or that equals the localised "None",
                                // throws on Add and ends in the outer catch.
                                nameInterpolationSeries[i].Add(i2.name, i2);
                            }
                        }
                        if (allSignalsAreSameType)
                        {
                            nameInterpolation.Add(AppResources.None, null);
                            foreach (DTOInterpolate i2 in interpolations)
                            {
                                nameInterpolation.Add(i2.name, i2);
                            }
                        }
                        else
                        {
                            // The picker was created in GetLayout, so it can be disabled here,
                            // before the main-thread block below fills the others.
                            pickerInterpolation.Title = AppResources.Disabled;
                            pickerInterpolation.IsEnabled = false;
                        }
                    }

                    if (allSignalsAreSameType)
                    {
                        // A new dictionary replaces the empty one from the field initialiser. It
                        // is filled from the same list the series used.
                        nameStatistics = new Dictionary<string, StatisticFields>();
                        foreach (StatisticFields st in listStatistics)
                        {
                            nameStatistics.Add(StatisticDescription(st), st);
                        }
                    }
                    else
                    {
                        pickerStatistics.Title = AppResources.Disabled;
                        pickerStatistics.IsEnabled = false;
                    }
                }

                // All picker filling happens here, after every request has finished. An exception
                // thrown inside this block is not caught by the surrounding try, because the block
                // runs later on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (string period in namePeriod.Keys)
                    {
                        try
                        {
                            // Each Items.Add is guarded. A failure shows the error and leaves the
                            // screen, but the loop still goes on over the remaining names.
                            pickerRange.Items.Add(period);
                        }
                        catch (Exception e)
                        {
                            MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                            CancelButton();
                        }
                    }
                    // This has to run after the items are added, otherwise the index is out of
                    // range.
                    pickerRange.SelectedIndex = _selectedIndexRange;

                    if (isGraph)
                    {
                        // The common interval field suggests the same texts as the series fields.
                        pickerInterval.AutoCompleteSource = nameInterval.Keys.ToList();
                        // The caller's stored text is shown as it is. It is not checked against
                        // nameInterval until the field loses focus or the page is accepted.
                        pickerInterval.Text = _selectedIntervalText;

                        foreach (string name in nameStatistics.Keys)
                        {
                            try
                            {
                                pickerStatistics.Items.Add(name);
                            }
                            catch (Exception e)
                            {
                                MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                                CancelButton();
                            }
                        }
                        if (_selectedStatistic != null)
                        {
                            // An index of -1 is left when the stored statistic is not among the
                            // offered names.
                            pickerStatistics.SelectedIndex = GetStatisticIndex(_selectedStatistic.Value, pickerStatistics);
                        }
                        else
                        {
                            // A null stored statistic is shown as "Several" with no selection.
                            // This is the same state UpdatePickerStatististicsText sets when the
                            // series differ.
                            pickerStatistics.SelectedIndex = -1;
                            pickerStatistics.Title = AppResources.Several;
                        }
                        if (allSignalsAreSameType)
                        {
                            // The handlers are attached only after the initial selection, so
                            // setting it does not push it to every series.
                            pickerStatistics.SelectedIndexChanged += PickerStatistics_SelectedIndexChanged;
                        }

                        if (_shouldShowInterpolation)
                        {
                            // Items follow the order of nameInterpolation, so index 0 is "None".
                            foreach (string name in nameInterpolation.Keys)
                            {
                                pickerInterpolation.Items.Add(name);
                            }
                            if (_selectedInterpolation != null && _selectedInterpolation < 0)
                            {
                                pickerInterpolation.SelectedIndex = -1;
                                pickerInterpolation.Title = AppResources.Several;
                            }
                            // This unconditional assignment overrides the -1 just set above for a
                            // negative value. A value of -1 maps to index 0, "None".
                            pickerInterpolation.SelectedIndex = GetPickerInterpolationIndex(_selectedInterpolation);
                            if (allSignalsAreSameType)
                            {
                                pickerInterpolation.SelectedIndexChanged += PickerInterpolation_SelectedIndexChanged;
                            }
                        }
                        // The series pickers are filled last. By then the common pickers already
                        // hold their items, so the series handlers attached inside can update
                        // them.
                        ComputeSeriesPickers(_signalsSelectedCount);
                    }
                    // Input is enabled only here. If any request fails, this line is never
                    // reached, and the catch below leaves the screen instead.
                    IsChargingScreen(false);
                });
            }
            catch (Exception e)
            {
                // The exception is logged through the platform service before the user sees the
                // generic error.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                CancelButton();
            }
        }

        /// <summary>
        /// Converts a stored interpolation value to a picker index, because "None" takes slot 0.
        /// null maps to 0, and n maps to n + 1.
        /// </summary>
        int GetPickerInterpolationIndex(int? index)
        {
            if (index == null)
            {
                return 0;
            }
            else
            {
                // Example: a stored 2 gives index 3, because "None" sits at 0. A stored -1 gives
                // 0.
                return (int)(index) + 1;
            }
        }

        /// <summary>
        /// Shows the spinner and disables both input sections while isCharging is true. The null
        /// checks matter because GetLayout calls this in list mode, where wrapperSignalsPart is
        /// never created. AcceptButton reads activityIndicator.IsRunning to ignore taps during
        /// loading.
        /// </summary>
        void IsChargingScreen(bool isCharging)
        {
            if (activityIndicator != null)
            {
                activityIndicator.IsRunning = isCharging;
                activityIndicator.IsVisible = isCharging;
            }
            if (wrapperCommonPart != null)
            {
                wrapperCommonPart.IsEnabled = !isCharging;
            }
            if (wrapperSignalsPart != null)
            {
                wrapperSignalsPart.IsEnabled = !isCharging;
            }
        }

        /// <summary>
        /// Fills the first indexStop series pickers with their options and restores their stored
        /// selections, where there are any. It expects the dictionaries and pickers for those
        /// indices to already exist.
        /// </summary>
        void ComputeSeriesPickers(int indexStop)
        {
            for (int i = 0; i < indexStop; i++)
            {
                foreach (string name in nameStatisticsSeries[i].Keys)
                {
                    try
                    {
                        pickerStatisticsSeries[i].Items.Add(name);
                    }
                    catch (Exception e)
                    {
                        MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                        CancelButton();
                    }
                }
                // The suggestion list for the series field opens below it.
                pickerIntervalSeries[i].SuggestionBoxPlacement = SuggestionBoxPlacement.Bottom;
                pickerIntervalSeries[i].AutoCompleteSource = nameInterval.Keys.ToList();
                // The stored selections may cover only the series the screen opened with. A series
                // added since (a removal passes its index as indexStop) gets the default here.
                pickerIntervalSeries[i].Text = _selectedIntervalTextSeries.ElementAtOrDefault(i);
                // CreateSignalLayout already subscribed this handler, so after this line it fires
                // twice per focus change.
                pickerIntervalSeries[i].FocusChanged += PickerIntervalSeries_FocusChanged;

                // A missing stored statistic gives the enum's default value, and GetStatisticIndex
                // returns -1 when that value's description is not an item. Like the text line
                // above, this needs _selectedStatisticSeries to be non-null, since
                // ElementAtOrDefault throws on a null source.
                pickerStatisticsSeries[i].SelectedIndex = GetStatisticIndex(_selectedStatisticSeries.ElementAtOrDefault(i), pickerStatisticsSeries[i]);
                if (allSignalsAreSameType)
                {
                    pickerStatisticsSeries[i].SelectedIndexChanged += PickerStatisticsSeries_SelectedIndexChanged;
                }

                if (_shouldShowInterpolation)
                {
                    foreach (string name in nameInterpolationSeries[i].Keys)
                    {
                        try
                        {
                            pickerInterpolationSeries[i].Items.Add(name);
                        }
                        catch (Exception e)
                        {
                            MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                            CancelButton();
                        }
                    }
                    // The stored value is used directly as the index, without the +1 of
                    // GetPickerInterpolationIndex. This matches AcceptButton, which returns the
                    // raw per-series index. A missing or null value selects 0, "None".
                    pickerInterpolationSeries[i].SelectedIndex = _selectedInterpolationSeries.ElementAtOrDefault(i) ?? 0;
                    if (allSignalsAreSameType)
                    {
                        pickerInterpolationSeries[i].SelectedIndexChanged += PickerInterpolationSeries_SelectedIndexChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the localised label for a statistic. The same label is the key in the statistic
        /// dictionaries and the text of the picker items, so lookups in both directions go through
        /// it.
        /// </summary>
        string StatisticDescription(StatisticFields statistic)
        {
            switch (statistic)
            {
                case StatisticFields.Absolute:
                    return AppResources.StatisticDefault;
                case StatisticFields.Accumulated:
                    return AppResources.StatisticAccumulated;
                case StatisticFields.Amplitude:
                    return AppResources.StatisticAmplitude;
                case StatisticFields.Average:
                    return AppResources.StatisticAverage;
                case StatisticFields.Count:
                    return AppResources.StatisticCount;
                case StatisticFields.Maximum:
                    return AppResources.StatisticMax;
                case StatisticFields.MaxMin:
                    return AppResources.StatisticMaxAndMin;
                case StatisticFields.Minimum:
                    return AppResources.StatisticMin;
                case StatisticFields.Mode:
                case StatisticFields.ModeValue:
                    return AppResources.StatisticMode;
                case StatisticFields.OutLiers:
                    return AppResources.StatisticOutLiers;
                case StatisticFields.SamplesFalse:
                    return AppResources.StatisticSamplesFalse;
                case StatisticFields.SamplesTrue:
                    return AppResources.StatisticSamplesTrue;
                case StatisticFields.StandardDeviation:
                    return AppResources.StatisticStandardDeviation;
                case StatisticFields.Variance:
                    return AppResources.StatisticVariance;
                case StatisticFields.ModeCount:
                    return AppResources.StatisticModeCount;
            }
            // Any value not listed gets this same fallback label, so two such values offered
            // together would collide as dictionary keys.
            return "";
        }

        /// <summary>
        /// Finds a statistic's position by its label among the picker's items. It returns -1 when
        /// the label is absent, which leaves the picker unselected.
        /// </summary>
        int GetStatisticIndex(StatisticFields selectedStatistic, Picker picker)
        {
            int index = picker.Items.IndexOf(StatisticDescription(selectedStatistic));
            return index;
        }

        /// <summary>
        /// The reverse of GetStatisticIndex for series i: it goes from index to item text to
        /// statistic. The index must point at an item. A value of -1, meaning nothing is selected,
        /// throws when Items is indexed.
        /// </summary>
        StatisticFields GetStatisticByIndex(int selectedStatisticIndex, int i)
        {
            return nameStatisticsSeries[i][pickerStatisticsSeries[i].Items[selectedStatisticIndex]];
        }

        /// <summary>
        /// Turns interval text into milliseconds. A known text gives its mark's value, or null for
        /// "Auto". Any other text goes to CalculaMarcaAlVuelo, which may rewrite the field to its
        /// normalised form or return null. The text must not be null, since ContainsKey throws on a
        /// null key.
        /// </summary>
        long? GetInterval(string interval, AutoCompleteRounded pickerInt)
        {
            long? selected;
            if (nameInterval.ContainsKey(interval))
            {
                MarkItem selectedMarkItem = nameInterval[interval];
                if (selectedMarkItem != null)
                {
                    selected = selectedMarkItem.Value;
                }
                else
                {
                    selected = null;
                }
            }
            else
            {
                selected = CalculaMarcaAlVuelo(interval, pickerInt);
            }
            return selected;
        }

        /// <summary>
        /// The toolbar OK item calls this, and it forwards to the parameterless version.
        /// </summary>
        private void AcceptButton(object sender, EventArgs e)
        {
            AcceptButton();
        }

        /// <summary>
        /// Gathers every selection into a DateFilterEventArgs, raises AcceptClicked and pops the
        /// page. Taps made while the options are still loading are ignored, because the spinner is
        /// running then.
        /// </summary>
        async void AcceptButton()
        {
            if (!activityIndicator.IsRunning)
            {
                DateFilterEventArgs args = new DateFilterEventArgs();
                if (isGraph)
                {
                    // The graph mode compares times only when both dates fall on the same day.
                    // Earlier dates with a later hour are valid.
                    bool isWrong = initDate.Date > endDate.Date || (initDate.Date == endDate.Date && initHour.Time > endHour.Time);
                    if (isWrong)
                    {
                        MessageHelper.ShowErrorMessage(AppResources.GreaterDateError, 1500);
                        return;
                    }
                    // isWrong is always false here because of the return above. The ternaries keep
                    // the original values only in the non-graph path.
                    args.startDate = isWrong ? _initialStartDate : initDate.Date;
                    args.endDate = isWrong ? _initialEndDate : endDate.Date;
                    args.startHour = isWrong ? _startHour : initHour.Time;
                    args.endHour = isWrong ? _endHour : endHour.Time;
                }
                else
                {
                    // In the list mode, an inverted range is not rejected. It silently falls back
                    // to the dates the screen was opened with.
                    bool isWrong = initDate.Date > endDate.Date;
                    args.startDate = isWrong ? _initialStartDate : initDate.Date;
                    args.endDate = isWrong ? _initialEndDate : endDate.Date;
                }

                // The raw picker index is returned, so after the calendar has been used, the
                // caller gets the personalised entry's index.
                args.selectedIndexRange = pickerRange.SelectedIndex;

                if (isGraph)
                {
                    // Both arrays are sized to the current series count. After duplicates or
                    // removals, this may differ from the count the page opened with.
                    args.selectedInterpolationSeries = new int?[_signalsSelectedCount];
                    args.selectedInterpolationTextSeries = new string[_signalsSelectedCount];

                    if (_shouldShowInterpolation)
                    {
                        if (pickerInterpolation.SelectedIndex == 0)
                        {
                            args.selectedInterpolation = null;
                        }
                        else
                        {
                            // The -1 undoes the "None" offset, so index k is returned as k - 1.
                            args.selectedInterpolation = pickerInterpolation.SelectedIndex - 1;
                        }

                        for (int i = 0; i < _signalsSelectedCount; i++)
                        {
                            if (pickerInterpolationSeries[i].SelectedIndex == 0)
                            {
                                args.selectedInterpolationSeries[i] = null;
                                args.selectedInterpolationTextSeries[i] = "";
                            }
                            else
                            {
                                // Per-series values are returned as the raw picker index, without
                                // the -1 applied to the common picker.
                                args.selectedInterpolationSeries[i] = pickerInterpolationSeries[i].SelectedIndex;
                                args.selectedInterpolationTextSeries[i] = pickerInterpolationSeries[i].SelectedItem.ToString();
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < _signalsSelectedCount; i++)
                        {
                            args.selectedInterpolationSeries[i] = null;
                            args.selectedInterpolationTextSeries[i] = "";
                        }
                    }

                    // The index is -1 when the series differ ("Several") or when the common picker
                    // is disabled for mixed types. Both cases return null.
                    if (pickerStatistics.SelectedIndex == -1)
                    {
                        args.selectedStatistic = null;
                    }
                    else
                    {
                        // The item text is the key into nameStatistics, which has the same entries
                        // the picker was filled from.
                        args.selectedStatistic = nameStatistics[pickerStatistics.Items[pickerStatistics.SelectedIndex]];
                    }

                    args.selectedStatisticSeries = new StatisticFields[_signalsSelectedCount];
                    args.selectedIntervalSeries = new long?[_signalsSelectedCount];
                    args.selectedIntervalTextSeries = new string[_signalsSelectedCount];
                    for (int i = 0; i < _signalsSelectedCount; i++)
                    {
                        // An empty series interval is normalised to "Auto" or a parsed mark before
                        // it is read.
                        if (string.IsNullOrEmpty(pickerIntervalSeries[i].Text))
                        {
                            PickerIntervalSeriesFocusChanged(pickerIntervalSeries[i]);
                        }

                        // Each series picker must have a selection here. See GetStatisticByIndex
                        // for what happens with -1.
                        args.selectedStatisticSeries[i] = GetStatisticByIndex(pickerStatisticsSeries[i].SelectedIndex, i);
                        // GetInterval may rewrite the field's text through CalculaMarcaAlVuelo, so
                        // the text read on the next line can already be the normalised form, such
                        // as "15m".
                        args.selectedIntervalSeries[i] = GetInterval(pickerIntervalSeries[i].Text, pickerIntervalSeries[i]);
                        // null means automatic sampling. It is returned as the literal "Auto", not
                        // the localised label.
                        args.selectedIntervalTextSeries[i] = args.selectedIntervalSeries[i] == null ? "Auto" : pickerIntervalSeries[i].Text;
                        // Accepting keeps the duplicates, so they are no longer treated as new by
                        // a later cancel.
                        _signalsSelected[i].isLastTimeDuplicated = false;
                    }

                    // An empty common field is filled from the series: with their shared text, or
                    // with "Several" when they differ.
                    if (string.IsNullOrEmpty(pickerInterval.Text))
                    {
                        pickerInterval.Text = GetPickerIntervalText();
                    }

                    // "Several" is not an interval, so it is returned as it is with a null value
                    // instead of being parsed.
                    if (pickerInterval.Text.Equals(AppResources.Several))
                    {
                        args.selectedInterval = null;
                        args.selectedIntervalText = AppResources.Several;
                    }
                    else
                    {
                        args.selectedInterval = GetInterval(pickerInterval.Text, pickerInterval);
                        // Example: "15m" with an accepting last mark gives 900000 and keeps "15m".
                        // Text that cannot be parsed gives null and the literal "Auto".
                        args.selectedIntervalText = args.selectedInterval == null ? "Auto" : pickerInterval.Text;
                    }

                    args.signalsSelected = _signalsSelected;
                    SignalWithRealTime.SignalsSelectedCount = _signalsSelectedCount;

                }

                // AcceptClicked must have a subscriber, otherwise this throws before the page is
                // popped.
                AcceptClicked(null, args);
                // The page pops itself after the event, so the subscriber runs while the page is
                // still on the navigation stack.
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Leaves the screen, discarding series duplicated during this visit. It walks backwards so
        /// RemoveAt does not shift the indices still to be checked. Outside graph mode it does
        /// nothing.
        /// </summary>
        async void CancelButton()
        {
            if (isGraph)
            {
                //Limpiar las señales duplicadas que acabamos de añadir
                for (int i = _signalsSelectedCount - 1; i >= 0; i--)
                {
                    if (_signalsSelected[i] != null && _signalsSelected[i].isLastTimeDuplicated == true)
                    {
                        _signalsSelected.RemoveAt(i);
                    }
                }
                _signalsSelectedCount = _signalsSelected.Count;
                // In graph mode the page pops even when nothing was removed. The error paths leave
                // the screen the same way.
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Builds the whole page. pickerInterval, pickerStatistics and pickerInterpolation are
        /// created here, before GetCombosValues fills them.
        /// </summary>
        View GetLayout()
        {
            Image iconRange = null;
            // ComputeGridDates both fills wrapperCommonPart through ref and returns it, so this
            // assignment stores the same object. The heading reads Data in graph mode and
            // SelectDates in list mode.
            wrapperCommonPart = ComputeGridDates(true, ref pickerRange, ref initDateFormatted, ref endDateFormatted, ref initHour, ref endHour, isGraph, _startHour, _endHour, ref wrapperCommonPart, isGraph ? AppResources.Data : AppResources.SelectDates, ref iconRange);
            // Setting SelectedIndex in GetCombosValues fires this handler. A preset index
            // therefore recomputes the dates from _today on load, replacing the dates passed in,
            // while the personalised index only enables the time pickers.
            pickerRange.SelectedIndexChanged += PickerRange_SelectedIndexChanged;
            // Tapping the calendar icon opens CustomDateRange.
            iconRange.AttachTapHandler(1, CustomDateRange);

            if (isGraph)
            {
                // The common interval field is created here, but its suggestions arrive later in
                // GetCombosValues.
                pickerInterval = new AutoCompleteRounded()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    AutoCompleteMode = AutoCompleteMode.Suggest,
                    ShowSuggestionsOnFocus = true,
                    HeightRequest = 40,
                    TextSize = Convert.ToInt32(Device.GetNamedSize(NamedSize.Small, typeof(Label))),

                };
                // Losing focus normalises the text and copies it to every series.
                pickerInterval.FocusChanged += PickerInterval_FocusChanged;
                pickerInterval.WidthRequest = Device.Idiom == TargetIdiom.Tablet ? pickersWidthRequestTablet : pickersWidthRequest;
                Label pickerIntervalLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    StyleId = iAppSettings.StyleIdLight,
                    TextColor = Colors.Grey4c,
                    Text = (Device.Idiom == TargetIdiom.Tablet ? AppResources.Frecuency : AppResources.Frec) + ":",
                };
                // Every form row uses the same three columns: label, control, and a fixed icon
                // slot that stays empty here.
                Grid gridStats = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 10, 10, 0),
                    RowDefinitions = {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(leftSizeGrid, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(rightSizeGrid, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
                };
                gridStats.Children.Add(pickerIntervalLabel, 0, 0);
                gridStats.Children.Add(pickerInterval, 1, 0);

                pickerStatistics = new Picker()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };
                // This also sets the page's own WidthRequest, as a chained assignment.
                pickerStatistics.WidthRequest = WidthRequest = Device.Idiom == TargetIdiom.Tablet ? pickersWidthRequestTablet : pickersWidthRequest;
                Label statisticLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    StyleId = iAppSettings.StyleIdLight,
                    TextColor = Colors.Grey4c,
                    Text = (Device.Idiom == TargetIdiom.Tablet ? AppResources.Statistic : AppResources.Stat) + ":",
                };
                // Holds the statistic row. The interpolation row, when it is shown, is gridInterp
                // below.
                Grid gridInterpolation = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 10, 10, 0),
                    RowDefinitions = {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(leftSizeGrid, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(rightSizeGrid, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
                };
                gridInterpolation.Children.Add(statisticLabel, 0, 0);
                gridInterpolation.Children.Add(pickerStatistics, 1, 0);

                // Stays null when interpolation is hidden, and is added to the page only under the
                // same check.
                Grid gridInterp = null;
                if (_shouldShowInterpolation)
                {
                    pickerInterpolation = new Picker()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    pickerInterpolation.WidthRequest = Device.Idiom == TargetIdiom.Tablet ? pickersWidthRequestTablet : pickersWidthRequest;
                    Label interpolationLabel = new Label()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        VerticalTextAlignment = TextAlignment.Center,
                        StyleId = iAppSettings.StyleIdLight,
                        TextColor = Colors.Grey4c,
                        Text = (Device.Idiom == TargetIdiom.Tablet ? AppResources.Interpolation : AppResources.Interp) + ":",
                    };
                    gridInterp = new Grid()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        Padding = new Thickness(0, 10, 10, 0),
                        RowDefinitions = {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                    },
                        ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(leftSizeGrid, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(rightSizeGrid, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
                    };
                    gridInterp.Children.Add(interpolationLabel, 0, 0);
                    gridInterp.Children.Add(pickerInterpolation, 1, 0);
                }

                // The common rows appear in this order: heading, period, dates, interval,
                // statistic, then interpolation.
                wrapperCommonPart.Children.Add(gridStats);
                wrapperCommonPart.Children.Add(gridInterpolation);

                if (_shouldShowInterpolation)
                {
                    wrapperCommonPart.Children.Add(gridInterp);
                }
            }

            if (isGraph)
            {
                Label labelSignals = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    StyleId = iAppSettings.StyleIdBold,
                    TextColor = Colors.Grey4c,
                    Text = AppResources.Series,
                    FontAttributes = FontAttributes.Bold,
                };
                wrapperLabelSignals = new StackLayout() {
                    Children = {
                        labelSignals,
                        new BoxView()
                        {
                            Color= Color.Black,
                            WidthRequest = 100,
                            HeightRequest = 2
                        },
                    },
                };

                wrapperSignalsPart = new StackLayout()
                {
                    Padding = new Thickness(10, 20, 10, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = { wrapperLabelSignals, },
                };

                // One block per series, in the order of _signalsSelected. Duplicates get a remove
                // icon and the others get a duplicate icon.
                for (int i = 0; i < _signalsSelectedCount; i++)
                {
                    StackLayout aux = CreateSignalLayout(i, _signalsSelected[i].isDuplicated);
                    wrapperSignalsPart.Children.Add(aux);
                }
            }

            Gradient_Stack gradientStack = new Gradient_Stack();
            activityIndicator = new ActivityIndicator();
            activityIndicator.Color = Colors.MainColor;
            // This has to run after activityIndicator exists. Input stays disabled until the
            // options are loaded.
            IsChargingScreen(true);
            // The spinner sits above the common section. In graph mode, the series section is
            // added below both.
            StackLayout baseSignalsGrid = new StackLayout()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                Spacing = 0,
                Children = {
                    gradientStack,
                    activityIndicator,
                    wrapperCommonPart
                },
            };

            if (isGraph)
            {
                baseSignalsGrid.Children.Add(wrapperSignalsPart);
            }

            // The scroll view is kept in a field so that ButtonDuplicateSignals_Tapped can scroll
            // to the new series.
            wrapperWithScroll = new ScrollView()
            {
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = baseSignalsGrid
            };

            return wrapperWithScroll;
        }

        /// <summary>
        /// Static, so other screens can build the same period and date block. The controls are
        /// handed back through ref parameters for the caller to wire up.
        /// </summary>
        public static StackLayout ComputeGridDates(
            bool enableFilters, ref Picker pickerRange,
            ref Label initDateFormatted, ref Label endDateFormatted, ref MyTimePicker initHour, ref MyTimePicker endHour,
            bool withHours, TimeSpan _startHour, TimeSpan _endHour,
            ref StackLayout wrapperCommonPart, string commonPartLabelText, ref Image iconRange)
        {
            // A static method cannot use the instance settings, so it makes its own instance for
            // the style ids.
            IAppSettings iAppSettings = new AppSettings();
            pickerRange = new Picker()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            // enableFilters only greys the period picker. The picker stays enabled.
            if (!enableFilters) pickerRange.BackgroundColor = Colors.GreyDisabledPickers;
            pickerRange.WidthRequest = Device.Idiom == TargetIdiom.Tablet ? pickersWidthRequestTablet : pickersWidthRequest;
            Label pickerRangeLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                TextColor = Colors.Grey4c,
                Text = AppResources.Period + ":",
            };

            // The caller attaches the tap handler. This method only places the icon in the third
            // column of the period row.
            iconRange = new Image()
            {
                Source = "ic_date_range_white",
                HorizontalOptions = LayoutOptions.End,
            };
            Grid grid3 = new Grid()
            {   
                Padding = new Thickness(0, 10, 10, 0),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                RowDefinitions = {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(leftSizeGrid, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(rightSizeGrid, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
            };
            grid3.Children.Add(pickerRangeLabel, 0, 0);
            grid3.Children.Add(pickerRange, 1, 0);
            grid3.Children.Add(iconRange, 2, 0);

            initDateFormatted = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                TextColor = Colors.Grey4c,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumWidthRequest = 350
            };
            endDateFormatted = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                TextColor = Colors.Grey4c,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumWidthRequest = 350
            };
            Label labelCustomStart = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                TextColor = Colors.Grey4c,
                Text = AppResources.From,
            };

            initHour = new MyTimePicker()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            initHour.Format = "HH:mm";
            Label labelCustomEnd = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                TextColor = Colors.Grey4c,
                Text = AppResources.To,
            };
            endHour = new MyTimePicker()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            endHour.Format = "HH:mm";
            StackLayout stackHourInit = new StackLayout() {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = { initHour },
            };
            StackLayout stackHourEnd = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = { endHour },
            };

            // Two rows, for start and end. Column 1 holds the formatted date and column 2 the
            // time, which is placed there only when withHours is true.
            Grid grid2 = new Grid()
            {
                Margin = 0,
                Padding = new Thickness(0, 10, 10, 0),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(leftSizeGrid, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.39, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.39, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
            };
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid2.RowSpacing = 15;
            grid2.Children.Add(labelCustomStart, 0, 0);
            grid2.Children.Add(initDateFormatted, 1, 0);
            grid2.Children.Add(labelCustomEnd, 0, 1);
            grid2.Children.Add(endDateFormatted, 1, 1);
            // Without hours, the time pickers are still created and returned through ref, but they
            // are never put on screen and their times are not set here.
            if (withHours)
            {
                grid2.Children.Add(initHour, 2, 0);
                grid2.Children.Add(endHour, 2, 1);
                // Example: a _startHour of 8 hours 30 minutes shows as "08:30" in the 24-hour
                // HH:mm format.
                initHour.Time = _startHour;
                endHour.Time = _endHour;
            }

            Label commonPartLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdBold,
                TextColor = Colors.Grey4c,
                Text = commonPartLabelText,
                FontAttributes = FontAttributes.Bold,
            };
            var commonPartLabelContainer = new StackLayout() {
                Children = {
                    commonPartLabel,
                    new BoxView()
                    {
                        Color= Color.Black,
                        WidthRequest = 100,
                        HeightRequest = 2
                    }
                },
            };
            // The returned section holds the heading, the period row and the date rows. Graph mode
            // appends more rows to it later.
            wrapperCommonPart = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(10, 0, 10, 0),
                Children = {
                    commonPartLabelContainer,
                    grid3,
                    grid2,
                },
            };

            return wrapperCommonPart;
        }

        /// <summary>
        /// Only losing focus matters. Gaining focus does nothing.
        /// </summary>
        private void PickerInterval_FocusChanged(object sender, FocusChangedEventArgs e)
        {
            if (!e.HasFocus)
            {
                PickerIntervalFocusChanged((AutoCompleteRounded)sender);
            }
        }

        /// <summary>
        /// Leaving the common interval field copies its normalised text into every series. The
        /// handlers are detached meanwhile so each copy does not recompute the common field.
        /// </summary>
        void PickerIntervalFocusChanged(AutoCompleteRounded picker)
        {
            // The common text is normalised first, so each series receives the corrected text,
            // such as "Auto" or "15m".
            PickerIntervalUnfocusChangedBase(picker);

            for (int i = 0; i < _signalsSelectedCount; i++)
            {
                pickerIntervalSeries[i].FocusChanged -= PickerIntervalSeries_FocusChanged;
                pickerIntervalSeries[i].Text = pickerInterval.Text;
                pickerIntervalSeries[i].FocusChanged += PickerIntervalSeries_FocusChanged;
            }
        }

        /// <summary>
        /// Unknown text either becomes a parsed mark or falls back to "Auto".
        /// </summary>
        void PickerIntervalUnfocusChangedBase(AutoCompleteRounded pickerInt)
        {
            // GetInterval may already rewrite the text through CalculaMarcaAlVuelo, so the next
            // line reads the updated value.
            long? selected = GetInterval(pickerInt.Text, pickerInt);
            // A null result covers both "Auto" and text that cannot be parsed. In either case the
            // field shows the literal "Auto".
            pickerInt.Text = selected == null ? "Auto" : pickerInt.Text;
        }

        private void PickerIntervalSeries_FocusChanged(object sender, FocusChangedEventArgs e)
        {
            if (!e.HasFocus)
            {
                PickerIntervalSeriesFocusChanged((AutoCompleteRounded)sender);
            }
        }

        /// <summary>
        /// A series edit normalises that one field, then recomputes the common field from all the
        /// series.
        /// </summary>
        void PickerIntervalSeriesFocusChanged(AutoCompleteRounded picker)
        {
            PickerIntervalUnfocusChangedBase(picker);
            UpdatePickerIntervalText();
        }

        /// <summary>
        /// Recomputes the common interval text from the series and writes it with the common
        /// field's focus handler detached. The statistic and interpolation pickers use the same
        /// guard.
        /// </summary>
        void UpdatePickerIntervalText()
        {
            string intervalText = GetPickerIntervalText();
            pickerInterval.FocusChanged -= PickerInterval_FocusChanged;
            pickerInterval.Text = intervalText;
            pickerInterval.FocusChanged += PickerInterval_FocusChanged;
        }

        /// <summary>
        /// Returns the shared interval text, or "Several" when the series differ. Only the first
        /// _signalsSelectedCount pickers are compared, and slot 0 must exist.
        /// </summary>
        string GetPickerIntervalText()
        {
            bool allIntervalsAreEqual = true;
            string intervalText = pickerIntervalSeries[0].Text;
            // This checks the array length, which is the maximum, while the loop runs only to the
            // live count. Example: series texts "15m", "15m", "1h" give "Several", and a single
            // series gives its own text.
            if (pickerIntervalSeries.Length > 1)
            {
                for (int i = 1; i < _signalsSelectedCount; i++)
                {
                    if (pickerIntervalSeries[i].Text != intervalText)
                    {
                        allIntervalsAreEqual = false;
                        break;
                    }
                }
            }

            return (allIntervalsAreEqual == false ? AppResources.Several : intervalText);
        }

        /// <summary>
        /// Pushes the common statistic index onto every series. This relies on all series having
        /// the same item list, which holds only when all are the same type.
        /// </summary>
        private void PickerStatistics_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A choice made by the user replaces any "Several" title.
            pickerStatistics.Title = "";
            for (int i = 0; i < _signalsSelectedCount; i++)
            {
                pickerStatisticsSeries[i].SelectedIndexChanged -= PickerStatisticsSeries_SelectedIndexChanged;
                // Each series handler is detached during the write, so the copy does not recompute
                // the common picker at every step.
                pickerStatisticsSeries[i].SelectedIndex = pickerStatistics.SelectedIndex;
                pickerStatisticsSeries[i].SelectedIndexChanged += PickerStatisticsSeries_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Any change to a series statistic recomputes the common picker.
        /// </summary>
        private void PickerStatisticsSeries_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePickerStatististicsText();
        }

        /// <summary>
        /// Shows the common index when every series matches, otherwise -1 with a "Several" title.
        /// The handler is detached so this update is not pushed back to the series.
        /// </summary>
        void UpdatePickerStatististicsText()
        {
            pickerStatistics.SelectedIndexChanged -= PickerStatistics_SelectedIndexChanged;
            bool allStarAreEqual = true;
            int pickerStatisticsIndex = pickerStatisticsSeries[0].SelectedIndex;
            if (pickerStatisticsSeries.Length > 1)
            {
                for (int i = 1; i < _signalsSelectedCount; i++)
                {
                    if (pickerStatisticsSeries[i].SelectedIndex != pickerStatisticsIndex)
                    {
                        allStarAreEqual = false;
                        break;
                    }
                }
            }
            // Example: series indices 2, 2, 2 give 2 with no title, while 2, 3 give -1 and
            // "Several".
            pickerStatistics.SelectedIndex = (allStarAreEqual ? pickerStatisticsIndex : -1);
            pickerStatistics.Title = allStarAreEqual ? "" : AppResources.Several;

            pickerStatistics.SelectedIndexChanged += PickerStatistics_SelectedIndexChanged;
        }

        /// <summary>
        /// Any change to a series interpolation recomputes the common picker.
        /// </summary>
        private void PickerInterpolationSeries_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePickerInterpolationText();
        }

        /// <summary>
        /// Mirrors UpdatePickerStatististicsText for interpolation. The common picker shows the
        /// shared index, or -1 with "Several", and its own handler is detached meanwhile. Example:
        /// series at 0, 0 show 0, "None".
        /// </summary>
        void UpdatePickerInterpolationText()
        {
            pickerInterpolation.SelectedIndexChanged -= PickerInterpolation_SelectedIndexChanged;
            bool allStarAreEqual = true;
            int pickerInterpolationIndex = pickerInterpolationSeries[0].SelectedIndex;
            if (pickerInterpolationSeries.Length > 1)
            {
                for (int i = 1; i < _signalsSelectedCount; i++)
                {
                    if (pickerInterpolationSeries[i].SelectedIndex != pickerInterpolationIndex)
                    {
                        allStarAreEqual = false;
                        break;
                    }
                }
            }
            pickerInterpolation.SelectedIndex = (allStarAreEqual ? pickerInterpolationIndex : -1);
            pickerInterpolation.Title = allStarAreEqual ? "" : AppResources.Several;

            pickerInterpolation.SelectedIndexChanged += PickerInterpolation_SelectedIndexChanged;
        }

        /// <summary>
        /// Pushes the common interpolation index onto every series, as
        /// PickerStatistics_SelectedIndexChanged does for statistics. The same index means the same
        /// method only when the series share one list of options.
        /// </summary>
        private void PickerInterpolation_SelectedIndexChanged(object sender, EventArgs e)
        {
            pickerInterpolation.Title = "";
            for (int i = 0; i < _signalsSelectedCount; i++)
            {
                pickerInterpolationSeries[i].SelectedIndexChanged -= PickerInterpolationSeries_SelectedIndexChanged;
                pickerInterpolationSeries[i].SelectedIndex = pickerInterpolation.SelectedIndex;
                pickerInterpolationSeries[i].SelectedIndexChanged += PickerInterpolationSeries_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Builds the controls for one series and stores them in the per-series arrays at index i.
        /// The index is also written into the icon's StyleId for the tap handlers.
        /// </summary>
        StackLayout CreateSignalLayout(int i, bool isDuplicated)
        {

            MR.Gestures.Image iconDuplicate;
            // Duplicates get a minus icon that removes them, and other series get a plus icon that
            // duplicates them. Only a series that is not a duplicate can be copied.
            if (isDuplicated)
            {
                _signalsSelected[i].isDuplicated = true;
                iconDuplicate = new MR.Gestures.Image()
                {
                    Source = "ic_minus",
                    StyleId = i.ToString(),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                iconDuplicate.Tapped += ButtonRemoveSignals_Tapped;
            }
            else
            {
                iconDuplicate = new MR.Gestures.Image()
                {
                    Source = "ic_add",
                    StyleId = i.ToString(),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                iconDuplicate.Tapped += ButtonDuplicateSignals_Tapped;
            }

            // The label colour follows the series position, so a series changes colour when an
            // earlier one is removed. colorModel needs an entry for every index used.
            Label signalLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdBold,
                TextColor = StylesSellaNor.Colors.colorModel[i],
                Text = _signalsSelected[i].PID,
                FontAttributes = FontAttributes.Bold,
            };
            Grid wrapperTextButtons = new Grid()
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions = {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
            };
            wrapperTextButtons.Children.Add(signalLabel, 0, 0);
            wrapperTextButtons.Children.Add(iconDuplicate, 1, 0);

            pickerStatisticsSeries[i] = new Picker()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            // As in GetLayout, the chained assignment also sets the page's own WidthRequest.
            pickerStatisticsSeries[i].WidthRequest = WidthRequest = Device.Idiom == TargetIdiom.Tablet ? pickersWidthRequestTablet : pickersWidthRequest;
            Label statisticLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                TextColor = Colors.Grey4c,
                Text = (Device.Idiom == TargetIdiom.Tablet ? AppResources.Statistic : AppResources.Stat) + ":",
            };
            Grid gridStats = new Grid()
            {
                Padding = new Thickness(0, 10, 10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions = {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(leftSizeGrid, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(rightSizeGrid, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
            };
            gridStats.Children.Add(statisticLabel, 0, 0);
            gridStats.Children.Add(pickerStatisticsSeries[i], 1, 0);

            pickerIntervalSeries[i] = new AutoCompleteRounded()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                AutoCompleteMode = AutoCompleteMode.Suggest,
                ShowSuggestionsOnFocus = true,
                HeightRequest = 40,
                TextSize = Convert.ToInt32(Device.GetNamedSize(NamedSize.Small, typeof(Label))),
            };
            // Losing focus normalises this series' text and updates the common interval field.
            pickerIntervalSeries[i].FocusChanged += PickerIntervalSeries_FocusChanged;
            pickerIntervalSeries[i].WidthRequest = Device.Idiom == TargetIdiom.Tablet ? pickersWidthRequestTablet : pickersWidthRequest;
            Label pickerIntervalLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = iAppSettings.StyleIdLight,
                TextColor = Colors.Grey4c,
                Text = (Device.Idiom == TargetIdiom.Tablet ? AppResources.Frecuency : AppResources.Frec) + ":",
            };
            Grid gridInterval = new Grid()
            {
                Padding = new Thickness(0, 10, 10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions = {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(leftSizeGrid, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(rightSizeGrid, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
            };
            gridInterval.Children.Add(pickerIntervalLabel, 0, 0);
            gridInterval.Children.Add(pickerIntervalSeries[i], 1, 0);

            Grid gridInterpolation = null;
            if (_shouldShowInterpolation)
            {
                // Created only when interpolation is shown, so the slot stays null otherwise.
                pickerInterpolationSeries[i] = new Picker()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };
                pickerInterpolationSeries[i].WidthRequest = Device.Idiom == TargetIdiom.Tablet ? pickersWidthRequestTablet : pickersWidthRequest;
                Label interpolationLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    StyleId = iAppSettings.StyleIdLight,
                    TextColor = Colors.Grey4c,
                    Text = (Device.Idiom == TargetIdiom.Tablet ? AppResources.Interpolation : AppResources.Interp) + ":",
                };
                gridInterpolation = new Grid()
                {
                    Padding = new Thickness(0, 10, 10, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    RowDefinitions = {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(leftSizeGrid, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(rightSizeGrid, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(sizeOfImage, GridUnitType.Absolute) }, }
                };
                gridInterpolation.Children.Add(interpolationLabel, 0, 0);
                gridInterpolation.Children.Add(pickerInterpolationSeries[i], 1, 0);
            }

            // The rows appear as header, interval, statistic, then interpolation when it is shown.
            StackLayout signalLayout = new StackLayout()
            {
                Padding = new Thickness(0, 10, 0, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children = {
                    wrapperTextButtons,
                    gridInterval,
                    gridStats,
                },
            };

            if (_shouldShowInterpolation)
            {
                signalLayout.Children.Add(gridInterpolation);
            }

            // isGraph is true on every path that reaches here, so the block is always visible.
            signalLayout.IsVisible = isGraph;
            return signalLayout;
        }

        /// <summary>
        /// Removing a series shifts every later series down by one. The pickers are rebuilt from
        /// scratch, and each picker's state is saved first and restored after.
        /// </summary>
        void ButtonRemoveSignals_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            // The tapped image's StyleId holds the series index set in CreateSignalLayout. After a
            // removal, the layouts are recreated, so the indices stay contiguous.
            int index = Convert.ToInt32(((Image)sender).StyleId);

            if (_signalsSelected[index] != null)
            {
                _signalsSelected.RemoveAt(index);
            }
            // Example: with three series and index 1 removed, the count drops to 2. The saving
            // loop below then reads old slots 0, 1 and 2 into arrays of maximum length.
            _signalsSelectedCount = _signalsSelected.Count;

            //save selected signals
            int[] statisticSeries = new int[pickerStatisticsSeries.Length];
            string[] intervalSeries = new string[pickerIntervalSeries.Length];
            int[] interpolationSeries = null;
            if (_shouldShowInterpolation)
            {
                interpolationSeries = new int[pickerInterpolationSeries.Length];
            }
            // The loop runs to <= because _signalsSelectedCount has already dropped by one.
            // Capturing the old count of pickers needs one more slot.
            for (int i = 0; i <= _signalsSelectedCount; i++)
            {
                statisticSeries[i] = pickerStatisticsSeries[i].SelectedIndex;
                intervalSeries[i] = pickerIntervalSeries[i].Text;
                if (_shouldShowInterpolation)
                {
                    interpolationSeries[i] = pickerInterpolationSeries[i].SelectedIndex;
                }
            }

            // The header label is re-added first so that it stays above the series layouts.
            wrapperSignalsPart.Children.Clear();
            wrapperSignalsPart.Children.Add(wrapperLabelSignals);
            StackLayout aux = null;
            // Every block is rebuilt, so each new icon's StyleId matches its series' new position.
            // The new pickers start empty. Slots past the new count keep their old pickers and
            // dictionaries, which the null checks below rely on.
            for (int i = 0; i < _signalsSelectedCount; i++)
            {
                // CreateSignalLayout overwrites pickerStatisticsSeries[i], pickerIntervalSeries[i]
                // and pickerInterpolationSeries[i]. The saved arrays above are the only copy of
                // the previous selections.
                aux = CreateSignalLayout(i, _signalsSelected[i].isDuplicated);
                wrapperSignalsPart.Children.Add(aux);
            }

            //shift elements
            try
            {
                // This shifts each dictionary of options one slot left, from the removed index
                // onward. The exception catch ends the shift when a slot past the end has no
                // picker.
                for (int i = index; i + 1 < SignalsVM.MAXIMUM_SIGNALS; i++)
                {
                    // Example: removing index 1 of three series gives slot 1 the options of old
                    // slot 2. Slot 2 is skipped when slot 3 was never filled.
                    if (nameStatisticsSeries[i + 1] != null)
                    {
                        // The keys are rebuilt from the values through StatisticDescription, so
                        // they match the labels used as picker items.
                        nameStatisticsSeries[i] = new Dictionary<string, StatisticFields>();
                        foreach (StatisticFields st in nameStatisticsSeries[i + 1].Values)
                        {
                            nameStatisticsSeries[i].Add(StatisticDescription(st), st);
                        }
                        foreach (string name in nameStatisticsSeries[i + 1].Keys)
                        {
                            try
                            {
                                pickerStatisticsSeries[i].Items.Add(name);                     
                            }
                            catch (Exception)
                            {
                                MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                                CancelButton();
                            }
                        }
                    }
                    if (_shouldShowInterpolation && nameInterpolationSeries[i + 1] != null)
                    {
                        nameInterpolationSeries[i] = new Dictionary<string, DTOInterpolate>();
                        foreach (string name in nameInterpolationSeries[i + 1].Keys)
                        {
                            nameInterpolationSeries[i].Add(name, nameInterpolationSeries[i + 1][name]);
                        }
                        foreach (string name in nameInterpolationSeries[i + 1].Keys)
                        {
                            try
                            {
                                pickerInterpolationSeries[i].Items.Add(name);
                            }
                            catch (Exception)
                            {
                                MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                                CancelButton();
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Only series before the removed index are filled by ComputeSeriesPickers. Series from
            // the index onward got their items in the shift loop above.
            ComputeSeriesPickers(index);

            try
            {
                // ComputeSeriesPickers restored the caller's original selections. These lines
                // overwrite them with the choices saved before the rebuild.
                for (int i = 0; i < index; i++)
                {
                    pickerStatisticsSeries[i].SelectedIndex = statisticSeries[i];
                    pickerIntervalSeries[i].Text = intervalSeries[i];
                    // interpolationSeries is null when interpolation is hidden.
                    if (_shouldShowInterpolation)
                    {
                        pickerInterpolationSeries[i].SelectedIndex = interpolationSeries[i];
                    }
                }
                // Example: removing index 1 of three gives slot 1 the saved statistic, interval
                // and interpolation of old slot 2.
                for (int i = index; i + 1 < SignalsVM.MAXIMUM_SIGNALS; i++)
                {
                    if (pickerStatisticsSeries[i + 1] != null)
                    {
                        pickerStatisticsSeries[i].SelectedIndex = statisticSeries[i + 1];
                        pickerIntervalSeries[i].Text = intervalSeries[i + 1];
                        if (_shouldShowInterpolation)
                        {
                            pickerInterpolationSeries[i].SelectedIndex = interpolationSeries[i + 1];
                        }
                    }
                }
                // The common pickers are recomputed only when all series share a type, because
                // otherwise the common statistic and interpolation pickers are disabled.
                if (allSignalsAreSameType)
                {
                    UpdatePickerStatististicsText();
                    if (_shouldShowInterpolation)
                    {
                        UpdatePickerInterpolationText();
                    }
                }
                // The interval field is recomputed in both cases, because it stays enabled for
                // mixed types.
                UpdatePickerIntervalText();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A duplicated series is appended at the end and marked isLastTimeDuplicated. CancelButton
        /// uses that mark to drop it again if the screen is left without accepting.
        /// </summary>
        void ButtonDuplicateSignals_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            // StyleId holds the tapped series' position, as set in CreateSignalLayout.
            int indexOriginal = Convert.ToInt32(((Image)sender).StyleId);

            // The per-series arrays are sized to SignalsVM.MAXIMUM_SIGNALS, so this check keeps
            // index below their length.
            if (_signalsSelectedCount >= SignalsVM.MAXIMUM_SIGNALS)
            {
                MessageHelper.ShowInformationMessage(string.Format(AppResources.CannotCreateMoreSignals, SignalsVM.MAXIMUM_SIGNALS), 1500);
                return;
            }

            // The copy takes the original's fields, except that it is flagged as a duplicate and
            // as added during this visit.
            _signalsSelected.Add(new Signal()
            {
                CamposExtra = null,
                Comentarios = _signalsSelected[indexOriginal].Comentarios,
                Descripcion = _signalsSelected[indexOriginal].Descripcion,
                ExtendedConfig = _signalsSelected[indexOriginal].ExtendedConfig,
                FormatoDato = _signalsSelected[indexOriginal].FormatoDato,
                IdAutoIncrement = _signalsSelected[indexOriginal].IdAutoIncrement,
                Id_Agrupacion = _signalsSelected[indexOriginal].Id_Agrupacion,
                MaxDecimales = _signalsSelected[indexOriginal].MaxDecimales,
                Origen = _signalsSelected[indexOriginal].Origen,
                PID = _signalsSelected[indexOriginal].PID,
                TipoPunto = _signalsSelected[indexOriginal].TipoPunto,
                unidades = _signalsSelected[indexOriginal].unidades,
                DefaultStatistical = _signalsSelected[indexOriginal].DefaultStatistical,
                isDuplicated = true,
                isLastTimeDuplicated = true
            });
            // The old count is read before it is updated at the end of the method, so it equals
            // the new series' position in _signalsSelected.
            int index = _signalsSelectedCount;

            // Passing true for isDuplicated gives the new block a remove icon.
            StackLayout aux = CreateSignalLayout(index, true);
            wrapperSignalsPart.Children.Add(aux);

            // The new dictionary is built from the original series' values, so the duplicate
            // offers the same statistics.
            nameStatisticsSeries[index] = new Dictionary<string, StatisticFields>();
            // The option names are rebuilt from the original series' values. Mode and ModeValue
            // share one description, so both being present would throw on Add.
            foreach (StatisticFields st in nameStatisticsSeries[indexOriginal].Values)
            {
                nameStatisticsSeries[index].Add(StatisticDescription(st), st);
            }
            foreach (string name in nameStatisticsSeries[index].Keys)
            {
                try
                {
                    pickerStatisticsSeries[index].Items.Add(name);
                }
                catch (Exception)
                {
                    MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                    CancelButton();
                }
            }

            if (_shouldShowInterpolation)
            {
                nameInterpolationSeries[index] = new Dictionary<string, DTOInterpolate>();
                // A null value stands for the "None" entry. It is re-added under the localised name to
                // keep index 0 as "None".
                foreach (DTOInterpolate inter in nameInterpolationSeries[indexOriginal].Values)
                {
                    if (inter == null)
                    {
                        nameInterpolationSeries[index].Add(AppResources.None, null);
                    }
                    else
                    {
                        nameInterpolationSeries[index].Add(inter.name, inter);
                    }
                }
                foreach (string name in nameInterpolationSeries[index].Keys)
                {
                    try
                    {
                        pickerInterpolationSeries[index].Items.Add(name);
                    }
                    catch (Exception)
                    {
                        MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                        CancelButton();
                    }
                }
                // Index 0 is "None". The duplicate does not copy the original's interpolation.
                pickerInterpolationSeries[index].SelectedIndex = 0;
            }

            // Index 0 is the first statistic. The duplicate does not copy the original's statistic.
            pickerStatisticsSeries[index].SelectedIndex = 0;


            // The interval text is copied from the original, so the duplicate starts with the same
            // sampling.
            pickerIntervalSeries[index].AutoCompleteSource = nameInterval.Keys.ToList();
            pickerIntervalSeries[index].Text = pickerIntervalSeries[indexOriginal].Text;

            // The count is updated only after the new pickers are filled. The Update*Text helpers
            // loop to this count and would otherwise skip the new series.
            _signalsSelectedCount = _signalsSelected.Count;
            if (allSignalsAreSameType)
            {
                pickerStatisticsSeries[index].SelectedIndexChanged += PickerStatisticsSeries_SelectedIndexChanged;
                UpdatePickerStatististicsText();
                if (_shouldShowInterpolation)
                {
                    pickerInterpolationSeries[index].SelectedIndexChanged += PickerInterpolationSeries_SelectedIndexChanged;
                    UpdatePickerInterpolationText();
                }

            }
            // The interval field is recomputed for both same and mixed types, since the new series
            // can make the texts agree or differ.
            UpdatePickerIntervalText();

            try
            {
                // The scroll is posted to the main thread so it runs after the new layout has been
                // added and measured.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await wrapperWithScroll.ScrollToAsync(wrapperSignalsPart, ScrollToPosition.End, true);
                });
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the calendar with the current range and _today. Its accept returns through
        /// Cv_AcceptClicked. Errors while opening are only logged, and the page stays as it is.
        /// </summary>
        async void CustomDateRange(object arg1, EventArgs arg2)
        {
            try
            {
                CalendarView cv = new CalendarView(initDate, endDate, _today);
                cv.AcceptClicked += Cv_AcceptClicked;
                await Navigation.PushAsync(cv);

            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        private void PickerRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex becomes -1 when the items are cleared or nothing is picked, and
            // indexing with it throws.
            string pickerRangeItem = pickerRange.Items[pickerRange.SelectedIndex];
            // The personalised entry keeps the current dates and only enables the time pickers.
            if (pickerRangeItem == AppResources.MarkPersonalized)
            {
                EnableDisableDatePickers(true);
            }
            else
            {
                // namePeriod is keyed by the localised display text, so the picker item has to
                // match the key added in GetCombosValues exactly.
                MarkItem selected = namePeriod[pickerRangeItem];
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The preset range always ends at the `today` value given to the constructor,
                    // not at the current clock time.
                    endDate = _today;
                    // The end time becomes _today's time of day, and the start time below is taken
                    // from the computed start.
                    endHour.Time = endDate.TimeOfDay;
                    // These constants are periods in milliseconds. The three recognised ones are
                    // mapped to calendar months or years, so a range ends on the same day of the
                    // month. Any other period is subtracted as a fixed number of milliseconds.
                    if (selected.DiferenciaTiempo == 2592000d * 1000)
                    {
                        // 2592000 × 1000 = 2,592,000,000 ms, which is thirty days. It is applied
                        // as one calendar month back from the end.
                        initDate = endDate.AddMonths(-1);
                    }
                    else if (selected.DiferenciaTiempo == 157248000d * 100)
                    {
                        // 157248000 × 100 = 15,724,800,000 ms, which is 182 days. It is applied as
                        // six calendar months.
                        initDate = endDate.AddMonths(-6);
                    }
                    else if (selected.DiferenciaTiempo == 31536000d * 1000)
                    {
                        // 31536000 × 1000 = 31,536,000,000 ms, which is 365 days. It is applied as
                        // one calendar year.
                        initDate = endDate.AddYears(-1);
                    }
                    else
                    {
                        // Example: a period of 86,400,000 ms starts exactly 24 hours before the
                        // end, at the same time of day.
                        initDate = endDate.AddMilliseconds((-1) * selected.DiferenciaTiempo);
                    }
                    initHour.Time = initDate.TimeOfDay;


                    // A preset fixes the times, so the time pickers stay disabled until the
                    // personalised entry is picked.
                    EnableDisableDatePickers(false);
                    ChangeDatesLabel();
                });
            }
        }

        /// <summary>
        /// Writes both dates as two-digit day, two-digit month and four-digit year. The times
        /// appear in the time pickers, not here.
        /// </summary>
        void ChangeDatesLabel()
        {
            initDateFormatted.Text = initDate.ToString("dd/MM/yyyy");
            endDateFormatted.Text = endDate.ToString("dd/MM/yyyy");
        }

        private void Cv_AcceptClicked(object sender, EventArgs e)
        {
            // Setting the picker to the personalised entry fires PickerRange_SelectedIndexChanged,
            // which enables the time pickers. The dates are assigned after this so that no preset
            // overwrites them.
            pickerRange.SelectedIndex = pickerRange.Items.IndexOf(AppResources.MarkPersonalized);
            // The cast expects CalendarView to raise its event with a DateFilterEventArgs. Only
            // the dates from it are used.
            DateFilterEventArgs args = (DateFilterEventArgs)e;
            initDate = args.startDate;
            endDate = args.endDate;
            ChangeDatesLabel();
        }

        /// <summary>
        /// Only the times are toggled. Dates change only through presets or the calendar.
        /// </summary>
        void EnableDisableDatePickers(bool isEnabled)
        {
            initHour.IsEnabled = isEnabled;
            endHour.IsEnabled = isEnabled;
        }



        /// <summary>
        /// Parses free text such as "15m" or "2 d" into milliseconds. The first run of digits is
        /// the amount, and the character right after it picks the unit. An unknown or missing unit
        /// falls back to hours, so "3" and "3x" both mean 3 hours. Example: "15m" gives 15 * 60000
        /// = 900000.
        /// </summary>
        public long? CalculaMarcaAlVuelo(string valorIntroducido, AutoCompleteRounded pickerInt)
        {
            try
            {
                // Regex.Match returns an empty Value when there are no digits, and Convert.ToInt32
                // then throws. The catch below turns that case, and too many digits for an int,
                // into null.
                int value = Convert.ToInt32(Regex.Match(valorIntroducido, @"\d+").Value);
                string text = "";
                // Hours is the default unit when no character follows the number.
                char charQ = 'h';
                // This searches for the parsed number's own text, so leading zeros change the
                // result. With "05m", value is 5 and the first "5" is found, so the unit character
                // after it is still 'm'.
                int vdigits = valorIntroducido.IndexOf(value.ToString());
                if (vdigits >= 0)
                {
                    // Example: for "15m" the digits start at 0 and are two long, so the unit is
                    // read at position 2, which is 'm'.
                    int rightNonDigitPos = vdigits + value.ToString().Length;
                    if (rightNonDigitPos < valorIntroducido.Length)
                    {
                        charQ = valorIntroducido[rightNonDigitPos];
                    }
                }
                int valueTime;
                // Lowercasing makes "15M" mean minutes as well, and there is no month unit.
                // Example: "2d" gives 2 × 86400000 = 172800000.
                switch (char.ToLower(charQ))
                {
                    case 's':
                        valueTime = 1000;
                        text = "s";
                        break;
                    case 'm':
                        valueTime = 60000;
                        text = "m";
                        break;
                    case 'd':
                        valueTime = 86400000;
                        text = "d";
                        break;
                    case 'w':
                        valueTime = 604800000;
                        text = "w";
                        break;
                    case 'h':
                    default:
                        valueTime = 3600000;
                        text = "h";
                        break;
                }
                // The cast to long comes before the multiply so that weeks or days times a large
                // amount do not overflow int. Example: 4w gives 4 * 604800000 = 2419200000, which
                // is above int.MaxValue.
                long datetime = (long)valueTime * value;
                bool seHaEncontradoMarca = false;
                if (nameInterval.Keys.Count >= 1)
                {
                    // This is the value of the last entry in nameInterval, in insertion order: the
                    // last mark returned by the server. The "Auto" entry maps to null, so if it
                    // were the only entry, .Value would throw and the catch would return null.
                    long valorEnTablaMilisegundos = nameInterval[nameInterval.Keys.ElementAt(nameInterval.Keys.Count - 1)].Value;
                    // A typed interval is accepted only if it is an exact multiple of that last
                    // mark. Float is used here, so very large values can lose precision in the
                    // remainder test.
                    if ((float)datetime % (float)valorEnTablaMilisegundos == 0)
                    {
                        seHaEncontradoMarca = true;
                    }
                }


                // Example: if the last mark is 60000 and the text is "15m", 900000 % 60000 is 0,
                // so the text is accepted. With a last mark of 3600000, "90m" gives 5400000, the
                // remainder is 1800000, and the method returns null.
                if (seHaEncontradoMarca)
                {
                    // The amount is written back with its normalised one-letter unit. Example: "15
                    // Min" becomes "15m".
                    long nuevoValorConUnidad = datetime / valueTime;
                    // The write goes to the field passed in, so GetInterval changes the visible
                    // text even when it is only reading a value.
                    pickerInt.Text = nuevoValorConUnidad + text;
                    return datetime;
                }
                else
                {
                    // Callers show a null result as "Auto", as PickerIntervalUnfocusChangedBase
                    // does.
                    return null;
                }
            }
            catch (Exception e)
            {
                // Exceptions from parsing or from the lookup above end here with the same null
                // result.
                return null;
            }
        }
    }
}
