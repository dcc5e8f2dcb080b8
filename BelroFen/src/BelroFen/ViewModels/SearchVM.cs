/*
 * Runs a search screen that queries a hierarchy tree and a paged list of signals for the same
 * text, shows recent searches when the text is empty, and lets the user pick signals for charts or
 * alarm filters. A text change clears the selection, then either shows the recents or restarts a
 * one-second debounce timer whose callback runs PerformSearch. PerformSearch clears the results on
 * the main thread and runs HierarchySearch and SignalsSearch together. Each search drops its own
 * results when the busy flag it set was cleared or SearchText has moved on. Signal selection
 * arrives through a MessagingCenter handler and lives in static lists shared with other view
 * models. A polling loop can refresh the real-time values of the loaded signals while the screen
 * is shown.
 */
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Humanizer;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using SellaNor.Enums;
using Refit;
using SMFramework.Styles;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace BelroFen.ViewModels
{
    /// <summary>
    /// Much of the state is static (search text, selection, recents, timer, offline flag), so every
    /// SearchVM instance reads and writes the same values.
    /// </summary>
    public class SearchVM : SellaNorBaseViewModel
    {
        #region Properties

        private Hierarchy _selectedSearchResultHierarchy;
        private List<Hierarchy> _searchResultsHierarchy;
        private List<Hierarchy> _allSearchResultsHierarchy;
        private List<Hierarchy> _originalItemsSourceHierarchy;
        private bool _isVisibleListViewHierarchy;
        private bool _isVisibleLoadMoreButtonHierarchy;
        private bool _isVisibleLabelListViewEmptyHierarchy;
        private bool _isVisibleLabelListViewEmptySignals;
        private bool _isRunningActivityHierarchy;
        private bool _isRunningActivitySignals;
        private bool _isVisibleInitLabels;
        private bool _isVisibleListViewHierarchyRecents;
        private bool _isVisibleListViewSignalsRecents;
        private bool _isVisibleInitMessage;
        /// <summary>
        /// Page index for signal paging: PerformSearch sets it back to 0 and GetSignalsLoadMore
        /// adds one before each extra page.
        /// </summary>
        private int _contPage;
        private HierarchyManager _hierarchyManager;
        private SignalManager _signalManager;
        private RealTimeManager _realTimeManager;
        /// <summary>
        /// Written with the search text each time a page of signals is appended.
        /// </summary>
        private string signalFilter;
        /// <summary>
        /// True while SignalsSearch is fetching a page; RechargeSignals skips its refresh while it
        /// is set, so it never rewrites rows during an append.
        /// </summary>
        private bool loadingMoreSignals;
        /// <summary>
        /// Number of hierarchy results shown; for example, 12 matches show 5 rows plus the
        /// load-more button.
        /// </summary>
        private int _numRegHierarchy = 5;
        /// <summary>
        /// When true, HierarchySearch does nothing and only signals are searched.
        /// </summary>
        private bool justSearchSignals;
        /// <summary>
        /// Static, so the debounce timer callback and every instance see the same text.
        /// </summary>
        private static string _searchText = string.Empty;

        /// <summary>
        /// Text to search on construction; the constructor consumes it and sets it back to empty.
        /// </summary>
        public static string SearchParameter = "";

        private Models.Signal _selectedSearchResultSignals;
        /// <summary>
        /// Used as the MessagingCenter subscriber and as the lock object around scheduling the
        /// signal append.
        /// </summary>
        public static object locker = new object();
        /// <summary>
        /// Set on every SearchText change and cleared after the first save, so one search text goes
        /// into the recents at most once, however many results are then picked.
        /// </summary>
        public static bool shouldCountAsRecent = true;
        /// <summary>
        /// Public static fields that the code here never reads.
        /// </summary>
        public static string RecentSelectedText = "";
        /// <summary>
        /// Refreshed from ConnectionManager before searches, charting and each polling round; also
        /// passed to hierarchy navigation.
        /// </summary>
        public static bool OfflineMode = false;
        /// <summary>
        /// Set by AlarmButton and checked in OnAppearing, so a return from the alarms screen
        /// restores the selection saved in SignalsSearchVM.SignalsSelectedAux.
        /// </summary>
        public static bool comesFromAlarmsToMenuSearch = false;
        public static bool comesFromAlarmsToSearchOfFilterAlarms = false;
        /// <summary>
        /// When false, the SearchText setter never starts the timer and a search needs the Search
        /// command.
        /// </summary>
        public bool withTimer = true;
        /// <summary>
        /// Lets OnAppearing skip restarting the polling loop on the first appearance.
        /// </summary>
        public bool enteringFirstTime = true;
        /// <summary>
        /// Each RechargeSignals call takes a new value, and an older loop stops once it sees a
        /// newer one.
        /// </summary>
        private int _rechargeGeneration;
        /// <summary>
        /// Marker item, flagged isRemoveRecentsItem in the constructor. The same instance is
        /// appended last to both recents lists whenever either has entries.
        /// </summary>
        private Recent lastElementRemoveRecents = new Recent();

        public ICommand LoadMoreSignalsCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand ChartCommand { get; private set; }
        public ICommand RemoveRecentsCommand { get; private set; }
        public ICommand RechargeRealTimeCommand { get; private set; }
        public ICommand AlarmCommand { get; private set; }
        public ICommand AddToSiriCommand { get; private set; }

        public string previousSearchText = "";

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                try
                {
                    // Any text change, including clearing it, drops the current signal selection
                    // and its shared counter.
                    SignalsSelected.Clear();
                    SignalWithRealTime.SignalsSelectedCount = 0;
                    shouldCountAsRecent = true;
                    // A null value is treated as empty, so the empty branch shows the recents.
                    if (value == null)
                        value = "";
                    if (string.IsNullOrEmpty(value))
                    {
                        IsVisibleListViewHierarchy = false;
                        IsVisibleListViewSignals = false;
                        IsVisibleInitLabels = false;
                        // Both lists come from the same loader with the same type, so they hold
                        // the same recent entries.
                        var hierarchyRecents = XMLHelper.LoadElementsSearchRecentsXML<Recent>();
                        var signalsRecents = XMLHelper.LoadElementsSearchRecentsXML<Recent>();
                        if (hierarchyRecents.Count > 0 || signalsRecents.Count > 0)
                        {
                            hierarchyRecents.Add(lastElementRemoveRecents);
                            signalsRecents.Add(lastElementRemoveRecents);
                        }
                        // Plain lists: the lists on screen take them whole, as a row added later
                        // would not show.
                        SearchResultsHierarchyRecents = hierarchyRecents;
                        SearchResultsSignalsRecents = signalsRecents;
                        // The counts include the marker item, which is only added when there are
                        // entries, so a list is visible exactly when it has saved recents.
                        IsVisibleListViewHierarchyRecents = SearchResultsHierarchyRecents.Count > 0 ? true : false;
                        IsVisibleListViewSignalsRecents = SearchResultsSignalsRecents.Count > 0 ? true : false;
                        // The initial message depends only on the hierarchy recents list.
                        IsVisibleInitMessage = IsVisibleListViewHierarchyRecents ? false : true;
                        IsVisibleLabelListViewEmptySignals = false;
                        IsVisibleLabelListViewEmptyHierarchy = false;
                        IsRunningActivityHierarchy = false;
                        IsRunningActivitySignals = false;
                        previousSearchText = "";
                    }
                    else
                    {
                        // Searches start only for texts of three characters or more that differ
                        // from the stored one. For example, typing "p", "pu", "pum", "pump" starts
                        // a timer at "pum", then disposes it and starts another at "pump".
                        if (_searchText != value && value.Length > 2 & withTimer)
                        {
                            Helpers.TimerCallback callback = new Helpers.TimerCallback(Timer_Elapsed);
                            // The timer is static, so disposing it here also cancels a pending
                            // search started by another instance.
                            if (timer != null)
                            {
                                timer.Dispose();
                            }
                            timer = new Helpers.Timer(callback, value, 1000, 0);
                        }
                    }
                    // The value is stored after the timer is created; Timer_Elapsed ignores its
                    // argument and reads SearchText when it fires.
                    SetProperty(ref _searchText, value, nameof(SearchText));
                }
                catch (Exception e)
                {
                    // Any exception in the setter is only logged, so the text may not be stored if
                    // an earlier step throws.
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                }
            }
        }
        /// <summary>
        /// Timer callback: runs a search for the current SearchText unless that text was already
        /// searched, and records it in previousSearchText.
        /// </summary>
        private void Timer_Elapsed(object sender)
        {
            string time = SearchText;

            if (previousSearchText != time)
            {
                // Runs on the thread pool; PerformSearch moves the list changes to the main thread
                // itself.
                Task.Run(() => PerformSearch(previousSearchText, time));
                previousSearchText = time;
            }
        }
        /// <summary>
        /// Backs SearchCommand: the same check as Timer_Elapsed, but run at once, with no length
        /// limit or timer.
        /// </summary>
        private void Search()
        {            
            string text = SearchText;
            if (previousSearchText != text)
            {
                Task.Run(() => PerformSearch(previousSearchText, text));
                previousSearchText = text;
            }
        }

        /// <summary>
        /// Static selection shared with other view models; SignalWithRealTime.SignalsSelectedCount
        /// is kept equal to its count after each change made here.
        /// </summary>
        public static List<Signal> SignalsSelected { get; set; }
        /// <summary>
        /// Signals already used in alarms, read by the selection handler to block duplicates and to
        /// apply a combined limit.
        /// </summary>
        public static CustomObservableCollection<SignalWithRealTime> SignalsPreviouslySelectedAlarms { get; set; }

        public List<Hierarchy> SearchResultsHierarchy
        {
            get { return _searchResultsHierarchy; }
            set { SetProperty(ref _searchResultsHierarchy, value, nameof(SearchResultsHierarchy)); }
        }

        public Hierarchy SelectedSearchResultHierarchy
        {
            get { return _selectedSearchResultHierarchy; }
            set
            {
                SetProperty(ref _selectedSearchResultHierarchy, value, nameof(SelectedSearchResultHierarchy));

                // The constructor stores a blank Hierarchy directly in the field, and null or
                // Id-less values are stored but start no navigation.
                if (value == null || string.IsNullOrEmpty(value.Id)) return;
                // Picking a result saves the current text as a recent search, once per text
                // change.
                if (!string.IsNullOrEmpty(SearchText) && shouldCountAsRecent)
                {
                    SaveSearchRecentsAndDonate(SearchText);
                    shouldCountAsRecent = false;
                }
                // Navigation is queued on the main thread, so the setter returns before it runs.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var navigated = await HierarchyVM.NavigateToNextElementHierarchy(value, Navigator, OfflineMode);
                    // Children are stored in the local database only after a navigation that
                    // succeeded, and only for nodes whose own screen does not store them.
                    if (navigated && HierarchyVM.IsNotDocumentThatSavesChildsOnLocalDBOnItsScreen(value))
                        await _hierarchyManager.ChildsOnLocalDB(value.Id, OfflineMode);

                });

            }
        }

        /// <summary>
        /// Saves a recent entry for the given text; the parameter hides the static field of the
        /// same name, so only the passed text is used.
        /// </summary>
        public static void SaveSearchRecentsAndDonate(string _searchText)
        {
            var newRecent = new Recent()
            {
                searchText = _searchText
            };
            // The search is donated only when the XML save reports success.
            if (XMLHelper.SaveElementSearchRecentsXML(newRecent))
            {
                DependencyService.Get<IPlatformFeatures>().DonateSearchInteraction(_searchText, AppResources.SellaNorSearchSuggestionPhrase);
            }
        }

        /// <summary>
        /// Plain list with a static backing field, shared by all instances; items added later do
        /// not notify the view.
        /// </summary>
        public List<Recent> SearchResultsHierarchyRecents
        {
            get { return _searchResultsHierarchyRecents; }
            set { SetProperty(ref _searchResultsHierarchyRecents, value, nameof(SearchResultsHierarchyRecents)); }
        }

        public List<Recent> SearchResultsSignalsRecents
        {
            get { return _searchResultsSignalsRecents; }
            set { SetProperty(ref _searchResultsSignalsRecents, value, nameof(SearchResultsSignalsRecents)); }
        }

        public bool IsVisibleListViewHierarchy
        {
            get { return _isVisibleListViewHierarchy; }
            set { SetProperty(ref _isVisibleListViewHierarchy, value, nameof(IsVisibleListViewHierarchy)); }
        }

        public bool IsVisibleListViewHierarchyRecents
        {
            get { return _isVisibleListViewHierarchyRecents; }
            set { SetProperty(ref _isVisibleListViewHierarchyRecents, value, nameof(IsVisibleListViewHierarchyRecents)); }
        }

        public bool IsVisibleListViewSignalsRecents
        {
            get { return _isVisibleListViewSignalsRecents; }
            set { SetProperty(ref _isVisibleListViewSignalsRecents, value, nameof(IsVisibleListViewSignalsRecents)); }
        }

        public bool IsVisibleLabelListViewEmptyHierarchy
        {
            get { return _isVisibleLabelListViewEmptyHierarchy; }
            set
            {
                SetProperty(ref _isVisibleLabelListViewEmptyHierarchy, value,
                    nameof(IsVisibleLabelListViewEmptyHierarchy));
            }
        }

        public bool IsVisibleLabelListViewEmptySignals
        {
            get { return _isVisibleLabelListViewEmptySignals; }
            set
            {
                SetProperty(ref _isVisibleLabelListViewEmptySignals, value,
                    nameof(IsVisibleLabelListViewEmptySignals));
            }
        }

        public bool IsVisibleInitMessage
        {
            get { return _isVisibleInitMessage; }
            set { SetProperty(ref _isVisibleInitMessage, value, nameof(IsVisibleInitMessage)); }
        }

        /// <summary>
        /// Signal rows with real-time values. Rows are appended in the same order as
        /// SignalsWithoutRealTime, which the polling loop relies on for index matching.
        /// </summary>
        public CustomObservableCollection<SignalWithRealTime> SearchResultsSignals
        {
            get { return _searchResultsSignals; }
            set { SetProperty(ref _searchResultsSignals, value, nameof(SearchResultsSignals)); }
        }

        /// <summary>
        /// Raw signals of every page loaded so far. EndGetSignals bases list visibility on this
        /// list, and RechargeSignals requests values in batches from it.
        /// </summary>
        public List<Signal> SignalsWithoutRealTime
        {
            get { return _signalsWithoutRealTime; }
            set { SetProperty(ref _signalsWithoutRealTime, value, nameof(SignalsWithoutRealTime)); }
        }

        public bool IsVisibleListViewSignals
        {
            get { return _isVisibleListViewSignals; }
            set { SetProperty(ref _isVisibleListViewSignals, value, nameof(IsVisibleListViewSignals)); }
        }

        public bool IsVisibleLoadMoreButtonHierarchy
        {
            get { return _isVisibleLoadMoreButtonHierarchy; }
            set
            {
                SetProperty(ref _isVisibleLoadMoreButtonHierarchy, value,
                    nameof(IsVisibleLoadMoreButtonHierarchy));
            }
        }


        public bool IsRunningActivityHierarchy
        {
            get { return _isRunningActivityHierarchy; }
            set { SetProperty(ref _isRunningActivityHierarchy, value, nameof(IsRunningActivityHierarchy)); }
        }

        public bool IsRunningActivitySignals
        {
            get { return _isRunningActivitySignals; }
            set { SetProperty(ref _isRunningActivitySignals, value, nameof(IsRunningActivitySignals)); }
        }

        public bool IsVisibleInitLabels
        {
            get { return _isVisibleInitLabels; }
            set { SetProperty(ref _isVisibleInitLabels, value, nameof(IsVisibleInitLabels)); }
        }

        /// <summary>
        /// Toolbar icon name, switched between "ic_play" and "ic_pause" by the polling toggle.
        /// </summary>
        public string ToolBarRechargingIcon
        {
            get { return _toolBarRechargingIcon; }
            set
            {
                SetProperty(ref _toolBarRechargingIcon, value, nameof(ToolBarRechargingIcon));
            }
        }        

        private List<Signal> _signalsWithoutRealTime;
        private CustomObservableCollection<SignalWithRealTime> _searchResultsSignals;
        private bool _isVisibleListViewSignals;
        private string _toolBarRechargingIcon;
        /// <summary>
        /// Public static backing fields, so the recents lists are shared by all instances.
        /// </summary>
        public static List<Recent> _searchResultsHierarchyRecents;
        public static List<Recent> _searchResultsSignalsRecents;
        private ISignalsApi _signalsApi;
        private IAppSettings _appSettings;
        /// <summary>
        /// One debounce timer for all instances; each qualifying text change disposes it and
        /// creates a new one.
        /// </summary>
        private static Helpers.Timer timer;
        /// <summary>
        /// Whether GetSignalsLoadMore may fetch another page; SignalsSearch sets it after each
        /// page.
        /// </summary>
        bool loadMore;
        /// <summary>
        /// Set by SignalsSearch from the server version checks and reused by RechargeSignals for
        /// every polling request.
        /// </summary>
        private bool isVersion23;

        #endregion

        #region Constructor and methods

        /// <summary>
        /// Default constructor: searches both hierarchy and signals.
        /// </summary>
        public SearchVM() : this(false)
        {
        }

        public SearchVM(bool justSearchSignals)
        {
            enteringFirstTime = true;
            this.justSearchSignals = justSearchSignals;
            // Polling starts off, both in the icon and in the shared flag of SignalsVM.
            ToolBarRechargingIcon = "ic_play";
            SignalsVM.rechargingModeOn = false;
            RechargeRealTimeCommand = new Command(RechargeRealTime);
            AddToSiriCommand = new Command(AddToSiriButton);
            lastElementRemoveRecents.isRemoveRecentsItem = true;
            _appSettings = new AppSettings();
            // SELLANOR API Construction
            _signalsApi = RestService.For<ISignalsApi>(ApiHelper.GetUrlApi(_appSettings.Server,
                _appSettings.Port,
                _appSettings.ApiPath));
            // Managers
            _hierarchyManager = new HierarchyManager();
            _signalManager = new SignalManager();
            _realTimeManager = new RealTimeManager();

            // Search results
            SearchResultsSignals = new CustomObservableCollection<SignalWithRealTime>();
            SignalsWithoutRealTime = new List<Signal>();
            _selectedSearchResultHierarchy = new Hierarchy();
            _selectedSearchResultSignals = new Signal();
            _searchResultsHierarchyRecents = new List<Recent>();
            _searchResultsSignalsRecents = new List<Recent>();
            // Goes through the setter's empty branch; the recents are then loaded again below
            // after the selection list exists.
            SearchText = "";

            // The selection list is created once and emptied by later instances.
            if (SignalsSelected == null)
            {
                SignalsSelected = new List<Signal>();
            }
            else
                SignalsSelected.Clear();
            SignalWithRealTime.SignalsSelectedCount = SignalsSelected.Count;

            ChartCommand = new Command(ChartButton);
            AlarmCommand = new Command(AlarmButton);
            IsVisibleListViewHierarchy = false;
            IsVisibleListViewSignals = false;
            IsVisibleInitLabels = false;
            SearchResultsHierarchyRecents = XMLHelper.LoadElementsSearchRecentsXML<Recent>();
            SearchResultsSignalsRecents = XMLHelper.LoadElementsSearchRecentsXML<Recent>();
            if (SearchResultsHierarchyRecents.Count > 0 || SearchResultsSignalsRecents.Count > 0)
            {
                SearchResultsHierarchyRecents.Add(lastElementRemoveRecents);
                SearchResultsSignalsRecents.Add(lastElementRemoveRecents);
            }
            IsVisibleListViewHierarchyRecents = SearchResultsHierarchyRecents.Count > 0 ? true : false;
            IsVisibleListViewSignalsRecents = SearchResultsSignalsRecents.Count > 0 ? true : false;
            IsVisibleInitMessage = IsVisibleListViewHierarchyRecents ? false : true;
            IsVisibleLabelListViewEmptySignals = false;
            IsVisibleLabelListViewEmptyHierarchy = false;
            LoadMoreSignalsCommand = new Command(GetSignalsLoadMore);
            RemoveRecentsCommand = new Command(RemoveRecentsAction);
            SearchCommand = new Command(Search);
            loadMore = true;


            // Started without waiting, so the constructor does not block on it.
            Task.Run(() => SignalManager.InitializeStates());

            // Each new SearchVM takes the subscription over (subscriber: the static locker), as
            // MessagingCenter drops a subscription whose handler's instance is collected; the
            // handler reads this instance's SearchText, while the selection list it edits is
            // static and shared.
            MessagingCenter.Unsubscribe<SignalWithRealTime, Signal>(locker, AppResources.SignalsMessageSearchScreen);
            {
                // The handler toggles one signal per message. An already selected signal is
                // removed; a signal already used in alarms is refused with a message; otherwise it
                // is added when there is room and it is one of the three analog point types.
                MessagingCenter.Subscribe<SignalWithRealTime, Signal>(locker,
                    AppResources.SignalsMessageSearchScreen,
                    (sender, arg) =>
                    {
                        // Selecting a signal also counts the current text as a recent search, once
                        // per text change.
                        if (!string.IsNullOrEmpty(SearchText) && shouldCountAsRecent)
                        {
                            SaveSearchRecentsAndDonate(SearchText);
                            shouldCountAsRecent = false;
                        }
                        if (SignalsSelected.Exists(s => s.PID == arg.PID))
                        {
                            // Removal uses the first index whose PID matches.
                            SignalsSelected.RemoveAt(SignalsSelected.FindIndex(s => s.PID == arg.PID));
                        }
                        else if (SignalsPreviouslySelectedAlarms != null && SignalsPreviouslySelectedAlarms.Count > 0
                                 && IsOnSignals(SignalsPreviouslySelectedAlarms, arg))
                        {
                            MessageHelper.ShowInformationMessage(
                                string.Format(AppResources.IsOnSignalsPreviouslySelectedAlarms, arg.PID), 1500);
                        }
                        else if (SignalsPreviouslySelectedAlarms != null && SignalsPreviouslySelectedAlarms.Count > 0)
                        {
                            // With earlier alarm signals, the limit covers both lists. For
                            // example, with a maximum of 5, 2 selected and 3 earlier make 5, so a
                            // sixth is refused.
                            if ((SignalsSelected.Count + SignalsPreviouslySelectedAlarms.Count) >=
                                SignalsVM.MAXIMUM_SIGNALS)
                            {
                                MessageHelper.ShowInformationMessage(
                                    string.Format(
                                        AppResources.CannotCreateMoreSignalsWithPreviousAlarms,
                                        SignalsVM.MAXIMUM_SIGNALS),
                                    1500);
                            }
                            else
                            {
                                if (arg.TipoPunto != (int)TipoPunto.Analogical &&
                                    arg.TipoPunto != (int)TipoPunto.AnalogMeasurements &&
                                    arg.TipoPunto != (int)TipoPunto.AnalogSetpoint)
                                {
                                    MessageHelper.ShowInformationMessage(AppResources.OnlyAnalog, 1500);
                                }
                                else
                                {
                                    SignalsSelected.Add(arg);
                                }
                            }

                        }
                        else
                        {
                            // Without earlier alarm signals, only the current selection counts
                            // against SignalsVM.MAXIMUM_SIGNALS.
                            if (SignalsSelected.Count >= SignalsVM.MAXIMUM_SIGNALS)
                            {
                                MessageHelper.ShowInformationMessage(
                                    string.Format(AppResources.CannotSelectMoreSignals, SignalsVM.MAXIMUM_SIGNALS),
                                    1500);
                            }
                            else
                            {
                                if (arg.TipoPunto != (int)TipoPunto.Analogical && arg.TipoPunto != (int)TipoPunto.AnalogMeasurements && arg.TipoPunto != (int)TipoPunto.AnalogSetpoint)
                                {
                                    MessageHelper.ShowInformationMessage(AppResources.OnlyAnalog, 1500);
                                }
                                else
                                {
                                    SignalsSelected.Add(arg);
                                }
                            }
                        }
                        // Runs after every branch, so the shared counter matches the list even
                        // when a selection was refused.
                        SignalWithRealTime.SignalsSelectedCount = SignalsSelected.Count;
                    }, null);
            }

            // A preset text of three or more characters reaches PerformSearch through the setter's
            // timer. For shorter ones, such as "ab", the search is called here without waiting,
            // because the setter does not search them.
            if (!string.IsNullOrEmpty(SearchParameter))
            {
                SearchText = SearchParameter;
                if (SearchText.Length <= 2)
                    PerformSearch("", SearchText);
                SearchParameter = "";
            }
        }
        
        /// <summary>
        /// Starts a fresh search: shows both spinners, hides lists and recents, and resets paging.
        /// The clearing and both searches are queued on the main thread, so the returned task
        /// completes before the results arrive.
        /// </summary>
        public async Task PerformSearch(string oldTextValue, string newTextValueText)
        {
            IsVisibleListViewHierarchyRecents = false;
            IsVisibleListViewSignalsRecents = false;
            IsVisibleInitLabels = true;
            // These two flags also mark the search as current; each search checks them after its
            // network call and drops results if they were cleared.
            IsRunningActivityHierarchy = true;
            IsRunningActivitySignals = true;
            IsVisibleListViewHierarchy = false;
            IsVisibleListViewSignals = false;
            IsVisibleLabelListViewEmptyHierarchy = false;
            IsVisibleLabelListViewEmptySignals = false;
            IsVisibleInitMessage = false;
            _contPage = 0;
            Device.BeginInvokeOnMainThread(async () =>
            {
                SearchResultsSignals.Clear();
                SignalsWithoutRealTime.Clear();
                // A new search also drops the selection, since the selected rows are no longer in
                // the list.
                SignalsSelected.Clear();
                SignalWithRealTime.SignalsSelectedCount = 0;

                // Hierarchy and signals run together; neither waits for the other before updating
                // its part of the screen.
                await Task.WhenAll(HierarchySearch(oldTextValue, newTextValueText), SignalsSearch(oldTextValue, newTextValueText, true));
            });
        }

        /// <summary>
        /// Backs LoadMoreSignalsCommand: fetches the next page of 20 signals for the current text
        /// and appends it to the existing results. Nothing happens once the last page was loaded.
        /// </summary>
        public async void GetSignalsLoadMore()
        {
            try
            {
                if (loadMore)
                {
                    _contPage++;
                    IsRunningActivitySignals = true;
                    await Task.Run(() => SignalsSearch("", SearchText, false));
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        private async Task HierarchySearch(string oldTextValue, string newTextValueText)
        {
            if (!justSearchSignals)
            {
                // With no previous text, the current hierarchy results are kept so that a later
                // search with empty new text can restore them.
                if (string.IsNullOrEmpty(oldTextValue))
                {
                    _originalItemsSourceHierarchy = SearchResultsHierarchy;
                }
                else
                {
                    if (string.IsNullOrEmpty(newTextValueText))
                    {
                        SearchResultsHierarchy = _originalItemsSourceHierarchy;
                    }
                }
                // HIERARCHY LIST

                if (!string.IsNullOrEmpty(newTextValueText))
                {
                    // Searches from the hierarchy root for the text; the full result is kept in
                    // _allSearchResultsHierarchy.
                    _allSearchResultsHierarchy =
                        await _hierarchyManager.GetHierarchy(HierarchyVM._nodoRoot, newTextValueText);
                    // Drops the result when the spinner was cleared or the user typed on, so a
                    // slow old query cannot overwrite a newer one.
                    if (!IsRunningActivityHierarchy || !newTextValueText.Equals(SearchText))
                        return;
                    if (_allSearchResultsHierarchy != null && _allSearchResultsHierarchy.Count > 0)
                    {
                        // Only the first _numRegHierarchy matches are shown.
                        SearchResultsHierarchy =
                            _allSearchResultsHierarchy.Take(_numRegHierarchy).ToList();
                    }
                    else
                        SearchResultsHierarchy = new List<Hierarchy>();
                }

                IsVisibleListViewHierarchy = SearchResultsHierarchy != null && SearchResultsHierarchy.Count > 0;
                IsVisibleLabelListViewEmptyHierarchy = !IsVisibleListViewHierarchy;
                // The load-more button shows only when there are more matches than the rows shown;
                // for example, 6 matches with 5 shown.
                IsVisibleLoadMoreButtonHierarchy = _allSearchResultsHierarchy != null && _allSearchResultsHierarchy.Count > _numRegHierarchy;
                IsVisibleInitMessage = false;
                IsRunningActivityHierarchy = false;
            }
        }
        /// <summary>
        /// Loads page _contPage of up to 20 signals matching the text, fetches their real-time
        /// values, and appends both to the result lists. Every path that reaches the request ends
        /// in EndGetSignals.
        /// </summary>
        private async Task SignalsSearch(string oldTextValue, string newTextValueText, bool isFirstCharge)
        {
            try
            {
                // The offline state is checked again before every page, and offline results turn
                // off further paging.
                OfflineMode = await ConnectionManager.OffLineModeAsync();
                NetworkStatusOffline = OfflineMode;

                var _numReg = 20;
                loadingMoreSignals = true;

                if (!string.IsNullOrEmpty(newTextValueText))
                {
                    SignalWithRealTime.SignalsSelectedCount = SignalsSelected.Count;

                    var _nodeId = -1;
                    var _pagedSignals = await _signalManager.GetPagedSignals(_nodeId, _contPage, _numReg, newTextValueText);
                    // Same staleness check as the hierarchy search: results for a text that is no
                    // longer current are dropped.
                    if (!IsRunningActivitySignals || !newTextValueText.Equals(SearchText))
                        return;
                    if (_pagedSignals != null && _pagedSignals.Puntos.Count > 0)
                    {
                        if (!OfflineMode)
                        {
                            // Version 2.3 is checked first and 2.1 only if that fails; offline,
                            // the flag is false without asking the server.
                            isVersion23 = await VersionManager.IsVersion23();
                            if (!isVersion23)
                                isVersion23 = await VersionManager.IsVersion21();
                        }
                        else
                        {
                            isVersion23 = false;
                        }
                        // Adding signals to local list
                        SignalsWithoutRealTime.AddRange(_pagedSignals.Puntos);
                        //Getting real time for signals

                        var localAllSignalsWithRealTime = new CustomObservableCollection<SignalWithRealTime>(SearchResultsSignals);

                        // Only the new page is sent for real-time values, not the rows already
                        // shown.
                        RealTimeRes _newSignalsWithRealTime = await _realTimeManager.ChargeRealTime(_pagedSignals.Puntos, OfflineMode, isVersion23);

                        if (_newSignalsWithRealTime != null && _newSignalsWithRealTime.signalsWithRealTime != null)
                        {
                            lock (locker)
                            {
                                // The append and the paging decision run later on the main thread,
                                // where the bound collection lives.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    _searchResultsSignals.AddRange(_newSignalsWithRealTime.signalsWithRealTime);
                                    signalFilter = newTextValueText;
                                    if (OfflineMode)
                                    {
                                        loadMore = false;
                                    }
                                    else if (_pagedSignals.TotalPuntos <= _searchResultsSignals.Count)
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
                            // No real-time result also ends paging, although the raw signals were
                            // already added and the list will show.
                            loadMore = false;
                            EndGetSignals();
                        }
                    }
                    else
                    {
                        loadMore = false;
                        EndGetSignals();
                    }
                }
            }
            catch (ApiException ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.GenericError, 1000);
                EndGetSignals();
            }
            catch (WebException ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.ConnectionError, 1000);
                EndGetSignals();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                EndGetSignals();
            }
        }

        /// <summary>
        /// Ends a signals load: the list shows when any raw signal was loaded, otherwise the empty
        /// label shows, and spinner and loading flag are cleared.
        /// </summary>
        private void EndGetSignals()
        {
            IsVisibleListViewSignals = SignalsWithoutRealTime != null && SignalsWithoutRealTime.Count > 0;
            IsVisibleLabelListViewEmptySignals = !IsVisibleListViewSignals;
            IsVisibleInitMessage = false;
            IsRunningActivitySignals = false;
            loadingMoreSignals = false;
        }

        /*********
         * PAGE MANAGEMENT EVENTS
         *********/
        public override Task OnAppearing()
        {
            // Coming back from the alarms screen, the selection saved by AlarmButton is restored
            // as deep copies, and the saved list is emptied.
            if (comesFromAlarmsToMenuSearch && !comesFromAlarmsToSearchOfFilterAlarms)
            {
                if (SignalsSearchVM.SignalsSelectedAux != null && SignalsSearchVM.SignalsSelectedAux.Count > 0)
                {
                    SignalsSelected.Clear();
                    for (int i = 0; i < SignalsSearchVM.SignalsSelectedAux.Count; i++)
                    {
                        SignalsSelected.Add(Signal.DeepCopySignal(SignalsSearchVM.SignalsSelectedAux[i]));
                    }
                    SignalWithRealTime.SignalsSelectedCount = SignalsSearchVM.SignalsSelectedAux.Count;
                    SignalsSearchVM.SignalsSelectedAux.Clear();
                }
                comesFromAlarmsToMenuSearch = false;
            }
            // Offline state is refreshed in the background; this method does not wait for it.
            Task.Run(async () =>
            {
                OfflineMode = await ConnectionManager.OffLineModeAsync();
                NetworkStatusOffline = OfflineMode;
            });
            if (!enteringFirstTime)
            {
                // On later appearances, polling restarts if it was running when the screen was
                // left; the loop is started without waiting.
                if (SignalsVM.rechargingModeOnWhenEntersScreen)
                {
                    SignalsVM.rechargingModeOn = true;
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
            // Remembers whether polling was on, then stops the loop, which checks this flag each
            // round.
            SignalsVM.rechargingModeOnWhenEntersScreen = SignalsVM.rechargingModeOn;
            SignalsVM.rechargingModeOn = false;
            return base.OnDisappearing();
        }

        /// <summary>
        /// Opens the alarms screen filtered to the selected signals. The server must pass the
        /// version checks first, and at least one signal must be selected.
        /// </summary>
        private async void AlarmButton()
        {
            // If any of the three version checks returns true, a server update message is shown
            // instead of navigating.
            bool needsUpdate = await VersionManager.IsVersion25();
            if (!needsUpdate)
                needsUpdate = await VersionManager.IsVersion23();
            if (!needsUpdate)
                needsUpdate = await VersionManager.IsVersion21();
            if (needsUpdate)
            {
                MessageHelper.ShowInformationMessage(AppResources.ServerUpdateRequired, 2000);
            }
            else if (SignalsSelected != null && SignalsSelected.Count > 0)
            {
                // Deep copies are saved so that OnAppearing can restore the selection after
                // alarms, unaffected by changes made there.
                SignalsSearchVM.SignalsSelectedAux = new List<Signal>(SignalsSelected.Count);
                for (int i = 0; i < SignalsSelected.Count; i++)
                {
                    SignalsSearchVM.SignalsSelectedAux.Add(Signal.DeepCopySignal(SignalsSelected[i]));
                }
                comesFromAlarmsToMenuSearch = true;

                AlarmFilter f = SignalsVM.GetOnTheFlyFilter(SignalsSelected);
                await Navigator.PushAsyncWithParameter<AlarmsVM>(f, null);
            }
            else
            {
                MessageHelper.ShowInformationMessage(AppResources.SelectAnySignal, 2000);
            }
        }

        /// <summary>
        /// Opens the chart screen with deep copies of the selected signals; it needs a connection
        /// and at least one selected signal.
        /// </summary>
        private async void ChartButton()
        {
            OfflineMode = await ConnectionManager.OffLineModeAsync();
            NetworkStatusOffline = OfflineMode;
            if (OfflineMode)
            {
                MessageHelper.ShowInformationMessage(AppResources.OfflineMessageGraphUse, 1500);
            }
            else if (SignalsSelected.Count == 0)
            {
                MessageHelper.ShowInformationMessage(AppResources.SelectAnySignal, 1500);
            }
            else
            {
                try
                {
                    var signalListCopy = new List<Signal>(SignalsSelected);
                    for (int i = 0; i < SignalsSelected.Count; i++)
                    {
                        // Point types are written to GraphsVM.pointType at the same index as the
                        // signal in the copied list.
                        GraphsVM.pointType[i] = (TipoPunto)SignalsSelected[i].TipoPunto;
                        signalListCopy[i] = Signal.DeepCopySignal(SignalsSelected[i]);
                    }
                    SignalWithRealTime.SignalsSelectedCount = SignalsSelected.Count;

                    await Navigator.PushAsyncWithParameter<GraphsVM>(signalListCopy, null);
                }
                catch (Exception e)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                }
            }
        }

        /// <summary>
        /// Clears both recents lists and their XML store. The lists are cleared in place without
        /// notification, so the visibility flags are what hide them.
        /// </summary>
        public void RemoveRecentsAction()
        {
            if (SearchResultsHierarchyRecents != null && SearchResultsHierarchyRecents.Count > 0)
            {
                SearchResultsHierarchyRecents.Clear();
                SearchResultsSignalsRecents.Clear();
                XMLHelper.RemoveElementsSearchRecentsXML();
                IsVisibleListViewHierarchyRecents = false;
                IsVisibleListViewSignalsRecents = false;
                IsVisibleInitMessage = true;
            }
        }

        /// <summary>
        /// Backs RechargeRealTimeCommand; the async void wrapper lets the command start the
        /// task-returning toggle.
        /// </summary>
        private async void RechargeRealTime()
        {
            await RechargeRealTimeButton();
        }

        private async Task RechargeRealTimeButton()
        {
            try
            {
                // The toggle works only when no signal page is loading and there are results to
                // refresh.
                if (!IsRunningActivitySignals && SearchResultsSignals != null && SearchResultsSignals.Count > 0)
                {
                    if (SignalsVM.rechargingModeOn)
                    {
                        SignalsVM.rechargingModeOn = false;
                        ToolBarRechargingIcon = "ic_play";
                    }
                    else
                    {
                        SignalsVM.rechargingModeOn = true;
                        ToolBarRechargingIcon = "ic_pause";
                        // Awaited, so this call stays pending for as long as the loop runs.
                        await RechargeSignals();
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        private async Task RechargeSignals()
        {
            try
            {
                // Polling loop that runs until rechargingModeOn is cleared, by the toggle or
                // OnDisappearing, or a newer loop starts. It skips refreshing while offline, while empty, or while a page
                // is loading, so SearchResultsSignals stays index-aligned with
                // SignalsWithoutRealTime.
                int generation = ++_rechargeGeneration;
                while (SignalsVM.rechargingModeOn && generation == _rechargeGeneration)
                {
                    OfflineMode = await ConnectionManager.OffLineModeAsync();
                    NetworkStatusOffline = OfflineMode;
                    if (!OfflineMode && SearchResultsSignals.Count > 0 && !loadingMoreSignals)
                    {
                        // Values are requested in batches of SignalsVM._numReg. For example, if it
                        // is 20, 45 signals give Math.Ceiling(2.25) = 3 batches: 0–19, 20–39 and
                        // 40–44.
                        int numberOfLoops = (int)Math.Ceiling((double)SignalsWithoutRealTime.Count / SignalsVM._numReg);
                        for (int i = 0; i < numberOfLoops; i++)
                        {
                            var _newSignalsWithRealTime = await _realTimeManager.ChargeRealTime(SignalsWithoutRealTime.TakeSkip(SignalsVM._numReg, i * SignalsVM._numReg), OfflineMode, isVersion23);
                            if (_newSignalsWithRealTime != null
                            && _newSignalsWithRealTime.signalsWithRealTime != null
                            && _newSignalsWithRealTime.signalsWithRealTime.Count > 0)
                            {
                                for (int j = 0; j < _newSignalsWithRealTime.signalsWithRealTime.Count; j++)
                                {
                                    // Batch i is written from position i * _numReg, so the j-th
                                    // value of batch 2 goes to row 40 + j; only the value is
                                    // changed, not the row.
                                    SearchResultsSignals[i * SignalsVM._numReg + j].realTimeValue = _newSignalsWithRealTime.signalsWithRealTime[j].realTimeValue;
                                }
                            }
                        }
                        // Selected rows get the main color again after each refresh.
                        if (SignalsSelected.Count > 0)
                        {
                            foreach (var signal in SearchResultsSignals)
                            {
                                if (SignalsSelected.Exists(s => s.PID == signal.signal.PID)
                                )
                                {
                                    signal.SelectionColor = SMFramework.Styles.Colors.MainColor;
                                }
                            }
                        }
                    }
                    // Waits the configured number of seconds plus 100 ms; for example, 5 seconds
                    // gives 5100 ms between rounds.
                    await Task.Delay(_appSettings.RechargingSecondsRealTime * 1000 + 100);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Linear search by PID in the shown rows; returns -1 when no row matches.
        /// </summary>
        private int IndexOfSignal(Signal signal)
        {
            for (int i = 0; i < SearchResultsSignals.Count; i++)
            {
                if (signal.PID.Equals(SearchResultsSignals[i].signal.PID))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Offers the current search text as a Siri shortcut. It needs platform support and
        /// non-empty text, and shows a message otherwise.
        /// </summary>
        private async void AddToSiriButton()
        {
            if (!DependencyService.Get<IPlatformFeatures>().IsCompatibleWithSiriShortcuts())
            {
                MessageHelper.ShowInformationMessage(AppResources.iOS12UpdateRequired, 2000);
            }
            else if (!string.IsNullOrEmpty(SearchText))
            {
                await SiriHelper.AddToSiriSearchInteractionAsync(SearchText);
            }
            else
            {
                MessageHelper.ShowInformationMessage(AppResources.SiriSearchMessageWithoutText, 2000);
            }
        }

        /// <summary>
        /// Returns true if any earlier alarm signal has the same PID; a null or empty collection
        /// gives false. The loop checks every item even after a match.
        /// </summary>
        public static bool IsOnSignals(CustomObservableCollection<SignalWithRealTime> signalsPreviouslySelectedAlarms,
            Signal signal)
        {
            var isAnyCoincidence = false;
            if (signalsPreviouslySelectedAlarms != null && signalsPreviouslySelectedAlarms.Count > 0)
            {
                for (int i = 0; i < signalsPreviouslySelectedAlarms.Count; i++)
                {
                    if (signalsPreviouslySelectedAlarms[i].signal.PID.Equals(signal.PID))
                    {
                        isAnyCoincidence = true;
                    }
                }
            }
            return isAnyCoincidence;
        }
        #endregion
    }
}
