/*
 * Builds a notifications page around a Syncfusion SfListView bound to a NotificationsVM. The page
 * stacks a date-filter header, an empty-state view, the list and an activity indicator. Swipes are
 * handled in three steps: SwipeStarted clears the item index, Swiping records the index, picks a
 * pending action from direction, offset and notification status, and restyles the row, and
 * SwipeEnded runs that action (open details, mark read, or recognize). Scrolling to the end of a
 * list whose length is a whole number of pages asks the view model for more rows through a timer.
 * The filter page's accept event and the delete-filter button both change the view model's date
 * range and refresh it.
 */
using BelroFen.Views;
using System;
using System.Linq;
using BelroFen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.GridCommon.ScrollAxis;
using System.Reflection;
using Syncfusion.ListView.XForms;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;
using BelroFen.Controls;
using BelroFen.Services.Settings;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.ViewModels;
using BelroFen.Resources;
using SMFramework.Styles;

using BelroFen.Platform;
using System.Threading;


namespace BelroFen.Views
{
    public class NotificationsView : SellaNorBaseContentPage
    {
        /// <summary>
        /// Created in GetLayout, which the constructor calls, so the appearing and disappearing
        /// handlers still check for null before touching it.
        /// </summary>
        SfListView _notifications;
        public event EventHandler RefreshNotif;

        ScrollAxisBase scrollRows;
        /// <summary>
        /// Latch that allows only one load-more request each time the list reaches its end;
        /// ScrollRows_Changed clears it whenever the last visible line moves away from the end.
        /// </summary>
        public bool isFooterLoaded = false;
        VisualContainer visualContainer;
        /// <summary>
        /// Static, so one pending timer is shared by every instance of this page;
        /// ScrollRows_Changed disposes the old one before creating a new one.
        /// </summary>
        static Helpers.Timer timer = null;
        Image buttonDeleteFilter;
        Label labelStartDate, labelEndDate;
        /// <summary>
        /// Written on every Swiping event and read once in SwipeEnded, so the action that runs is
        /// the one chosen at the last reported offset.
        /// </summary>
        ActionOnSwipeEndingEnum _actionOnSwipeEnding;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ClearValue returns SelectedItem to its default, so the page neither shows nor comes
            // back to a row that was still selected.
            if (_notifications != null)
            {
                _notifications.ClearValue(SfListView.SelectedItemProperty);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_notifications != null)
            {
                _notifications.ClearValue(SfListView.SelectedItemProperty);
            }
        }

        /// <summary>
        /// Row under the current swipe: SwipeStarted sets it to -1 and Swiping sets it to the real
        /// index. Details and ReadRecognizeNotification index Notifications with it, and any
        /// exception from that is caught and logged.
        /// </summary>
        int itemIndex = -1;
        /// <summary>
        /// Range choice handed to FilterDatesView and read back from its accept event, so the
        /// filter page reopens on the last accepted range; -1 until a filter is accepted.
        /// </summary>
        int selectedIndexRange = -1;

        public NotificationsView()
        {
            IAppSettings _settings = new AppSettings();

            // On iOS the toolbar text is empty so only the icon shows; other platforms show the
            // localized label.
            ToolbarItem realTimeToolbarItem = new ToolbarItem()
            {
                Icon = new FileImageSource() { File = "ic_play" },
                Text = (Device.RuntimePlatform != Device.iOS) ? AppResources.RechargeRealTime : "",
            };

            // Icon and command are bound to the binding context, so the icon set above is replaced
            // once the view model supplies ToolBarRechargingIcon.
            realTimeToolbarItem.SetBinding(MenuItem.IconProperty, "ToolBarRechargingIcon");
            realTimeToolbarItem.SetBinding(MenuItem.CommandProperty, "UpdateRealTimeCommand");
            ToolbarItems.Add(realTimeToolbarItem);

            ToolbarItems.Add(new ToolbarItem((Device.RuntimePlatform != Device.iOS) ? AppResources.Filter : "", "ic_filter_white_24dp", FilterButton, ToolbarItemOrder.Default, 0));

            Content = GetLayout();

            // With this handler subscribed, RefreshNotif is not null when
            // ReadRecognizeNotification passes it to the notification manager.
            this.RefreshNotif += Not_RefreshNotif;
        }

        /// <summary>
        /// Does nothing unless the binding context is a NotificationsVM that is not busy. It opens
        /// the filter page with the current range, the current time from DatesHelper (which
        /// receives the offline flag) and the last range choice, and subscribes to AcceptClicked
        /// before pushing the page.
        /// </summary>
        private async void FilterButton()
        {
            NotificationsVM vm = this.BindingContext as NotificationsVM;
            if (vm != null && !vm.IsRunningActivity)
            {
                DateTime selectedStartDate = vm.StartDate;
                DateTime selectedEndDate = vm.EndDate;

                FilterDatesView fdv = new FilterDatesView(selectedStartDate, selectedEndDate, await DatesHelper.GetDateTimeNowAsync(vm.NetworkStatusOffline), selectedIndexRange);
                fdv.AcceptClicked += Fdv_AcceptClicked;
                await Navigation.PushAsync(fdv);
            }
        }

        /// <summary>
        /// Builds the whole view tree and fills the fields that the handlers use later
        /// (_notifications, scrollRows, buttonDeleteFilter and the two date labels), so it must run
        /// before any of those handlers.
        /// </summary>
        View GetLayout()
        {
            IAppSettings _appSettings = new AppSettings();
            DataTemplate notifications = new DataTemplate(typeof(NotificationCellView));


            _notifications = new SfListView()
            {
                ItemTemplate = notifications,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            _notifications.SetBinding(SfListView.ItemsSourceProperty, "Notifications");

            // Height auto-fit lets each row size itself to its content instead of using a fixed
            // row height.
            _notifications.AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.Height;
            _notifications.BackgroundColor = Color.White;
            // A transparent selection background means a selected row looks the same as any other
            // row.
            _notifications.SelectionBackgroundColor = Color.Transparent;
            _notifications.LeftSwipeTemplate = new DataTemplate(() => new NotificationsCellSwipeView());
            _notifications.RightSwipeTemplate = new DataTemplate(() => new DetailsCellSwipeView());
            _notifications.AllowSwiping = true;
            _notifications.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;

            // The threshold of 70 matches the first offset band in _notifications_Swiping.
            // Right-swipe offsets from 70 to 239 choose read or recognize by status, and 240 and
            // above choose recognize.
            _notifications.SwipeOffset = 360;
            _notifications.SwipeThreshold = 70;
            _notifications.SwipeStarted += _notifications_SwipeStarted;
            _notifications.SwipeEnded += _notifications_SwipeEnded;
            _notifications.Swiping += _notifications_Swiping;

            // Reflection looks up the list's VisualContainer and then its ScrollRows axis by
            // property name. First throws InvalidOperationException if no property has that name,
            // so layout construction fails at this point.
            visualContainer = _notifications.GetType().GetRuntimeProperties().First(p => p.Name == "VisualContainer").GetValue(_notifications) as VisualContainer;
            scrollRows = visualContainer.GetType().GetRuntimeProperties().First(p => p.Name == "ScrollRows").GetValue(visualContainer) as ScrollAxisBase;
            scrollRows.Changed += ScrollRows_Changed;
            buttonDeleteFilter = new Image()
            {
                Margin = new Thickness(5, 0, 0, 0),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromResource("BelroFen.Resources.Images.ic_close_black_24dp.png")
            };

            // The delete-filter icon stays hidden until a date range other than the defaults is
            // accepted.
            buttonDeleteFilter.IsVisible = false;
            buttonDeleteFilter.AttachTapHandler(1, ButtonDeleteFilterClick);


			Label labelFrom = new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Text = AppResources.From, TextColor = Colors.Grey4c, StyleId = _appSettings.StyleIdLight};
			labelStartDate = new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.Grey4c, StyleId = _appSettings.StyleIdBold, FontAttributes = FontAttributes.Bold };
			StackLayout startStack = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { labelFrom, labelStartDate } };

			Label LabelTo = new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Text = AppResources.To, TextColor = Colors.Grey4c, StyleId = _appSettings.StyleIdLight };
			labelEndDate = new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.Grey4c, StyleId = _appSettings.StyleIdBold, FontAttributes = FontAttributes.Bold };
			StackLayout endStack = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { LabelTo, labelEndDate } };
			StackLayout dates = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { startStack, endStack } };


            StackLayout datesFilterStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { buttonDeleteFilter, dates }
            };

            StackLayout datesFilterMainStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { datesFilterStack }
            };

			// The labels get their text from the formatted date properties, and both filter
			// handlers also write dd/MM/yyyy text into them directly.
			labelStartDate.SetBinding(Label.TextProperty, "StartDateFormatted");
			labelEndDate.SetBinding(Label.TextProperty, "EndDateFormatted");


            // Empty-state layout, shown through the IsVisibleLabelListViewEmpty property.
            StackLayout noDataStaclkLayout = HelperControls.GetNoDataStackLayout(_appSettings, "notificacion", AppResources.NoDataFoundNotifications, (int)TextAlignment.Start);

            noDataStaclkLayout.SetBinding(IsVisibleProperty, "IsVisibleLabelListViewEmpty");

            Gradient_Stack mainStack = new Gradient_Stack();

            StackLayout listStackWrapper = new StackLayout()
            {
                Padding = new Thickness(3, 0, 3, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { _notifications }
            };
            // The wrapper and the list are both bound to IsVisibleListView, so hiding the list
            // also takes its padded wrapper out of the layout.
            listStackWrapper.SetBinding(IsVisibleProperty, "IsVisibleListView");

            _notifications.SetBinding(IsVisibleProperty, "IsVisibleListView");

            ActivityIndicator progressBar = new ActivityIndicator { Color = Colors.MainColor };
            // The indicator is running and visible only while the view model reports activity.
            progressBar.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningActivity");
            progressBar.SetBinding(IsVisibleProperty, "IsRunningActivity");

            // Top to bottom: filter row, empty-state message, list, progress indicator.
            StackLayout stacklayoutMain = new StackLayout
            {
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { datesFilterMainStack, noDataStaclkLayout, listStackWrapper, progressBar }
            };

            StackLayout layout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { networkStatusWrapper, mainStack, stacklayoutMain }
            };

            return layout;
        }

        void ScrollRows_Changed(object sender, ScrollChangedEventArgs e)
        {

            int lastItemVisible = scrollRows.LastBodyVisibleLineIndex;

            // A header or footer template counts as an extra line only when it is not sticky.
            int headerCount = (_notifications.HeaderTemplate != null && !_notifications.IsStickyHeader ? 1 : 0);
            int footerCount = (_notifications.FooterTemplate != null && !_notifications.IsStickyFooter ? 1 : 0);
            int totalCount = _notifications.DataSource.DisplayItems.Count + headerCount + footerCount;

            if (totalCount > 0 && lastItemVisible == totalCount - 2 && (totalCount % NotificationsVM._numReg) == 0)
            {
                // Scroll events keep firing at the same position, so the latch stops repeated
                // timers until the position moves away and back.
                if (!isFooterLoaded)
                {
                    isFooterLoaded = true;

                    Helpers.TimerCallback timerCallback = new Helpers.TimerCallback(this.Timer_Elapsed);
                    // Disposing the previous timer before creating a new one leaves at most one
                    // pending load-more callback.
                    if (timer != null)
                        timer.Dispose();

                    timer = new Helpers.Timer(timerCallback, "", 200, 0);
                }
            }
            else
                isFooterLoaded = false;
        }

        /// <summary>
        /// Casts the binding context directly, so it throws if the context is not a NotificationsVM
        /// when the timer fires.
        /// </summary>
        void Timer_Elapsed(object state)
        {
            ((NotificationsVM)this.BindingContext).GetNotificationsLoadMore();
        }

        /// <summary>
        /// Marks the swiped notification as the selected one. If itemIndex is invalid, for example
        /// -1, the exception is logged instead of thrown, and the swipe is reset in either case.
        /// </summary>
        void Details()
        {
            NotificationsVM vm = (NotificationsVM)this.BindingContext;

            try
            {
                Notification nn = vm.Notifications[itemIndex];

                vm.SelectedNotification = nn;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            _notifications.ResetSwipe();
        }

        /// <summary>
        /// Offline, it only resets the swipe. Online, a direct request or a status equal to LEIDO
        /// goes to recognition, a status below LEIDO is marked read, and any higher status without
        /// a direct request changes nothing. Because the calls are awaited, ResetSwipe runs only
        /// after any dialog and manager call finish, so the row stays open until then.
        /// </summary>
        async void ReadRecognizeNotification(bool recognizeDirectly = false)
        {
            NotificationsVM vm = (NotificationsVM)this.BindingContext;

            if (!vm.NetworkStatusOffline)
            {
                try
                {
					Notification n = vm.Notifications[itemIndex];
					// recognizeDirectly comes from a long right swipe, so a notification that is
					// still unread can be recognized without being read first.
					if (recognizeDirectly || n.Status == (int)NotificationType.LEIDO)
                    {
                        IAppSettings _settings = new AppSettings();
                        bool continueRecognize = true;
                        // When the setting asks for it, a confirmation dialog appears first, and
                        // declining skips recognition.
                        if (_settings.ShouldShowNotificationRecognizeMessage)
                        {
                            continueRecognize = await BelroFen.Helpers.MessageHelper.ShowConfirmMessageAsync(AppResources.MessageRecognizeNotificationTitle, AppResources.MessageRecognizeNotificationDesc);
                        }

                        if (continueRecognize)
                            await vm._notificationManager.RecognizeNotification(n, this.RefreshNotif);
                    }
                    else if (n.Status < (int)NotificationType.LEIDO)
                    {
                        await vm._notificationManager.VerifyReadNotification(n, this.RefreshNotif);
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                }
            }

            _notifications.ResetSwipe();
        }

        /// <summary>
        /// Empty body; its only effect is keeping the RefreshNotif event non-null.
        /// </summary>
        void Not_RefreshNotif(object sender, EventArgs e)
        {
        }

        void _notifications_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // Clears the index from an earlier swipe so it cannot be reused if no Swiping event
            // follows.
            itemIndex = -1;
        }

        /// <summary>
        /// Runs on each swipe movement and restyles the row through the notification's properties.
        /// For example, a right swipe at 150 on an unread notification prepares Read, the same
        /// swipe at 260 prepares Recognize, and a left swipe at 50 prepares nothing.
        /// </summary>
        void _notifications_Swiping(object sender, SwipingEventArgs e)
        {
            NotificationsVM vm = (NotificationsVM)this.BindingContext;
            itemIndex = e.ItemIndex;
            Notification n = vm.Notifications[itemIndex];

            if (e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Left)
            {
                // Swipe Left
                if (e.SwipeOffSet >= 70)
                {
                    _actionOnSwipeEnding = ActionOnSwipeEndingEnum.OpenDetails;
                    n.SwipeDetailsVisibility = true;
                    n.SwipeViewBackgroundColor = Color.Gray.Lighter();
                }
                else
                {
                    n.SwipeDetailsVisibility = false;
                    _actionOnSwipeEnding = ActionOnSwipeEndingEnum.DoNothing;
                    n.SwipeViewBackgroundColor = Color.Gray.Lighter().Lighter();
                }
            }
            else if (e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Right)
            {
                // Swipe Right
                if (e.SwipeOffSet >= 70)
                {
                    if (e.SwipeOffSet < 240)
                    {
                        #region Read or Recognize depending of de actual status of notification
                        // In the middle band the action follows the status: below LEIDO means
                        // read, equal to LEIDO means recognize, and above it the row only shows
                        // that it is already recognized.
                        if (n.Status < (int)NotificationType.LEIDO)
                        {
                            // Read
                            n.imageAction = "ic_readAction";
                            n.StatusDescripcionAction = AppResources.NotifStatusReadAction;

                            _actionOnSwipeEnding = ActionOnSwipeEndingEnum.Read;

                            n.SwipeViewBackgroundColor = Color.Gray.Lighter();
                        }
                        else if (n.Status == (int)NotificationType.LEIDO)
                        {
                            // Recognize
                            n.imageAction = "ic_recognize_action";
                            n.StatusDescripcionAction = AppResources.NotifStatusRecognizeAction;

                            _actionOnSwipeEnding = ActionOnSwipeEndingEnum.Recognize;

                            n.SwipeViewBackgroundColor = Color.Gray;
                        }
                        else
                        {
                            n.imageAction = "ic_recognized_action";
                            n.StatusDescripcionAction = AppResources.NotifStatusRecognize;

                            _actionOnSwipeEnding = ActionOnSwipeEndingEnum.DoNothing;

                            n.SwipeViewBackgroundColor = Color.Gray.Lighter();
                        }
                        #endregion
                    }
                    else if (e.SwipeOffSet >= 240)
                    {
                        #region Recognize depending
                        // Past 240, any status below RECONOCIDO prepares Recognize, skipping the
                        // read step.
                        if (n.Status < (int)NotificationType.RECONOCIDO)
                        {
                            // Recognize
                            n.imageAction = "ic_recognize_action";
                            n.StatusDescripcionAction = AppResources.NotifStatusRecognizeAction;

                            _actionOnSwipeEnding = ActionOnSwipeEndingEnum.Recognize;

                            n.SwipeViewBackgroundColor = Color.Gray;
                        }
                        else
                        {
                            n.imageAction = "ic_recognized_action";
                            n.StatusDescripcionAction = AppResources.NotifStatusRecognize;

                            _actionOnSwipeEnding = ActionOnSwipeEndingEnum.DoNothing;

                            n.SwipeViewBackgroundColor = Color.Gray.Lighter();
                        }
                        #endregion
                    }
                }
                else
                {
                    // Below the threshold the action icon and text are cleared and no action is
                    // kept.
                    n.imageAction = "";
                    n.StatusDescripcionAction = "";
                    n.SwipeViewBackgroundColor = Color.Gray.Lighter().Lighter();
                    _actionOnSwipeEnding = ActionOnSwipeEndingEnum.DoNothing;
                }
            }
        }

        /// <summary>
        /// Runs the action chosen during the last Swiping event. The read and recognize calls are
        /// async void and are not awaited here, so this handler returns before they finish.
        /// </summary>
        void _notifications_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            switch (_actionOnSwipeEnding)
            {
                case ActionOnSwipeEndingEnum.OpenDetails:
                    Details();
                    break;
                case ActionOnSwipeEndingEnum.Read:
                    this.ReadRecognizeNotification();
                    break;
                case ActionOnSwipeEndingEnum.Recognize:
                    this.ReadRecognizeNotification(recognizeDirectly: true);
                    break;

                case ActionOnSwipeEndingEnum.DoNothing:
                default:
                    break;
            }

            // Setting the end offset to 0 lets the row settle closed instead of staying open at
            // the swiped distance.
            e.SwipeOffset = 0;
        }


        /// <summary>
        /// Assumes the event args are DateFilterEventArgs. It copies both dates and the range
        /// choice into the page and the view model, refreshes the list, and then shows the
        /// delete-filter icon only if either date differs from the defaults by calendar day.
        /// Accepting the default range therefore keeps the icon hidden.
        /// </summary>
        void Fdv_AcceptClicked(object sender, EventArgs e)
        {
            NotificationsVM vm = this.BindingContext as NotificationsVM;
            if (vm != null)
            {
                vm.StartDate = ((DateFilterEventArgs)e).startDate;
                vm.EndDate = ((DateFilterEventArgs)e).endDate;

                labelStartDate.Text = vm.StartDate.Date.ToString("dd/MM/yyyy");
                labelEndDate.Text = vm.EndDate.Date.ToString("dd/MM/yyyy");

                selectedIndexRange = ((DateFilterEventArgs)e).selectedIndexRange;

                vm.RefreshCommand.Execute(null);

                if (vm.StartDate.Date == vm.defaultInitDate.Date && vm.EndDate.Date == vm.defaultEndDate.Date)
                {
                    buttonDeleteFilter.IsVisible = false;
                }
                else
                {
                    buttonDeleteFilter.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Restores the default dates, rewrites the labels, refreshes the list and hides the icon;
        /// selectedIndexRange keeps its last value.
        /// </summary>
        void ButtonDeleteFilterClick(object arg1, EventArgs arg2)
        {
            NotificationsVM vm = this.BindingContext as NotificationsVM;
            if (vm != null)
            {
                vm.StartDate = vm.defaultInitDate;
                vm.EndDate = vm.defaultEndDate;

                this.labelStartDate.Text = vm.StartDate.ToString("dd/MM/yyyy");
                this.labelEndDate.Text = vm.EndDate.ToString("dd/MM/yyyy");

                vm.RefreshCommand.Execute(null);

                buttonDeleteFilter.IsVisible = false;
            }
        }

        /// <summary>
        /// Goes to the application's main page, and returning true stops the default back
        /// navigation from also popping this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            SMFramework.BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();

            return true;
        }

    }
}
