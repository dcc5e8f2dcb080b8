/*
 * Shows a date-filtered, paged list of notifications and can keep it current by polling. The
 * constructor gets the server time off the UI thread, sets the default range to the configured
 * number of days ending now, and loads the first page through GetNotificationsRefresh. Each page
 * comes from NotificationManager.GetNotifications and is appended on the main thread. The next
 * page is bounded by a time just before the item returned by TakeLast rather than by an offset.
 * While rechargingModeOn is set, RechargeNotificationsAsync asks for updates since LastSyncDate,
 * inserts unseen items at the top and updates the status of known ones. The static flags are
 * shared by all instances, and OnDisappearing and OnAppearing save and resume polling across page
 * visits.
 */
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using SMFramework.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using BelroFen.Services.Settings;
using Refit;

namespace BelroFen.ViewModels
{
    public class NotificationsVM : SellaNorBaseViewModel
    {
        /// <summary>
        /// OnDisappearing copies rechargingModeOn into this flag, and OnAppearing restarts polling
        /// when the flag is true.
        /// </summary>
        public static bool rechargingModeOnWhenEntersScreen = false; //same behavior that with real time button
        private IAppSettings _appSettings = new AppSettings();

        private Notification _selectedNotification;
        private CustomObservableCollection<Notification> _notifications;
        public NotificationManager _notificationManager;
        private bool _isVisibleListView;
        private bool _isVisibleLabelListViewEmpty;
        /// <summary>
        /// Page size per request, shared by all instances; _skip also grows by this step.
        /// </summary>
        public static int _numReg = 30;
        private bool _isRunningActivity;
        public static bool rechargingModeOn = false; //same behavior that with real time button
        /// <summary>
        /// Each start of RechargeNotificationsAsync increments this counter, and an older loop
        /// stops at its next check once its number is no longer the latest.
        /// </summary>
        private static int _rechargeGeneration;
        private string _toolBarRechargingIcon;
        private string _startDateFormatted;
        private string _endDateFormatted;
        /// <summary>
        /// True until the first page has loaded, so that polling resumed on appearing waits for
        /// LastSyncDate.
        /// </summary>
        private bool loadingMoreNotifications = true;
        /// <summary>
        /// True when the range ends today or later; only then does polling insert unseen
        /// notifications at the top of the list.
        /// </summary>
        private bool queringLastNotifications = false;

        private DateTime _start;
        private DateTime _end;
        private DateTime _lastSyncDate;

        public DateTime defaultInitDate;
        public DateTime defaultEndDate;

        /// <summary>
        /// Sum of the page sizes already requested; it only gates the load-more check, as the
        /// server offset passed is always 0.
        /// </summary>
        private int _skip;
        private int _nextRegister;
        /// <summary>
        /// Becomes false once a page comes back empty, which blocks load-more until the next
        /// refresh sets it again.
        /// </summary>
        private bool loadMore;


        /// <summary>
        /// Notification edited on the details page; it is reported to the list when this page
        /// appears again.
        /// </summary>
        Notification itemChanged;

        public ICommand LoadMoreCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand SyncCommand { get; private set; }
        public ICommand UpdateRealTimeCommand { get; private set; }

        public CustomObservableCollection<Notification> Notifications
        {
            get { return _notifications; }
            set { SetProperty(ref _notifications, value); }
        }

        public Notification SelectedNotification
        {
            get { return _selectedNotification; }
            set
            {
                SetProperty(ref _selectedNotification, value);
                // Each selection opens details with a new details view model whose RefreshNotif
                // handler records the changed item.
                if (value != null)
                {
                    NotificationDetailsVM notificationDetailsVM = new NotificationDetailsVM(_appSettings);
                    notificationDetailsVM.RefreshNotif += NotDetViewModel_RefreshNotif;
                    Navigator.PushAsyncWithParameter(_selectedNotification, notificationDetailsVM);
                }
            }
        }

        public void NotDetViewModel_RefreshNotif(object sender, EventArgs e)
        {
            // The sender is the changed notification itself; it is kept until OnAppearing reports
            // it to the collection.
            itemChanged = (Notification)sender;  
        }

       public DateTime StartDate
        {
            get { return _start; }
            set {                 
                SetProperty(ref _start, value);

                //can't do through de xaml because there is a time assigned when selecting it.
                StartDateFormatted = _start.ToString("dd/MM/yyyy");
            }
        }

        public DateTime EndDate
        {
            get { return _end; }
            set {                 
                SetProperty(ref _end, value);
                EndDateFormatted = _end.ToString("dd/MM/yyyy");
            }
        }

        public string StartDateFormatted
        {
            get { return _startDateFormatted; }
            set { SetProperty(ref _startDateFormatted, value); }
        }

        public string EndDateFormatted
        {
            get { return _endDateFormatted; }
            set { SetProperty(ref _endDateFormatted, value); }
        }

        public bool IsVisibleListView
        {
            get { return _isVisibleListView; }
            set { SetProperty(ref _isVisibleListView, value); }
        }

        public bool IsVisibleLabelListViewEmpty
        {
            get { return _isVisibleLabelListViewEmpty; }
            set { SetProperty(ref _isVisibleLabelListViewEmpty, value); }
        }

        public DateTime LastSyncDate
        {
            get { return _lastSyncDate; }
            set { SetProperty(ref _lastSyncDate, value); }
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

        public string ToolBarRechargingIcon
        {
            get
            {
                return _toolBarRechargingIcon;
            }
            set
            {
                SetProperty(ref _toolBarRechargingIcon, value);
            }
        }

        public override Task OnAppearing()
        {
            // Network state is refreshed in the background without waiting, so the steps below run
            // with the earlier value.
            Task.Run(async () =>
            {
                NetworkStatusOffline = await ConnectionManager.OffLineModeAsync();
            });

            if (itemChanged != null)
            {
                Notifications.ReportItemChange(itemChanged);
                itemChanged = null;
            }

            if (rechargingModeOnWhenEntersScreen)
            {
                rechargingModeOn = true;
                // The call is not awaited: the loop keeps running in the background and
                // OnAppearing goes on after the loop's first await.
                RechargeNotificationsAsync();
            }

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            // Leaving the page remembers whether polling was on and makes the running loop exit at
            // its next check.
            rechargingModeOnWhenEntersScreen = rechargingModeOn;
            rechargingModeOn = false;
            return base.OnDisappearing();
        }

        public NotificationsVM()
        {
            Title = AppResources.Notifications;
            // While this is true, UpdateRealTimeButton ignores taps, so polling cannot start
            // before the first load finishes.
            IsRunningActivity = true;
            _notificationManager = new NotificationManager();
            LoadMoreCommand = new Command(GetNotificationsLoadMore);
            RefreshCommand = new Command(GetNotificationsRefresh);
            UpdateRealTimeCommand = new Command(UpdateRealTime);
            Notifications = new CustomObservableCollection<Notification>();
            ToolBarRechargingIcon = "ic_play";
            rechargingModeOn = false;
            // Default range is the last days of the setting ending at the server time, for example
            // 2 days at 10:00 gives the day before yesterday 10:00 to today 10:00.
            Task.Run(async () =>
            {
                bool offLineMode = await ConnectionManager.OffLineModeAsync();
                await DatesHelper.UpdateDateTimeNowServer(offLineMode);

                var now = await DatesHelper.GetDateTimeNowAsync(offLineMode);
                StartDate = now.AddDays(-NotificationManager.notificationDaysAgo);
                EndDate = now;
                                
                defaultInitDate = StartDate;
                defaultEndDate = EndDate;
                loadMore = true;

                // The first load runs only after StartDate and EndDate are set, because
                // GetNotifications reads them for its bounds.
                await GetNotificationsRefresh(offLineMode,now);
            });
        }

        void UpdateLastSyncDate(DateTime? lastSyncDate)
        {
            if (lastSyncDate != null)
                LastSyncDate = lastSyncDate.Value;
        }

        public async void GetNotificationsLoadMore()
        {
            bool offLineMode = await ConnectionManager.OffLineModeAsync();
            NetworkStatusOffline = offLineMode;
            var now = await DatesHelper.GetDateTimeNowAsync(offLineMode);
            await GetNotificationsLoadMore(offLineMode, now);
        }

        public async Task GetNotificationsLoadMore(bool offlineMode,DateTime now)
        { 
            // Another page is requested only when the previous one came back full and the last one
            // was not empty. For example, with 30 per page: 30 items and _skip 0 pass, so _skip
            // becomes 30. If that page brings 12 items, 42 is less than 60 and no further request
            // is made.
            if (Notifications.Count >= _numReg + _skip && loadMore == true)
            {
                _skip += _numReg;

                IsRunningActivity = true;
                try
                {
                    await Task.Run(() =>
                    {
                        // Task.Run unwraps the returned task, so the await lasts until the query
                        // itself ends and the finally block runs after it.
                        return GetNotifications(offlineMode, false,now);
                    });
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
                }
                finally
                {
                    IsRunningActivity = false;
                }
            }

           
            bool offLine = await ConnectionManager.OffLineModeAsync();
            NetworkStatusOffline = offLine;
        }

        async void GetNotificationsRefresh()
        {
            bool offlineMode = await ConnectionManager.OffLineModeAsync();
            NetworkStatusOffline = offlineMode;
            var now = await DatesHelper.GetDateTimeNowAsync(offlineMode);
            await GetNotificationsRefresh(offlineMode,now);
        }

        async Task GetNotificationsRefresh(bool offlineMode,DateTime now)
        {
            IsBusy = true;
            IsRunningActivity = true;
            IsVisibleLabelListViewEmpty = false;
            try
            {
                // A refresh restarts paging from an empty list and zero counters.
                Notifications.Clear();
                _skip = 0;
                _nextRegister = 0;
                // The platform call is posted to the main thread; the count is zeroed after it, as
                // the platform cancels its notification only while the count is above zero.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IPlatformFeatures>().DeleteNotifications();
                    _appSettings.NumberOfPendingNotifs = 0;
                    BaseMenuViewModel.NotificationsMenuOption.NumberOfNotifications = _appSettings.NumberOfPendingNotifs;
                });

                loadMore = true;
                // An end date of today or later is moved to the current time and allows polling to
                // add new items. A past end date keeps the range closed; for example, an end five
                // days ago sets queringLastNotifications to false.
                if (DateTime.Compare(EndDate.Date, now.Date) >= 0)
                {
                    queringLastNotifications = true;
                    EndDate = now;
                }
                else
                {
                    queringLastNotifications = false;
                }

                await Task.Run(async () =>
                {
                    await GetNotifications(offlineMode, true, now);
                });
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
            }
            finally
            {
                IsBusy = false;
                IsRunningActivity = false;
            }
        }

        async Task GetNotifications(bool offlineMode, DateTime now)
        {
            await GetNotifications(offlineMode, false, now);
        }

        async Task GetNotifications(bool offlineMode, bool isRefresh, DateTime now)
        {
            try
            {
                // Set during the query so polling skips its cycles; EndGetNotifications clears it.
                loadingMoreNotifications = true;
                DateTime start = StartDate.Date; // Date Less or More is the same because time is not important
                
                DateTime end;
                TimeSpan OneMiliSeconds;
                // For load-more, the end becomes 1 ms before the timestamp of the item from
                // TakeLast, so the query returns only items older than those already shown. For
                // example, 10:00:00.000 gives an end of 09:59:59.999.
                if (!isRefresh && Notifications.Count > 0)
                {
                    OneMiliSeconds = new TimeSpan(0, 0, 0, 0, 1);
                    end = Notifications.TakeLast().FechaDateTime.Subtract(OneMiliSeconds);
                }
                else
                {
                    // On a refresh, an end of today keeps its time, which the refresh set to now.
                    // A past end is widened to the next midnight so the whole day is included; for
                    // example, 3 March 14:00 becomes 4 March 00:00.
                    if (DateTime.Compare(EndDate.Date, now.Date) >= 0)
                    {
                        end = EndDate;
                    }
                    else
                    {
                        end = EndDate.Date.AddDays(1);
                    }
                }
                
                // The offset is always 0 because the end bound already leaves out the loaded
                // items.
                var pagedNotification = await _notificationManager.GetNotifications(start, end, _numReg, 0, offlineMode);
                List<Notification> _oNotifications = pagedNotification.notifications;
                _nextRegister = pagedNotification.nextRegister;
                if (_oNotifications != null)
                {
                    // Adding the items and calling EndGetNotifications happen in one main-thread
                    // callback, so the visibility flags see the new count.
                    Device.BeginInvokeOnMainThread(() =>
                    {                      
                        if (_oNotifications.Count > 0)
                        {
                            foreach (var notif in _oNotifications)
                            {
                                notif.image = GetStatusIcon(notif.Status);
                            }
                            _notifications.AddRange(_oNotifications);
                            loadMore = true;
                        }
                        else
                        {
                            loadMore = false;
                        }

                        EndGetNotifications(now);
                    });
                }
            }
            catch (ApiException e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e);
                MessageHelper.ShowErrorMessage(AppResources.GenericError, 1000);
                // A failed load-more takes back its _skip step so that the same threshold check
                // can pass on the next try.
                if (!isRefresh) _skip -= _numReg;
                EndGetNotifications(now);
            }
            catch (WebException exc)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(exc);
                MessageHelper.ShowErrorMessage(AppResources.ConnectionError, 1000);
                if (!isRefresh) _skip -= _numReg;
                EndGetNotifications(now);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
                if (!isRefresh) _skip -= _numReg;
                EndGetNotifications(now);
            }
        }

        private void EndGetNotifications(DateTime now)
        {
            // Recording the load time makes the next poll ask only for changes after this load;
            // clearing the flag lets polling resume.
            UpdateLastSyncDate(now);
            loadingMoreNotifications = false;
            IsVisibleListView = (Notifications.Count > 0) ? true : false;
            IsVisibleLabelListViewEmpty = (Notifications.Count > 0) ? false : true;
        }

        private async void UpdateRealTime()
        {
            await UpdateRealTimeButton();
        }

        private async Task UpdateRealTimeButton()
        {
            try
            {
                // Taps are ignored while a load is running.
                if (IsRunningActivity == false)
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
                        // The await lasts as long as the polling loop, which ends when a later tap
                        // clears rechargingModeOn.
                        await RechargeNotificationsAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
            }
        }

        private void UpdateDates()
        {
            if (_notifications != null && _notifications.Count > 0)
            {
                for (int i = 0; i < _notifications.Count; i++)
                {
                    // After each polling cycle, every loaded item's display date is formatted
                    // again from its FechaDateTime.
                    _notifications[i].DateWithFormat = DatesHelper.FormatDate(_notifications[i].FechaDateTime);
                }
            }
        }


        /// <summary>
        /// Polls while rechargingModeOn is true and no newer loop has started, skipping any cycle where the device is offline or
        /// a page load is in progress. Each wait is the configured seconds plus 100 ms, so 5
        /// seconds waits 5100 ms.
        /// </summary>
        private async Task RechargeNotificationsAsync()
        {
            try
            {
                // Taking a new number makes any older loop exit at its next check, for example one
                // still sleeping when OnAppearing starts another, so two loops never keep polling
                // side by side.
                int generation = ++_rechargeGeneration;
                while (rechargingModeOn && generation == _rechargeGeneration)
                {
                    NetworkStatusOffline = await ConnectionManager.OffLineModeAsync();
                    // Offline cycles and cycles during a page load do no work but still wait the
                    // full delay.
                    if (!NetworkStatusOffline && loadingMoreNotifications == false)
                    {
                        // The time is read before the request, so the next poll starts from this
                        // moment and also picks up changes made during the request.
                        var now = await DatesHelper.GetDateTimeNowAsync(NetworkStatusOffline);
                        var apiNotifications = await _notificationManager.GetNotificationUpdates(LastSyncDate);
                        if (apiNotifications != null && apiNotifications.Count > 0)
                        {
                            List<Notification> newNotifications = new List<Notification>();
                            // Walking the updates from last to first and inserting each at index 0
                            // keeps the server's order at the top. For example, updates A, B
                            // insert B and then A, so the list starts A, B.
                            for (int i = apiNotifications.Count - 1; i >= 0; i--)
                            {
                                Notification notif = apiNotifications[i];
                                // Matching uses Identificador with a linear scan of the loaded
                                // items for each update.
                                int index = IndexOfNotification(notif);
                                if (index == -1)
                                {
                                    // Unseen items are dropped when the range ends in the past.
                                    if (queringLastNotifications == true)
                                    {
                                        notif.image = GetStatusIcon(notif.Status);
                                        _notifications.Insert(0, notif);
                                    }
                                }
                                else
                                {
                                    // A known item only gets its status and icon updated; its
                                    // position stays the same.
                                    _notifications[index].Status = notif.Status;
                                    _notifications[index].image = GetStatusIcon(_notifications[index].Status);
                                }
                            }
                        }

                        UpdateLastSyncDate(now);
                        IsVisibleListView = (Notifications.Count > 0) ? true : false;
                        IsVisibleLabelListViewEmpty = (Notifications.Count > 0) ? false : true;
                        UpdateDates();
                    }
                    await Task.Delay(_appSettings.RechargingSecondsRealTime * 1000 + 100);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
            }
        }

        private int IndexOfNotification(Notification notif)
        {
            // Returns the first index whose Identificador matches, or -1 when none does.
            for (int i = 0; i < Notifications.Count; i++)
            {
                if (notif.Identificador == (Notifications[i].Identificador))
                    return i;
            }

            return -1;
        }

        public static ImageSource GetStatusIcon(int status)
        {
            ImageSource icon;
            // Statuses 0 and 1 and any unknown value share one icon; statuses 2 and 3 each have
            // their own.
            switch (status)
            {
                case 0:
                    icon = ImageSource.FromFile("ic_entregado_red_24dp");
                    break;
                case 1:
                    icon = ImageSource.FromFile("ic_entregado_red_24dp");
                    break;
                case 2:
                    icon = ImageSource.FromFile("ic_visto_red_24dp");
                    break;
                case 3:
                    icon = ImageSource.FromFile("ic_reconocido_red_24dp");
                    break;
                default:
                    icon = ImageSource.FromFile("ic_entregado_red_24dp");
                    break;
            }
            return icon;
        }
    }
}
