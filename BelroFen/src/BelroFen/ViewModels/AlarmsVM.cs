/*
 * Backs an alarm list screen. It loads pages of alarms through AlarmManager, merges later changes
 * into one observable collection and sets the visibility flags, busy indicators and toolbar icons
 * the view binds to. A load starts in the constructor when ChargeAlarmsFromMenu is set, or in
 * SetParam when a grouping id or an AlarmFilter arrives. GetAlarms picks one of three fetch paths
 * and, apart from the early version 21/23 return, finishes through EndGetAlarms, which records the
 * baseline time for updates. Real-time mode is a polling loop that calls UpdateAlarms. Static
 * flags let OnDisappearing pause that loop and OnAppearing resume it.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using BelroFen.Services.Settings;
using BelroFen.Models;
using SellaNor.Enums;
using BelroFen.Platform;
using Xamarin.Forms;
using BelroFen.Managers;
using BelroFen.Resources;
using BelroFen.Helpers;
using System.Net;
using System.IO;
using BelroFen.Controls;
using Refit;

namespace BelroFen.ViewModels
{
    public class AlarmsVM : SellaNorBaseViewModel
    {
        private Alarm _selectedAlarm;
        private CustomObservableCollection<Alarm> _alarms;
        private IAppSettings _appSettings;
        public static int MAXIMUM_ALARMS = 5;
        /// <summary>
        /// One manager serves every fetch in this view model, and GetAlarms initializes its
        /// severities and maximum duration before each page.
        /// </summary>
        public AlarmManager _alarmManager = new AlarmManager();

        private bool _isVisibleListView;
        private bool _isVisibleLabelListViewEmpty;
        /// <summary>
        /// Static, so every instance of this view model shares it. RechargeAlarms keeps looping
        /// while it is true, and UpdateRealTimeButton, OnAppearing and OnDisappearing switch it.
        /// </summary>
        public static bool rechargingModeOn = false;
        private string _toolBarRechargingIcon;
        private string _toolBarGraphIcon;
        private int _inScreenElementPosition;
        private string filter;
        private bool _isVisibleVersion23Update;
        private bool _isRunningActivity;

        /// <summary>
        /// Static lock object, so UpdateAlarms merges on any instance are serialized with each
        /// other and with GetAlarms scheduling its page additions.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Set true at the start of GetAlarms and false in EndGetAlarms. UpdateAlarms skips a poll
        /// while it is true, so updates are not merged into a list that is still being paged in.
        /// </summary>
        private bool loadingMoreAlarms = false;
        /// <summary>
        /// The first OnAppearing only clears this, and later appearances resume polling and refresh
        /// the network status.
        /// </summary>
        public bool enteringFirstTime = true;
        /// <summary>
        /// Holds the polling state at the moment the screen disappeared, so OnAppearing can restart
        /// the loop.
        /// </summary>
        public static bool rechargingModeOnWhenEntersScreen = false;
        /// <summary>
        /// Set when an AlarmFilter parameter arrives. From then on, fetches and updates use the
        /// filter or active-alarm paths even when ChargeAlarmsFromMenu is false, and the shown code
        /// never clears it.
        /// </summary>
        public bool isOnTheFlyFilter;
        /// <summary>
        /// Gates GetAlarmsLoadMore. It is cleared by an empty or short page, by an offline load, or
        /// by a failed fetch, and is set again by SetParam and refresh.
        /// </summary>
        private bool loadMore;
        /// <summary>
        /// Each RechargeAlarms call increments this and keeps its own copy, so an older loop sees a
        /// mismatch and exits. For example, if a loop holds 1 and OnAppearing starts another that
        /// makes it 2, the first loop stops after its current delay.
        /// </summary>
        private int _rechargeGeneration;

        /// <summary>
        /// Raised from EndGetAlarms with a null sender and null arguments, on success and on
        /// failure alike.
        /// </summary>
        public event EventHandler AlarmsFinishedLoading;

        public CustomObservableCollection<Alarm> Alarms
        {
            get { return _alarms; }
            set { SetProperty(ref _alarms, value, "Alarms"); }
        }

        public Alarm SelectedAlarm
        {
            get { return _selectedAlarm; }
            set
            {
                // Selecting an alarm pushes AlarmDetailsVM with that alarm on the main thread.
                // Setting null updates the binding without navigating, and navigation errors are
                // only logged.
                SetProperty(ref _selectedAlarm, value, "SelectedAlarm");
                if (value != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await Navigator.PushAsyncWithParameter<AlarmDetailsVM>(_selectedAlarm);
                        }
                        catch (Exception e)
                        {
                            DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Stays -1 until an IDAndName parameter sets it. It is passed to GetFilterOfAlarm,
        /// GetPagedAlarms, GetUpdatesAlarms and the Siri calls.
        /// </summary>
        public int Id_Agrupacion { get; set; }

        public bool IsVisibleListView
        {
            get { return _isVisibleListView; }
            set { SetProperty(ref _isVisibleListView, value, "IsVisibleListView"); }
        }

        public bool IsVisibleLabelListViewEmpty
        {
            get { return _isVisibleLabelListViewEmpty; }
            set { SetProperty(ref _isVisibleLabelListViewEmpty, value, "IsVisibleLabelListViewEmpty"); }
        }

        public string ToolBarRechargingIcon
        {
            get { return _toolBarRechargingIcon; }
            set { SetProperty(ref _toolBarRechargingIcon, value, "ToolBarRechargingIcon"); }
        }

        public string ToolBarGraphIcon
        {
            get { return _toolBarGraphIcon; }
            set { SetProperty(ref _toolBarGraphIcon, value, "ToolBarGraphIcon"); }
        }

        public int InScreenElementPosition
        {
            get { return _inScreenElementPosition; }
            set { SetProperty(ref _inScreenElementPosition, value, "InScreenElementPosition"); }
        }

        public bool IsRunningActivity
        {
            get { return _isRunningActivity; }
            set { SetProperty(ref _isRunningActivity, value, "IsRunningActivity"); }
        }

        public bool IsVisibleVersion23Update
        {
            get => _isVisibleVersion23Update;
            set => SetProperty(ref _isVisibleVersion23Update, value, "IsVisibleVersion23Update");
        }

        public AlarmFilter AlarmFilter { get; set; }
        /// <summary>
        /// Page size for paged fetches and the limit for active-alarm fetches. A page smaller than
        /// this ends paging.
        /// </summary>
        public static int _numReg = 100;
        /// <summary>
        /// Offset of the next page. Load more adds _numReg before fetching, and refresh resets it
        /// to 0, so after two load-more calls it is 200.
        /// </summary>
        private int _skip;
        /// <summary>
        /// Null until an online load reaches EndGetAlarms. UpdateAlarms does nothing while it is
        /// null, and otherwise asks for changes since this time.
        /// </summary>
        private DateTime? _lastAlarmDate = null;
        public ICommand LoadMoreCommand { private set; get; }
        public ICommand UpdateRealTimeCommand { private set; get; }
        public ICommand RefreshCommand { private set; get; }
        public ICommand AddToSiriCommand { private set; get; }

        public AlarmsVM(IAppSettings appSettings)
        {
            try
            {
                enteringFirstTime = true;
                Id_Agrupacion = -1;
                IsVisibleLabelListViewEmpty = false;
                IsVisibleListView = false;
                IsVisibleVersion23Update = false;
                ToolBarRechargingIcon = "ic_play";
                _appSettings = appSettings;

                Alarms = new CustomObservableCollection<Alarm>();
                LoadMoreCommand = new Command(GetAlarmsLoadMore);
                UpdateRealTimeCommand = new Command(UpdateRealTime);
                RefreshCommand = new Command(GetAlarmsRefresh);
                AddToSiriCommand = new Command(AddToSiriButtonAsync);

                // IsRunningActivity starts true so that UpdateRealTimeButton ignores taps until
                // the first load ends.
                loadMore = true;
                IsRunningActivity = true;
                // Only loads immediately when the screen is opened from the menu. Otherwise the
                // load waits for SetParam to receive a grouping or a filter.
                if (appSettings.ChargeAlarmsFromMenu)
                {
                    Task.Run(async () =>
                    {
                        Title = AppResources.Alarms;
                        await GetAlarms();
                    });
                }

                // Resets the shared static flag for each new instance, so polling from an earlier
                // screen does not carry over.
                rechargingModeOn = false;
                ToolBarGraphIcon = "graph_blanco";
                // Started without awaiting; the constructor does not wait for the states to
                // initialize.
                Task.Run(() => SignalManager.InitializeStates());
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// A stored permalink id is consumed once. The try here only covers scheduling the task,
        /// and LoadPermalinkPage handles its own exceptions.
        /// </summary>
        protected override void OnStart()
        {
            string permalinkID = _appSettings.PermalinkParameterID;
            if (!string.IsNullOrEmpty(permalinkID))
            {
                try
                {
                    Task.Run(async () =>
                    {
                        await LoadPermalinkPage(permalinkID);
                    });
                }
                catch (Exception e)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                }
            }
            base.OnStart();
        }

        private async Task LoadPermalinkPage(string permalinkID)
        {
            try
            {
                string id = permalinkID;
                if (!string.IsNullOrEmpty(id))
                {
                    HierarchyManager hierarchyManager = new HierarchyManager();
                    Hierarchy hierarchyPermalink = await hierarchyManager.GetHierarchyDetails(id, false);
                    // A non-numeric id makes Convert.ToInt32 throw, which the catch logs before
                    // clearing IsRunningActivity. If no hierarchy is found, the title is empty.
                    SetParam(new IDAndName() { Id = Convert.ToInt32(id), Name = hierarchyPermalink != null ? hierarchyPermalink.Nombre : "" });
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                IsRunningActivity = false;
            }
            finally
            {
                // Cleared in finally so a permalink is applied only once, whether or not loading
                // succeeded.
                _appSettings.PermalinkParameterID = string.Empty;
            }
        }


        public override Task ReceiveParam(object parameter)
        {
            SetParam(parameter);
            return base.ReceiveParam(parameter);
        }

        /// <summary>
        /// An IDAndName selects a grouping, and an AlarmFilter switches to filtered mode. Any other
        /// parameter only resets loadMore. GetAlarms is started without awaiting, so this returns
        /// before any alarms arrive.
        /// </summary>
        private void SetParam(object parameter)
        {
            loadMore = true;
            if (parameter is IDAndName)
            {
                Id_Agrupacion = ((IDAndName)parameter).Id;
                Title = ((IDAndName)parameter).Name;
                SiriHelper.DonateOpenDocumentInteraction(Id_Agrupacion.ToString(), Title, NodeType.Unimart);
                GetAlarms();
            }
            else if (parameter is AlarmFilter)
            {
                Title = AppResources.Alarms;
                AlarmFilter = (AlarmFilter)parameter;
                isOnTheFlyFilter = true;
                // The donated id is whatever Id_Agrupacion already holds, which is -1 if no
                // grouping was received before.
                SiriHelper.DonateOpenDocumentInteraction(Id_Agrupacion.ToString(), Title, NodeType.Unimart);
                GetAlarms();
            }
        }

        /// <summary>
        /// Same as ReceiveParam, but for callers that need no Task and skip the base handling.
        /// </summary>
        public void ReceiveParamSync(object parameter)
        {
            SetParam(parameter);
        }

        /// <summary>
        /// Advances _skip before fetching, so the first call asks for offset 100. The page is
        /// appended later on the main thread by GetAlarms.
        /// </summary>
        public async void GetAlarmsLoadMore()
        {
            try
            {
                if (loadMore)
                {
                    IsBusy = true;
                    _skip = _skip + _numReg;
                    await Task.Run(() => GetAlarms());
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Used by RefreshCommand. Passing null drops the current filter, so below server version
        /// 25 GetAlarms fetches the filter again.
        /// </summary>
        private async void GetAlarmsRefresh()
        {
            await GetAlarmsRefresh(null);
        }

        /// <summary>
        /// Resets paging and hides the list and labels before reloading from offset 0, so the view
        /// shows only the busy state during the reload.
        /// </summary>
        public async Task GetAlarmsRefresh(AlarmFilter filter)
        {
            try
            {
                IsVisibleLabelListViewEmpty = false;
                IsVisibleListView = false;
                IsVisibleVersion23Update = false;
                IsBusy = true;
                IsRunningActivity = true;
                _skip = 0;
                Alarms.Clear();
                loadMore = true;
                AlarmFilter = filter;
                await GetAlarms();
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        private async Task GetAlarms()
        {
            IsRunningActivity = true;
            loadingMoreAlarms = true;
            // Sets both the local value and NetworkStatusOffline; the local keeps the value stable
            // for this whole load.
            bool offline = NetworkStatusOffline = await ConnectionManager.OffLineModeAsync();
            await DatesHelper.UpdateDateTimeNowServer(offline);
            // Captured before the fetch and later stored as _lastAlarmDate, so changes made while
            // the page downloads are picked up by the next UpdateAlarms.
            DateTime now = await DatesHelper.GetDateTimeNowAsync(offline);
            try
            {
                // A version 23 or version 21 server shows the update notice and returns before
                // EndGetAlarms, so _lastAlarmDate is not set and AlarmsFinishedLoading is not
                // raised.
                bool isVersion23 = await VersionManager.IsVersion23();
                if (!isVersion23)
                    isVersion23 = await VersionManager.IsVersion21();
                if (isVersion23)
                {
                    IsVisibleVersion23Update = true;
                    IsVisibleListView = false;
                    IsVisibleLabelListViewEmpty = false;
                    IsBusy = false;
                    IsRunningActivity = false;
                    return;
                }
                else
                {
                    List<Alarm> pagedAlarms = null;
                    try
                    {
                        // Severities and their images load before the alarms, so FormatAlarms
                        // colors and the SeveritiesImgs lookup have data.
                        await _alarmManager.InitializeSeverities(1, offline);
                        await _alarmManager.LoadImageSeveritiesAsync();
                        await _alarmManager.InitializeDurationMaximum(offline);
                        // Below version 25 a missing filter is fetched: the personalized one from
                        // the menu, otherwise the grouping's filter. Version 25 skips filters
                        // altogether.
                        if (!await VersionManager.IsVersion25() && AlarmFilter == null)
                        {
                            if (_appSettings.ChargeAlarmsFromMenu)
                            {
                                AlarmFilter = await _alarmManager.GetPersonalizedFilterAsync();
                            }
                            else
                            {
                                AlarmFilter = await _alarmManager.GetFilterOfAlarm(offline, Id_Agrupacion);
                            }
                        }
                        if (_appSettings.ChargeAlarmsFromMenu || isOnTheFlyFilter)
                        {
                            if (await VersionManager.IsVersion25())
                            {
                                // Version 25 returns only active alarms and fetches just the first
                                // page. With _skip above 0, pagedAlarms stays null and the
                                // empty-page branch ends paging.
                                if (_skip == 0)
                                    pagedAlarms = await _alarmManager.GetActiveAlarms(offline, _numReg);
                            }
                            else
                            {
                                pagedAlarms = await _alarmManager.GetPagedFilterAlarms(offline, _numReg, _skip,
                                    AlarmFilter.StartDate, AlarmFilter.EndDate,
                                    AlarmFilter.Severity, AlarmFilter.Actives,
                                    AlarmFilter.Acknowledged, AlarmFilter.DurationFrom,
                                    AlarmFilter.DurationTo, AlarmFilter.Tags);
                            }
                        }
                        else
                        {
                            // Grouping mode pages through the alarms of Id_Agrupacion without a
                            // filter.
                            pagedAlarms = await _alarmManager.GetPagedAlarms(offline, Id_Agrupacion, _numReg, _skip);
                        }
                        // Formatting runs on the calling thread before the alarms reach the UI
                        // collection.
                        FormatAlarms(pagedAlarms);
                    }
                    catch (Exception e)
                    {
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                        // Stops further paging, then rethrows so the outer handlers show the error
                        // and still run EndGetAlarms.
                        loadMore = false;
                        throw;
                    }
                    // An empty page ends paging through the else branch. A full page of
                    // _numReg keeps loadMore true. For example, with _numReg 100, a page of 100
                    // allows another load, but a page of 99 does not.
                    if (pagedAlarms != null && pagedAlarms.Count > 0)
                    {
                        // The lock is held only while the work is queued; the additions themselves
                        // run later on the main thread.
                        lock (locker)
                        {

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                if (pagedAlarms != null && pagedAlarms.Count > 0)
                                {
                                    for (int i = 0; i < pagedAlarms.Count; i++)
                                    {
                                        // An alarm whose severity has no image keeps whatever
                                        // ImgSeverity it already had.
                                        if (AlarmManager.SeveritiesImgs != null && AlarmManager.SeveritiesImgs.ContainsKey(pagedAlarms[i].Severity))
                                        {
                                            pagedAlarms[i].ImgSeverity = ConvertToImageSource(AlarmManager.SeveritiesImgs[pagedAlarms[i].Severity]);
                                        }
                                    }
                                }
                                _alarms.AddRange(pagedAlarms);
                                // Offline pages never allow load more, whatever their size.
                                if (offline)
                                {
                                    loadMore = false;
                                }
                                else
                                {
                                    if (pagedAlarms.Count < _numReg)
                                        loadMore = false;
                                    else
                                        loadMore = true;
                                }
                                // Called inside the main-thread action so the list and empty-label
                                // visibility reflect the newly added page.
                                EndGetAlarms(offline, now);
                            });
                        }
                    }
                    else
                    {
                        loadMore = false;
                        EndGetAlarms(offline, now);
                    }
                }
            }
            catch (ApiException apiException)
            {
                DependencyService.Get<IPlatformFeatures>()
                    .WriteLogException(apiException, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.GenericError, 1000);
                EndGetAlarms(offline, now);
            }
            catch (WebException webExcp)
            {
                DependencyService.Get<IPlatformFeatures>()
                    .WriteLogException(webExcp, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.ConnectionError, 1000);
                EndGetAlarms(offline, now);
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                EndGetAlarms(offline, now);
            }
        }

        /// <summary>
        /// Builds the display value and color for each alarm. For example, FormattedValue "12.5"
        /// with Units " kW " gives "12.5 kW", and empty Units gives "12.5". A null or empty list is
        /// left untouched.
        /// </summary>
        private void FormatAlarms(List<Alarm> pagedAlarms)
        {
            if (pagedAlarms != null && pagedAlarms.Count > 0)
            {
                for (int i = 0; i < pagedAlarms.Count; i++)
                {
                    pagedAlarms[i].ValueWithFormat = string.IsNullOrEmpty(pagedAlarms[i].Units)
                        ? pagedAlarms[i].FormattedValue
                        : pagedAlarms[i].FormattedValue + " " + pagedAlarms[i].Units.Trim();
                    pagedAlarms[i].ValueColor = _alarmManager.GetSeverityColor(pagedAlarms[i].Severity);
                }
            }
        }

        /// <summary>
        /// Common end of every load and of any poll that found changes. It advances the update
        /// baseline, sets visibility from the current count, clears the busy flags and raises
        /// AlarmsFinishedLoading.
        /// </summary>
        private void EndGetAlarms(bool offlineMode, DateTime now)
        {
            try
            {
                // Offline loads leave _lastAlarmDate unchanged, so updates keep their earlier
                // baseline.
                if (!offlineMode)
                    UpdateLastAlarmDate(now);
                if (AlarmFilter != null)
                {
                    AlarmFilter.LastEndDateFilter = now;
                }
                // With 0 alarms the list is hidden and the empty label shown; with 1 or more, the
                // reverse.
                IsVisibleListView = Alarms.Count > 0;
                IsVisibleLabelListViewEmpty = Alarms.Count <= 0;
                loadingMoreAlarms = false;
                IsBusy = false;
                IsRunningActivity = false;
                AlarmsFinishedLoading?.Invoke(null, null);
            }
            catch (Exception e)
            {
                // On failure the busy flags are still cleared and the event raised, but list
                // visibility is left as it was.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                loadingMoreAlarms = false;
                 IsBusy = false;
                IsRunningActivity = false;
                AlarmsFinishedLoading?.Invoke(null, null);
            }
        }

        private void UpdateLastAlarmDate(DateTime now)
        {
            _lastAlarmDate = now;
        }

        /// <summary>
        /// Command entry for the play/pause toolbar button. Being async void, it lets
        /// UpdateRealTimeButton handle its own exceptions.
        /// </summary>
        private async void UpdateRealTime()
        {
            await UpdateRealTimeButton();
        }

        private async Task UpdateRealTimeButton()
        {
            try
            {
                // Taps are ignored while a load is running.
                if (!IsRunningActivity)
                {
                    if (rechargingModeOn)
                    {
                        rechargingModeOn = false;
                        ToolBarRechargingIcon = "ic_play";
                    }
                    else
                    {
                        rechargingModeOn = true;
                        ToolBarRechargingIcon = "ic_pause";
                        // Awaited, so this call does not finish until polling is paused or
                        // replaced by a newer loop.
                        await RechargeAlarms();
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Polls for changes until rechargingModeOn turns false or a newer loop starts. The flag is checked only between
        /// rounds, so one round may still run after the pause. The delay adds 100 ms to the
        /// configured seconds, so 10 s gives a wait of 10100 ms.
        /// </summary>
        public async Task RechargeAlarms()
        {
            try
            {
                int generation = ++_rechargeGeneration;
                while (rechargingModeOn && generation == _rechargeGeneration)
                {
                    await UpdateAlarms();
                    await Task.Delay(_appSettings.RechargingSecondsRealTime * 1000 + 100);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Merges changes since _lastAlarmDate into the list. It does nothing with no baseline,
        /// when offline, or while a page load is running.
        /// </summary>
        public async Task UpdateAlarms()
        {
            try
            {
                if (_lastAlarmDate.HasValue)
                {
                    NetworkStatusOffline = await ConnectionManager.OffLineModeAsync();
                    if (!NetworkStatusOffline)
                    {
                        DateTime now = await DatesHelper.GetDateTimeNowAsync(NetworkStatusOffline);
                        if (!loadingMoreAlarms)
                        {
                            List<Alarm> alarmsUpdate;

                            if (_appSettings.ChargeAlarmsFromMenu || isOnTheFlyFilter)
                            {
                                if (await VersionManager.IsVersion25())
                                {
                                    alarmsUpdate = await _alarmManager.GetActiveUpdatesAlarms(_lastAlarmDate.Value);
                                }
                                else
                                {
                                    alarmsUpdate = await _alarmManager.GetPagedFilterAlarmsUpdates(_lastAlarmDate.Value,
                                        AlarmFilter.StartDate, AlarmFilter.EndDate,
                                        AlarmFilter.Severity, AlarmFilter.Actives,
                                        AlarmFilter.Acknowledged, AlarmFilter.DurationFrom,
                                        AlarmFilter.DurationTo, AlarmFilter.Tags);
                                }
                            }
                            else
                            {
                                alarmsUpdate = await _alarmManager.GetUpdatesAlarms(_lastAlarmDate.Value, Id_Agrupacion);
                            }
                            // The static lock keeps merges from overlapping across instances while
                            // the shared list is edited.
                            lock (locker)
                            {

                                if (alarmsUpdate != null && alarmsUpdate.Count > 0)
                                {
                                    FormatAlarms(alarmsUpdate);
                                    List<Alarm> alarmsFrom = new List<Alarm>();
                                    for (int i = 0; i < alarmsUpdate.Count; i++)
                                    {
                                        if (AlarmManager.SeveritiesImgs != null && AlarmManager.SeveritiesImgs.ContainsKey(alarmsUpdate[i].Severity))
                                        {
                                            alarmsUpdate[i].ImgSeverity = ConvertToImageSource(AlarmManager.SeveritiesImgs[alarmsUpdate[i].Severity]);
                                        }
                                        Alarm alarm = alarmsUpdate[i];
                                        // IndexOfAlarm is a linear search by Id, so each poll
                                        // costs the number of updates times the list length.
                                        int index = IndexOfAlarm(alarm);
                                        // An unknown Id is collected as new. For a known Id only
                                        // Date and the acknowledgment fields are copied; severity,
                                        // value and image on the existing item stay as they were.
                                        if (index == -1)
                                        {
                                            alarmsFrom.Add(alarm);
                                        }
                                        else
                                        {
                                            (_alarms)[index].Date = alarm.Date;
                                            (_alarms)[index].Ack = alarm.Ack;
                                            (_alarms)[index].AckUser = alarm.AckUser;
                                            (_alarms)[index].AckDate = alarm.AckDate;
                                        }
                                    }
                                    if (alarmsFrom.Count > 0)
                                    {
                                        // Inserting at position i keeps the order of the update
                                        // list at the top. For example, new alarms A and B give a
                                        // list that begins A, B, followed by the older items.
                                        for (int i = 0; i < alarmsFrom.Count; i++)
                                        {
                                            (_alarms).Insert(i, alarmsFrom[i]);
                                        }
                                    }
                                    // Only a poll with changes moves _lastAlarmDate forward. An
                                    // empty poll keeps the old baseline, so the next poll asks
                                    // from the same earlier time.
                                    EndGetAlarms(NetworkStatusOffline, now);
                                }
                                // Reformats the date text of every alarm on each poll, even when
                                // nothing changed.
                                UpdateDates();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// A null byte array gives no image. Otherwise the factory opens a new MemoryStream over
        /// the same array each time the source is read.
        /// </summary>
        private ImageSource ConvertToImageSource(byte[] value)
        {
            if (value == null)
            {
                return null;
            }
            return ImageSource.FromStream(() => new MemoryStream(value));
        }

        private void UpdateDates()
        {
            if (_alarms != null && _alarms.Count > 0)
            {
                for (int i = 0; i < _alarms.Count; i++)
                {
                    _alarms[i].DateWithFormat = DatesHelper.FormatDate(_alarms[i].Date);
                }
            }
        }

        /// <summary>
        /// Returns the first index whose Id equals the given alarm's Id, or -1 when none does.
        /// </summary>
        private int IndexOfAlarm(Alarm a)
        {
            for (int i = 0; i < Alarms.Count; i++)
                if (a.Id.Equals(Alarms[i].Id))
                    return i;
            return -1;
        }

        /// <summary>
        /// The first appearance only clears enteringFirstTime, because the constructor or SetParam
        /// handles the initial load. Later appearances refresh the network status in the background
        /// and restart polling if it was on when the screen left.
        /// </summary>
        public override Task OnAppearing()
        {
            if (!enteringFirstTime)
            {
                Task.Run(async () =>
                {
                    NetworkStatusOffline = await ConnectionManager.OffLineModeAsync();
                });
                if (rechargingModeOnWhenEntersScreen == true)
                {
                    rechargingModeOn = true;
                    // Not awaited, and it starts a new generation, so any loop still waiting on
                    // its delay exits instead of running alongside.
                    RechargeAlarms();
                }
            }
            else
            {
                enteringFirstTime = false;
            }
            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            // Remembers whether polling was on, then stops it; the running loop exits at its next
            // condition check.
            rechargingModeOnWhenEntersScreen = rechargingModeOn;
            rechargingModeOn = false;
            return base.OnDisappearing();
        }

        /// <summary>
        /// Shows a notice when the device cannot use Siri Shortcuts, or when the server is version
        /// 21 or 23. Otherwise it adds a shortcut for the current grouping id and title.
        /// </summary>
        private async void AddToSiriButtonAsync()
        {
            bool isVersion23 = false;
            if (!DependencyService.Get<IPlatformFeatures>().IsCompatibleWithSiriShortcuts())
            {
                MessageHelper.ShowInformationMessage(AppResources.iOS12UpdateRequired, 2000);
            }
            else
            {
                isVersion23 = await VersionManager.IsVersion21();
                if (!isVersion23)
                    isVersion23 = await VersionManager.IsVersion23();
                if (isVersion23)
                {
                    MessageHelper.ShowInformationMessage(AppResources.ServerUpdateRequired, 2000);
                }
                else
                {
                    await SiriHelper.AddToSiriDocumentInteractionAsync(Id_Agrupacion.ToString(), Title, NodeType.Unimart);
                }
            }
        }
    }
}
