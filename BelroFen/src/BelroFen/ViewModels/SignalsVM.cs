/*
 * Backs a paged list of signals with live values. It loads a page from one of three sources: an
 * asset's signals, the favorites, or a grouping with an optional text filter. It then asks the
 * real-time manager for current values and appends the results to the bound collection. A static
 * selection of up to MAXIMUM_SIGNALS signals is shared by all instances and changes only through a
 * MessagingCenter handler; the chart and alarm commands turn that selection into navigation
 * parameters. A polling loop refreshes live values on a fixed interval while recharging mode is
 * on; it is paused on disappearing and resumed on appearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SMFramework;
using Autofac;
using System.Windows.Input;
using BelroFen.Models;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Services.Settings;
using BelroFen.Controls;
using BelroFen.Services;
using Refit;
using ApiException = Refit.ApiException;
using System.Net;
using BelroFen.Resources;
using BelroFen.Platform;
using BelroFen.ViewModels;
using Humanizer;
using SMFramework.Styles;
using Plugin.Connectivity;
using Acr.UserDialogs;
using Settings = BelroFen.Services.Settings.AppSettings;

using System.Diagnostics.Contracts;
using System.Net.Http;
using XLabs.Serialization;

namespace BelroFen.ViewModels
{
    public class SignalsVM : SellaNorBaseViewModel
    {
        /// <summary>
        /// Cap on the shared selection, enforced by the MessagingCenter handler and inserted into
        /// its refusal message.
        /// </summary>
        public static int MAXIMUM_SIGNALS = 5;
        /// <summary>
        /// Raw signals in the same order as Signals. The polling loop reads this list in
        /// _numReg-sized chunks and writes results back into Signals by the same index, so both
        /// lists must grow together and be cleared together.
        /// </summary>
        public List<Signal> SignalsWithoutRealTime { get; private set; }
        /// <summary>
        /// Static, so the selection outlives any one instance. Each constructor and each refresh
        /// empties it, so a newly opened screen starts with nothing selected.
        /// </summary>
        private static List<Signal> SignalsSelected { get; set; }

        //**********************************************
        #region Properties
        private static object locker = new object();

        CustomObservableCollection<SignalWithRealTime> _signalsWithRealTime;
        public CustomObservableCollection<SignalWithRealTime> Signals
        {
            get { return _signalsWithRealTime; }
            set { SetProperty(ref _signalsWithRealTime, value, nameof(Signals)); }
        }

        SignalWithRealTime _selectedSignal;
        public SignalWithRealTime SelectedSignal
        {
            get { return _selectedSignal; }
            set
            {
                SetProperty(ref _selectedSignal, value, nameof(SelectedSignal));
                // Setting null only clears the property and does not navigate. Navigation is
                // posted to the main thread, and a failure is logged rather than thrown out of the
                // setter.
                if (value != null)
                    Device.BeginInvokeOnMainThread(async () => { try { await Navigator.PushAsyncWithParameter<SignalDetailsVM>(_selectedSignal.signal); } catch (Exception ex) { Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error); } });
            }
        }

        /// <summary>
        /// Stays -1 until an IDAndName parameter arrives. It is passed as the grouping id to
        /// GetPagedSignals and to both Siri calls.
        /// </summary>
        public int Id_Agrupacion { get; set; }

        bool _isVisibleListView;
        public bool IsVisibleListView
        {
            get { return _isVisibleListView; }
            set { SetProperty(ref _isVisibleListView, value, nameof(IsVisibleListView)); }
        }

        bool _isVisibleLabelListViewEmpty;
        public bool IsVisibleLabelListViewEmpty
        {
            get { return _isVisibleLabelListViewEmpty; }
            set { SetProperty(ref _isVisibleLabelListViewEmpty, value, nameof(IsVisibleLabelListViewEmpty)); }
        }

        /// <summary>
        /// Static, so the recharge state is shared by all instances. OnDisappearing copies
        /// rechargingModeOn into rechargingModeOnWhenEntersScreen and clears it, and OnAppearing
        /// restores it from there.
        /// </summary>
        public static bool rechargingModeOn = false;
        public static bool rechargingModeOnWhenEntersScreen = false;
        /// <summary>
        /// Advanced by each start of RechargeSignals. A running loop exits when it sees a newer
        /// value, so only the latest loop of an instance keeps polling.
        /// </summary>
        private int _rechargeGeneration;

        string _toolBarRechargingIcon;
        public string ToolBarRechargingIcon
        {
            get { return _toolBarRechargingIcon; }
            set { SetProperty(ref _toolBarRechargingIcon, value, nameof(ToolBarRechargingIcon)); }
        }

        string _toolBarGraphIcon;
        public string ToolBarGraphIcon
        {
            get { return _toolBarGraphIcon; }
            set { SetProperty(ref _toolBarGraphIcon, value, nameof(ToolBarGraphIcon)); }
        }

        int _inScreenElementPosition;
        public int InScreenElementPosition
        {
            get { return _inScreenElementPosition; }
            set { SetProperty(ref _inScreenElementPosition, value, nameof(InScreenElementPosition)); }
        }
        #endregion Properties

        //**********************************************
        #region Attributes
        bool _isRunningActivity;

        private IAppSettings _appSettings;
        private SignalManager _signalManager = new SignalManager();
        private RealTimeManager _realTimeManager = new RealTimeManager();
        private AssetManager _assetManager = new AssetManager();

        /// <summary>
        /// Page size, used both as rows per request and as chunk size in the polling loop. With 45
        /// loaded signals the loop makes ceil(45 / 20) = 3 real-time calls per cycle.
        /// </summary>
        public static int _numReg = 20;
        /// <summary>
        /// Stays null unless a string parameter arrives; it is then passed to every grouping page
        /// request.
        /// </summary>
        private string filter = null;

        /// <summary>
        /// True while a page is loading. The polling loop skips its refresh during that time, so it
        /// does not write values into Signals while rows are being appended.
        /// </summary>
        bool loadingMoreSignals = false;
        /// <summary>
        /// Whether another page may be requested. It is cleared on fetch errors, empty pages,
        /// offline mode, or once every row is shown, and set again by ReceiveParam and refresh.
        /// </summary>
        bool loadMore;
        /// <summary>
        /// While online, it is true when either the version-23 check or the version-21 check
        /// passes. It is forwarded unchanged to every ChargeRealTime call.
        /// </summary>
        bool isVersion23;
        /// <summary>
        /// Starts true and is refreshed from ConnectionManager before each real-time request.
        /// </summary>
        private bool OfflineMode = true;

        /// <summary>
        /// Zero-based page index for grouping requests. Load-more increments it and refresh resets
        /// it; asset queries use lastPetitionAsset.CurrentSkip instead.
        /// </summary>
        private int _contPage = 0;


        /// <summary>
        /// When set from a Hierarchy parameter, GetSignals queries this asset's signals instead of
        /// the favorites or a grouping.
        /// </summary>
        private Hierarchy AssetToQuery = null;
        /// <summary>
        /// Last asset page response. Its CurrentSkip is the offset for the next asset page; null
        /// means start at offset 0.
        /// </summary>
        private PagedSignalAsset lastPetitionAsset = null;

        public bool IsRunningActivity
        {
            get { return _isRunningActivity; }
            set { SetProperty(ref _isRunningActivity, value, nameof(IsRunningActivity)); }
        }
        public ICommand LoadMoreCommand { get; private set; }
        public ICommand RechargeRealTimeCommand { get; private set; }
        public ICommand ChartCommand { get; private set; }
        public ICommand AlarmCommand { get; private set; }
        public ICommand AddToSiriCommand { get; private set; }
        #endregion Attributes

        //**********************************************
        #region Constructor
        public SignalsVM(IAppSettings appSettings)
        {
            try
            {
                enteringFirstTime = true;
                Id_Agrupacion = -1;
                ToolBarRechargingIcon = "ic_play";
                _appSettings = appSettings;
                Signals = new CustomObservableCollection<SignalWithRealTime>();
                SignalsWithoutRealTime = new List<Signal>();
                // The first instance creates the shared list and later ones empty the existing
                // one, so the selection never carries over into a new screen.
                if (SignalsSelected == null)
                {
                    SignalsSelected = new List<Signal>();
                }
                else
                {
                    SignalsSelected.Clear();
                }
                // Keeps the static count on SignalWithRealTime in step with the list; every change
                // to SignalsSelected in this class is followed by this same assignment.
                SignalWithRealTime.SignalsSelectedCount = SignalsSelected.Count;

                LoadMoreCommand = new Command(GetSignalsLoadMore);
                RechargeRealTimeCommand = new Command(RechargeRealTime);
                ChartCommand = new Command(ChartButton);
                AlarmCommand = new Command(AlarmButton);
                AddToSiriCommand = new Command(AddToSiriButton);
                loadMore = true;
                IsRunningActivity = true;
                // Favorites mode is decided here by setting Title to the favorites string.
                // GetSignals later picks the favorites source by comparing Title with that same
                // string, so renaming Title changes the source.
                if (_appSettings.ChargeFavorites == true)
                {
                    Title = AppResources.Favorites;
                    Task.Run(GetSignals);
                }
                // The flag is static, so clearing it also stops any polling loop left from an
                // earlier instance at that loop's next check.
                rechargingModeOn = false;
                ToolBarGraphIcon = "graph_blanco";
                Task.Run(SignalManager.InitializeStates);

                // The flag is static, so only the first instance ever subscribes; the subscriber
                // is the static locker, as MessagingCenter drops a subscription once its
                // subscriber is collected. The handler touches only the static SignalsSelected,
                // so later instances still share the same selection.
                if (subscribeJustOnce)
                {
                    MessagingCenter.Subscribe<SignalWithRealTime, Signal>(locker, AppResources.SignalsMessage, (sender, arg) =>
                    {
                        // Removal is checked first, so a selected signal can be deselected even
                        // when the cap is reached.
                        if (SignalsSelected.Contains(arg))
                        {
                            SignalsSelected.Remove(arg);
                        }
                        else if (SignalsSelected.Count >= MAXIMUM_SIGNALS)
                        {
                            MessageHelper.ShowInformationMessage(string.Format(AppResources.CannotSelectMoreSignals, MAXIMUM_SIGNALS), 1500);
                        }
                        else if (arg.TipoPunto != 0 && arg.TipoPunto != 1 && arg.TipoPunto != 2)
                        {
                            MessageHelper.ShowInformationMessage(AppResources.OnlyAnalog, 1500);
                        }
                        else
                        {
                            SignalsSelected.Add(arg);
                        }
                        SignalWithRealTime.SignalsSelectedCount = SignalsSelected.Count;
                    });
                    subscribeJustOnce = false;
                }
            }
            catch (Exception e)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }
        #endregion
         
        //**********************************************
        #region Methods
        private static bool subscribeJustOnce = true;
        public bool enteringFirstTime = true;

        protected override void OnStart()
        {
            // A pending permalink id from settings opens that grouping. The load runs in the
            // background, and LoadPermalinkPage clears the id in its finally block, so it is used
            // at most once.
            var permalinkID = _appSettings.PermalinkParameterID;
            if (!string.IsNullOrEmpty(permalinkID))
            {
                try
                {
                    Task.Run(async () =>
                    {
                        await LoadPermalinkPage(permalinkID).ConfigureAwait(false);
                    });
                }
                catch (Exception ex) { Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error); }
            }
            base.OnStart();
        }

        private async Task LoadPermalinkPage(string permalinkID)
        {
            try
            {
                if (!string.IsNullOrEmpty(permalinkID))
                {
                    var hierarchyManager = new HierarchyManager();
                    Hierarchy hierarchy = await hierarchyManager.GetHierarchyDetails(permalinkID, false);
                    // Convert.ToInt32 throws on a non-numeric id; the error is logged and the
                    // spinner is stopped. If the hierarchy lookup returns null, the title falls
                    // back to an empty string.
                    await ReceiveParam(new IDAndName() { Id = Convert.ToInt32(permalinkID), Name = hierarchy != null ? hierarchy.Nombre : "" });
                }
            }
            catch (Exception ex)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                IsRunningActivity = false;
            }
            finally
            {
                // Cleared even when loading fails, so the same permalink is not retried on the
                // next start.
                _appSettings.PermalinkParameterID = string.Empty;
            }
        }

        /// <summary>
        /// The parameter type selects the source: IDAndName sets grouping and title, a string sets
        /// the text filter, and a Hierarchy sets the asset. Any other type loads nothing.
        /// GetSignals is not awaited, so base.ReceiveParam runs while the page may still be
        /// loading.
        /// </summary>
        public async override Task ReceiveParam(object parameter)
        {
            loadMore = true;
            if (parameter is IDAndName)
            {
                Id_Agrupacion = ((IDAndName)parameter).Id;
                this.Title = ((IDAndName)parameter).Name;
                // Every grouping opened this way is donated to Siri with its id and title as a
                // folder.
                SiriHelper.DonateOpenDocumentInteraction(Id_Agrupacion.ToString(), Title, SellaNor.Enums.NodeType.Folder);
                GetSignals();
            }
            else if (parameter is string)
            { 
                filter = (string)parameter;
                GetSignals();
            }
            else if (parameter is Hierarchy)
            {
                AssetToQuery = (Hierarchy)parameter;
                Title = AssetToQuery.Nombre;
                GetSignals();
            }
            await base.ReceiveParam(parameter);
        }

        /// <summary>
        /// Bound to LoadMoreCommand, it does nothing once loadMore is false. _contPage is advanced
        /// before the fetch, so grouping requests go through pages 0, 1, 2 in order.
        /// </summary>
        public async void GetSignalsLoadMore()
        {
            try
            {
                if (loadMore)
                {
                    IsBusy = true;
                    _contPage++;
                    await Task.Run(GetSignals);
                }
            }
            catch (Exception e)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }
        /// <summary>
        /// Resets paging, both loaded lists and the shared selection, then loads the first page
        /// again from the current source.
        /// </summary>
        private async void GetSignalsRefresh()
        {
            try
            {
                IsBusy = true;
                IsRunningActivity = true;
                _contPage = 0;
                Signals.Clear();
                SignalsWithoutRealTime.Clear();
                SignalsSelected.Clear();

                SignalWithRealTime.SignalsSelectedCount = SignalsSelected.Count;
                lastPetitionAsset = null;
                loadMore = true;

                await GetSignals();
            }
            catch (Exception e)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Fetches one page from the source chosen by AssetToQuery and Title, then appends it.
        /// Fetch errors clear loadMore and are rethrown to the outer handlers, which show a message
        /// by exception type and end loading. For a non-empty page, the real-time request and the
        /// append are posted to the main thread, so this method returns before Signals changes.
        /// </summary>
        private async System.Threading.Tasks.Task GetSignals()
        {
            IsRunningActivity = true;
            loadingMoreSignals = true;

            try
            {
                Models.PagedSignal pagedSignals = null;

                try
                {
                    if (AssetToQuery != null)
                    {
                        // With no IdAsset, the hierarchy Id goes in the first argument and the
                        // second is null; otherwise the first is null and IdAsset is sent. The
                        // skip comes from the previous asset response, or is 0 on the first page.
                        var pagedSignalsPetition = await _assetManager.GetAssetSignalsPaginated(
                            AssetToQuery.IdAsset == null ? Convert.ToInt32(AssetToQuery.Id) : (int?)null,
                            AssetToQuery.IdAsset,
                            _numReg,
                            lastPetitionAsset != null ? lastPetitionAsset.CurrentSkip : 0);

                        pagedSignals = pagedSignalsPetition;
                        lastPetitionAsset = pagedSignalsPetition;
                    }
                    else
                    {
                        // Favorites are fetched whole, without page index or filter, whenever the
                        // title equals the favorites string.
                        if (this.Title == AppResources.Favorites)
                        {
                            var pagedPetition = await _signalManager.GetFavorites();
                            pagedSignals = pagedPetition;
                        }
                        else
                        {
                            var pagedPetition = await _signalManager.GetPagedSignals(Id_Agrupacion, _contPage, _numReg, filter);
                            pagedSignals = pagedPetition;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    loadMore = false;
                    throw;
                }

                if (pagedSignals != null && pagedSignals.Puntos.Count > 0)
                {
                    // Raw signals are added before the real-time call, so they keep the same order
                    // as the rows the callback appends to Signals.
                    SignalsWithoutRealTime.AddRange(pagedSignals.Puntos);
                    var signalsToAdd = new CustomObservableCollection<SignalWithRealTime>(Signals);

                    lock (locker)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            this.OfflineMode = await ConnectionManager.OffLineModeAsync();
                            NetworkStatusOffline = OfflineMode;
                            // Connectivity and server version are checked again for every page, so
                            // a page loaded offline gets isVersion23 false.
                            if (!OfflineMode)
                            {
                                isVersion23 = await VersionManager.IsVersion23();

                                if (!isVersion23)
                                {
                                    isVersion23 = await VersionManager.IsVersion21();
                                }
                            }
                            else
                            {
                                isVersion23 = false;
                            }

                            RealTimeRes result = await _realTimeManager.ChargeRealTime(pagedSignals.Puntos, OfflineMode, isVersion23);
                            Signals.AddRange(result.signalsWithRealTime);

                            // Offline stops paging. For assets, paging stops when fewer than
                            // _numReg rows are shown in total. For groupings, it stops once
                            // TotalPuntos is reached: with a total of 45 and pages of 20, 40 rows
                            // keeps loadMore true and 45 clears it.
                            if (OfflineMode) { loadMore = false; }
                            else if (AssetToQuery != null)
                            {
                                if (Convert.ToInt32(Signals.Count) < _numReg)
                                {
                                    loadMore = false;
                                }
                                else
                                {
                                    loadMore = true;
                                }
                            }
                            else if (pagedSignals.TotalPuntos <= Convert.ToInt32(Signals.Count))
                            {
                                loadMore = false;
                            }
                            else
                            {
                                loadMore = true;
                            }

                            EndGetSignals();
                        });
                    }
                }
                else
                {
                    // A null or empty page means there is nothing further to request.
                    loadMore = false;
                    EndGetSignals();
                }
            }
            catch (ApiException ex)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.GenericError, 1000);
                EndGetSignals();
            }
            catch (WebException ex)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.ConnectionError, 1000);
                EndGetSignals();
            }
            catch (Exception ex)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                EndGetSignals();
            }
        }

        /// <summary>
        /// Shows either the list or the empty label depending on the row count, and clears every
        /// busy flag. It runs at the end of each load, failed ones included.
        /// </summary>
        private void EndGetSignals()
        {
            IsVisibleListView = Signals.Count > 0;
            IsVisibleLabelListViewEmpty = Signals.Count <= 0;
            IsBusy = false;
            IsRunningActivity = false;
            loadingMoreSignals = false;
        }

        private async void RechargeRealTime()
        {
            await RechargeRealTimeButton();
        }
        /// <summary>
        /// The toggle is ignored while loading or while the list is empty. Turning it on awaits the
        /// polling loop, so this call completes only when that loop ends.
        /// </summary>
        private async Task RechargeRealTimeButton()
        {
            try
            {
                if (!IsRunningActivity && Signals != null && Signals.Count > 0)
                    if (rechargingModeOn)
                    {
                        rechargingModeOn = false;
                        ToolBarRechargingIcon = "ic_play";
                    }
                    else
                    {
                        rechargingModeOn = true;
                        ToolBarRechargingIcon = "ic_pause";
                        await RechargeSignals();
                    }
            }
            catch (Exception e)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }
        /// <summary>
        /// Polling loop that runs until rechargingModeOn is cleared by the toggle or by
        /// OnDisappearing, or a newer loop starts. The check happens once per cycle, so up to one cycle may still complete
        /// after the flag is cleared.
        /// </summary>
        private async System.Threading.Tasks.Task RechargeSignals()
        {
            try
            {
                // Claiming a new generation makes any earlier loop of this instance exit at its
                // next check, even if rechargingModeOn has been set true again meanwhile.
                int generation = ++_rechargeGeneration;
                while (rechargingModeOn && generation == _rechargeGeneration)
                {
                    OfflineMode = await ConnectionManager.OffLineModeAsync();
                    NetworkStatusOffline = OfflineMode;
                    if (!OfflineMode)
                    {
                        if (Signals.Count > 0 && !loadingMoreSignals)
                        {
                            // Example: 45 raw signals with _numReg 20 give ceil(2.25) = 3 chunks,
                            // covering rows 0–19, 20–39 and 40–44.
                            int numberOfLoops = (int)Math.Ceiling((double)SignalsWithoutRealTime.Count / (double)_numReg);

                            for (int i = 0; i < numberOfLoops; i++)
                            {
                                RealTimeRes result = await _realTimeManager.ChargeRealTime(SignalsWithoutRealTime.TakeSkip(_numReg, i * _numReg), OfflineMode, isVersion23);

                                if (result != null && result.signalsWithRealTime != null && result.signalsWithRealTime.Count > 0)
                                    for (int j = 0; j < result.signalsWithRealTime.Count; j++)
                                    {
                                        // Result j of chunk i is written to row i * _numReg + j,
                                        // so chunk 2, result 4 updates row 44. This only lines up
                                        // if the results come back in the same order as the chunk.
                                        Signals[i * _numReg + j].realTimeValue = result.signalsWithRealTime[j].realTimeValue;
                                    }
                            }

                            // Rows whose signal is in the shared selection get the main colour
                            // after each cycle; other rows keep their current colour.
                            if (SignalsSelected.Count > 0)
                            {
                                foreach (SignalWithRealTime s in Signals)
                                {
                                    if (SignalsSelected.Contains(s.signal))
                                    {
                                        s.SelectionColor = Colors.MainColor;
                                    }
                                }
                            }
                        }
                    }
                    // Waits the configured number of seconds plus 100 ms between cycles, offline
                    // ones included; a setting of 5 gives 5100 ms.
                    await Task.Delay(_appSettings.RechargingSecondsRealTime * 1000 + 100);
                }
            }
            catch (Exception e)
            {
                Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }    

        /// <summary>
        /// Linear search by PID over the loaded rows; returns -1 when no row matches.
        /// </summary>
        private int IndexOfSignal(Signal signal)
        {
            for (int i = 0; i < this.Signals.Count; i++)
            {
                if (signal.PID.Equals(Signals[i].signal.PID))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The first appearance only clears enteringFirstTime. Later ones refresh the offline flag
        /// in the background, and restart polling if it was on when the screen was left.
        /// </summary>
        public override Task OnAppearing()
        {
            if (!enteringFirstTime)
            {
                Task.Run(async () =>
                {
                    this.NetworkStatusOffline = await ConnectionManager.OffLineModeAsync();
                });

                if (rechargingModeOnWhenEntersScreen)
                {
                    rechargingModeOn = true;
                    // Not awaited, so the loop runs on its own. Its new generation ends any
                    // earlier loop that has not yet exited.
                    RechargeSignals();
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
            // Remembers whether polling was on, then stops it; the running loop notices at its
            // next cycle.
            rechargingModeOnWhenEntersScreen = rechargingModeOn;
            rechargingModeOn = false;
            return base.OnDisappearing();
        }


        /// <summary>
        /// Does nothing while loading. When offline, or when nothing is selected, it shows a
        /// message instead of navigating.
        /// </summary>
        private async void ChartButton()
        {
            if (!IsRunningActivity)
            {
                bool isOffline = await ConnectionManager.OffLineModeAsync();

                this.NetworkStatusOffline = isOffline;

                if (isOffline)
                {
                    MessageHelper.ShowInformationMessage(AppResources.OfflineMessageGraphUse, 1500);
                    return;
                }

                if (Signals != null && Signals.Count > 0)
                {
                    if (SignalsSelected.Count == 0)
                    {
                        MessageHelper.ShowInformationMessage(AppResources.SelectAnySignal, 1500);
                    }

                    else
                    {
                        // The list starts as a copy of the selection only to have the right
                        // length. Each slot is then replaced with a fresh Signal that has
                        // CamposExtra null and isDuplicated false, and its point type is stored in
                        // GraphsVM.pointType at the same index.
                        List<Signal> newGraphsFilter = new List<Signal>(SignalsSelected);
                        for (int i = 0; i < SignalsSelected.Count; i++)
                        {
                            GraphsVM.pointType[i] = (SellaNor.Enums.TipoPunto)SignalsSelected[i].TipoPunto;

                            newGraphsFilter[i] = new Signal()
                            {
                                CamposExtra = null,
                                Comentarios = SignalsSelected[i].Comentarios,
                                Descripcion = SignalsSelected[i].Descripcion,
                                ExtendedConfig = SignalsSelected[i].ExtendedConfig,
                                FormatoDato = SignalsSelected[i].FormatoDato,
                                IdAutoIncrement = SignalsSelected[i].IdAutoIncrement,
                                Id_Agrupacion = SignalsSelected[i].Id_Agrupacion,
                                MaxDecimales = SignalsSelected[i].MaxDecimales,
                                Origen = SignalsSelected[i].Origen,
                                PID = SignalsSelected[i].PID,
                                TipoPunto = SignalsSelected[i].TipoPunto,
                                unidades = SignalsSelected[i].unidades,
                                isDuplicated = false
                            };
                        }

                        SignalWithRealTime.SignalsSelectedCount = SignalsSelected.Count;
                        await Navigator.PushAsyncWithParameter<GraphsVM>(newGraphsFilter);
                    }
                }
            } 
        }

        private async void AlarmButton()
        {
            // The checks stop at the first one that passes, in the order version 25, 23, 21. Any
            // match blocks the alarm screen with an update message.
            bool needsUpdate = await VersionManager.IsVersion25();
            if (!needsUpdate)
            {
                needsUpdate = await VersionManager.IsVersion23();
            }

            if (!needsUpdate)
            {
                needsUpdate = await VersionManager.IsVersion21();
            }

            if (needsUpdate)
            {
                MessageHelper.ShowInformationMessage(AppResources.ServerUpdateRequired, 2000);
            }
            else if (SignalsSelected != null && SignalsSelected.Count > 0)
            {
                AlarmFilter newFilter = GetOnTheFlyFilter(SignalsSelected);
                await Navigator.PushAsyncWithParameter<AlarmsVM>(newFilter);
            }
            else
            {
                MessageHelper.ShowInformationMessage(AppResources.SelectAnySignal, 2000);
            }
        }

        /// <summary>
        /// Builds a filter with the unsaved-filter id, starting now in UTC, with no end date and no
        /// duration limit on the upper side, plus one tag per given signal. It also sets
        /// ChargeAlarmsFromMenu to false through a new AppSettings instance.
        /// </summary>
        public static BelroFen.Models.AlarmFilter GetOnTheFlyFilter(List<Signal> lstSignals)
        {
            DateTime dayToConsultFrom = DateTime.UtcNow;

            AlarmFilter newFilter = new AlarmFilter
            {
                Id = AlarmManager.idNoSaveFilter,
                StartDate = dayToConsultFrom,
                EndDate = null,
                SelectedIndexRange = 0,
                Actives = null,
                Acknowledged = null,
                DurationFrom = 0,
                DurationTo = -1,
                RealTime = false,
                Severity = null
            };
            IAppSettings appSettings = new Settings();
            appSettings.ChargeAlarmsFromMenu = false;
            SetTagsAndDescriptionOfFilter(newFilter, lstSignals);
            return newFilter;
        }

        public static void SetTagsAndDescriptionOfFilter(AlarmFilter filter, List<Signal> Signals)
        {
            // Both lists are replaced, so Tags[i] and TagsDescription[i] always describe the same
            // signal; an empty input gives two empty lists.
            filter.Tags = new List<string>();
            filter.TagsDescription = new List<string>();
            for (int i = 0; i < Signals.Count; i++)
            {
                filter.Tags.Add(Signals[i].PID);
                filter.TagsDescription.Add(Signals[i].Descripcion);
            }
        }

        // Código para Siri (iOS 12)
        private async void AddToSiriButton()
        {
            // Without Siri Shortcuts support, an update message is shown; otherwise the current
            // grouping id and title are offered as a folder shortcut.
            bool compatible = Xamarin.Forms.DependencyService.Get<IPlatformFeatures>().IsCompatibleWithSiriShortcuts();
            if (!compatible)
            {
                MessageHelper.ShowInformationMessage(AppResources.iOS12UpdateRequired, 2000);
            }
            else
            {
                await SiriHelper.AddToSiriDocumentInteractionAsync(Id_Agrupacion.ToString(), Title, SellaNor.Enums.NodeType.Folder);
            }
        }

        #endregion Methods

        //**********************************************
    }
}
