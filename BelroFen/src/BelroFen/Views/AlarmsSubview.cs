/*
 * Builds the alarm list screen and turns swipe and scroll gestures on its rows into view-model
 * actions. GetLayout creates the list, the empty-state panels and a loading indicator, and keeps
 * them in fields. setViewModel must be called afterwards to bind them all to one AlarmsVM. In the
 * swipeable variant, Swiping records the row index and the pending action, SwipeEnded carries that
 * action out by opening details or acknowledging the alarm, and scroll changes near the end of a
 * full page schedule a request for more alarms. The dashboard variant pages through its bound
 * LoadMoreCommand instead.
 */
using System;
using System.Linq;
using System.Reflection;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using SMFramework.Styles;
using Syncfusion.GridCommon.ScrollAxis;
using Syncfusion.ListView.XForms;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
using Xamarin.Forms;

namespace BelroFen.Views
{
    public class AlarmsSubview
    {
        /// <summary>
        /// Holds either an InfiniteListView or an SfListView, depending on GetLayout's flag;
        /// handlers cast it to SfListView and skip their work when the cast yields null.
        /// </summary>
        View _alarmsList;
        ActivityIndicator activityIndicator;
        StackLayout listWithPadding;
        StackLayout noDataStack;
        StackLayout version23Stack;
        /// <summary>
        /// Row scroll axis read from the SfListView's internal container; it is set only in the
        /// non-dashboard branch of GetLayout.
        /// </summary>
        ScrollAxisBase scrollRows;
        /// <summary>
        /// Latch that stops repeated scroll events at the same near-end position from scheduling
        /// more than one load; it is cleared whenever the position or the row count no longer
        /// matches.
        /// </summary>
        public bool isFooterLoaded = false;
        VisualContainer visualContainer;
        Frame frame;
        /// <summary>
        /// Index into vm.Alarms of the row being swiped; -1 means no row is current.
        /// </summary>
        int itemIndex = -1;

        /// <summary>
        /// Static, so one pending load-more timer is shared by every instance of this class.
        /// </summary>
        static BelroFen.Helpers.Timer timer;

        AlarmsVM vm;
        /// <summary>
        /// Action chosen during Swiping and carried out by SwipeEnded.
        /// </summary>
        ActionOnSwipeEndingEnum _actionOnSwipeEnding;

        /// <summary>
        /// Returns the root layout with its children stacked in this order: optional network
        /// status, gradient (swipe list only), no-data panel, server-update panel, list, activity
        /// indicator. Every visibility binding resolves only once setViewModel assigns the view
        /// model.
        /// </summary>
        public MR.Gestures.StackLayout GetLayout(bool isDashViewer, StackLayout networkStatusWrapper, int heightNoDataStack = 0)
        {
            var _appSettings = new AppSettings();
            if (isDashViewer)
            {
                _alarmsList = new InfiniteListView(true)
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var listView = this._alarmsList as ListView;
                listView.ItemTemplate = new DataTemplate(typeof(AlarmsCellView));
                listView.SetBinding(ListView.ItemsSourceProperty, "Alarms");
                // In this variant, paging is driven by the bound LoadMoreCommand rather than by
                // ScrollRows_Changed.
                listView.SetBinding(InfiniteListView.LoadMoreCommandProperty, "LoadMoreCommand");
                listView.HasUnevenRows = true;
                listView.SetBinding(ListView.IsVisibleProperty, "IsVisibleListView");
            }
            else
            {
                _alarmsList = new SfListView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var listView = this._alarmsList as SfListView;
                listView.ItemTemplate = new DataTemplate(typeof(AlarmsCellView));
                listView.SetBinding(SfListView.ItemsSourceProperty, "Alarms");
                listView.AutoFitMode = AutoFitMode.DynamicHeight;
                listView.SelectionBackgroundColor = Color.Transparent;
                listView.LeftSwipeTemplate = new DataTemplate(() =>
                {
                    return new NotificationsCellSwipeView();
                });
                listView.RightSwipeTemplate = new DataTemplate(() =>
                {
                    return new DetailsCellSwipeView();
                });
                listView.AllowSwiping = true;
                listView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
                listView.SwipeOffset = 360;
                // Threshold 70 matches the 70-unit offset that Swiping uses to decide whether
                // releasing the row triggers an action.
                listView.SwipeThreshold = 70;
                listView.SwipeStarted += _alarms_SwipeStartedAsync;
                listView.SwipeEnded += _alarms_SwipeEnded;
                listView.Swiping += _alarms_Swiping;
                listView.SetBinding(ListView.IsVisibleProperty, "IsVisibleListView");
                // VisualContainer and ScrollRows are looked up by name through reflection; First
                // throws InvalidOperationException if either property is absent, so a mismatch
                // fails here at layout time.
                visualContainer = listView.GetType().GetRuntimeProperties().First(p => p.Name == "VisualContainer").GetValue(listView) as VisualContainer;
                scrollRows = visualContainer.GetType().GetRuntimeProperties().First(p => p.Name == "ScrollRows").GetValue(visualContainer) as ScrollAxisBase;
                scrollRows.Changed += ScrollRows_Changed;
            }
            // Both empty-state panels come from the same helper with different icon names and
            // messages, and each binds to its own visibility flag.
            noDataStack = HelperControls.GetNoDataStackLayout(_appSettings, "explorar", AppResources.NoDataFoundAlarms, heightNoDataStack);
            noDataStack.SetBinding(ListView.IsVisibleProperty, "IsVisibleLabelListViewEmpty");
            version23Stack = HelperControls.GetNoDataStackLayout(_appSettings, "upgrade", AppResources.ServerUpdateRequired, heightNoDataStack);
            version23Stack.SetBinding(ListView.IsVisibleProperty, "IsVisibleVersion23Update");
            listWithPadding = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                    {
                        _alarmsList
                    }
            };
            // The swipeable list gets 3-unit side padding; the dashboard list gets none.
            if (!isDashViewer)
            {
                listWithPadding.Padding = new Thickness(3, 0, 3, 0);
            }
            else
            {
                listWithPadding.Padding = 0d;
            }
            listWithPadding.SetBinding(ListView.IsVisibleProperty, "IsVisibleListView");
            var _contentStack = new StackLayout
            {
                Padding = 0d,
                Margin = 0d,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    listWithPadding,
                }
            };
            activityIndicator = new ActivityIndicator();
            activityIndicator.Color = Colors.MainColor;
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningActivity");
            activityIndicator.SetBinding(ListView.IsVisibleProperty, "IsRunningActivity");
            var _stackLayout = new MR.Gestures.StackLayout
            {
                Padding = 0d,
                Margin = 0d,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            if (networkStatusWrapper != null)
            {
                _stackLayout.Children.Add(networkStatusWrapper);
            }
            if (!isDashViewer)
            {
                var gradient_Stack = new Gradient_Stack();
                _stackLayout.Children.Add(gradient_Stack);
            }
            _stackLayout.Children.Add(noDataStack);
            _stackLayout.Children.Add(version23Stack);
            _stackLayout.Children.Add(_contentStack);
            _stackLayout.Children.Add(activityIndicator);
            return _stackLayout;
        }
        /// <summary>
        /// Must follow GetLayout, since every field assigned here is created there; calling it
        /// first raises NullReferenceException.
        /// </summary>
        public void setViewModel(AlarmsVM _viewModel)
        {
            vm = _viewModel;
            _alarmsList.BindingContext = vm;
            listWithPadding.BindingContext = vm;
            activityIndicator.BindingContext = vm;
            noDataStack.BindingContext = vm;
            version23Stack.BindingContext = vm;
        }
        /// <summary>
        /// Requests the next page when the last visible body line is the one before the final row
        /// and the row count is a whole multiple of AlarmsVM._numReg. Example: 20 display items
        /// with no non-sticky header or footer give totalRows 20, so the load is scheduled when
        /// LastBodyVisibleLineIndex is 18 and 20 divides evenly by _numReg.
        /// </summary>
        void ScrollRows_Changed(object sender, ScrollChangedEventArgs e)
        {
            var listView = this._alarmsList as SfListView;
            if (listView != null)
            {
                var lastBodyVisibleLineIndex = scrollRows.LastBodyVisibleLineIndex;
                // A non-sticky header or footer occupies a scroll line, so each adds one row to
                // the count.
                var topRows = (listView.HeaderTemplate != null && !listView.IsStickyHeader) ? 1 : 0;
                var bottomRows = (listView.FooterTemplate != null && !listView.IsStickyFooter) ? 1 : 0;
                var totalRows = listView.DataSource.DisplayItems.Count + topRows + bottomRows;
                if (totalRows > 0 && lastBodyVisibleLineIndex == totalRows - 2 && totalRows % AlarmsVM._numReg == 0)
                {
                    if (!isFooterLoaded)
                    {
                        isFooterLoaded = true;
                        TimerCallback callback = Timer_Elapsed;
                        // Disposing any earlier timer first keeps at most one pending load in the
                        // static field.
                        if (timer != null)
                        {
                            timer.Dispose();
                            timer = null;
                        }
                        timer = new BelroFen.Helpers.Timer(callback, "", 200, 0);
                        return;
                    }
                }
                else
                {
                    // Any position or count that fails the test re-arms the latch for the next
                    // time the end is reached.
                    isFooterLoaded = false;
                }
            }
        }
        /// <summary>
        /// Called back by the timer; the view model fetches the next page of alarms.
        /// </summary>
        void Timer_Elapsed(object state)
        {
            vm.GetAlarmsLoadMore();
        }
        /// <summary>
        /// Reads the row at itemIndex, which SwipeEnded has just set, and hands it to the view
        /// model through SelectedAlarm before closing the row.
        /// </summary>
        void Details()
        {
            var item = vm.Alarms[itemIndex];
            vm.SelectedAlarm = item;
            ResetSwipe();
        }
        void ResetSwipe()
        {
            var listView = this._alarmsList as SfListView;
            if (listView != null)
            {
                listView.ResetSwipe(false);
            }
        }

        /// <summary>
        /// Cancels a rightward swipe when any of VersionManager.IsVersion21, IsVersion23 or
        /// IsVersion25 returns true, the same checks under which RecognizeAlarm does nothing;
        /// leftward swipes always proceed.
        /// </summary>
        async void _alarms_SwipeStartedAsync(object sender, SwipeStartedEventArgs e)
        {
            // Clears the previous row so a stale index is not kept before Swiping reports the new
            // one.
            itemIndex = -1;
            var swipingToRight = e.SwipeDirection == SwipeDirection.Right;
            if (swipingToRight)
            {
                swipingToRight = await VersionManager.IsVersion21();
                if (!swipingToRight)
                    swipingToRight = await VersionManager.IsVersion23();
                if (!swipingToRight)
                    swipingToRight = await VersionManager.IsVersion25();
            }
            if (swipingToRight)
            {
                // The event has already returned once the awaited version checks complete, so the
                // row is closed here as well and RecognizeAlarm repeats the checks before acting.
                e.Cancel = true;
                ResetSwipe();
            }
        }

        /// <summary>
        /// Called repeatedly while a row moves; each call re-evaluates the offset, so
        /// _actionOnSwipeEnding reflects the position at release. Example: a right swipe reaching
        /// 80 on an unacknowledged alarm sets Recognize and a gray background; dragging back to 50
        /// resets it to DoNothing with the icon and text cleared.
        /// </summary>
        void _alarms_Swiping(object sender, SwipingEventArgs e)
        {
            itemIndex = e.ItemIndex;
            var notification = vm.Alarms[itemIndex];
            if (e.SwipeDirection == SwipeDirection.Left)
            {
                if (e.SwipeOffSet >= 70)
                {
                    _actionOnSwipeEnding = ActionOnSwipeEndingEnum.OpenDetails;
                    notification.SwipeDetailsVisibility = true;
                    notification.SwipeViewBackgroundColor = Color.Gray.Lighter();
                }
                else
                {
                    notification.SwipeDetailsVisibility = false;
                    _actionOnSwipeEnding = ActionOnSwipeEndingEnum.DoNothing;
                    notification.SwipeViewBackgroundColor = Color.Gray.Lighter().Lighter();
                }
            }
            else if (e.SwipeDirection == SwipeDirection.Right)
            {
                if (e.SwipeOffSet >= 70)
                {
                    // An already acknowledged alarm shows the acknowledged icon and text but
                    // leaves the action as DoNothing.
                    if (!notification.Ack)
                    {
                        notification.imageAction = "ic_recognize_action";
                        notification.StatusDescripcionAction = AppResources.NotifStatusRecognizeAction;
                        _actionOnSwipeEnding = ActionOnSwipeEndingEnum.Recognize;
                        notification.SwipeViewBackgroundColor = Color.Gray;
                    }
                    else
                    {
                        notification.imageAction = "ic_recognized_action";
                        notification.StatusDescripcionAction = AppResources.NotifStatusRecognize;
                        _actionOnSwipeEnding = ActionOnSwipeEndingEnum.DoNothing;
                        notification.SwipeViewBackgroundColor = Color.Gray.Lighter();
                    }
                }
                else
                {
                    notification.imageAction = "";
                    notification.StatusDescripcionAction = "";
                    notification.SwipeViewBackgroundColor = Color.Gray.Lighter().Lighter();
                    _actionOnSwipeEnding = ActionOnSwipeEndingEnum.DoNothing;
                }
            }
        }

        /// <summary>
        /// Carries out the action left by the last Swiping call; itemIndex is refreshed from this
        /// event before the action reads it.
        /// </summary>
        void _alarms_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            switch (_actionOnSwipeEnding)
            {
                case ActionOnSwipeEndingEnum.OpenDetails:
                    itemIndex = e.ItemIndex;
                    Details();
                    break;
                case ActionOnSwipeEndingEnum.Recognize:
                    itemIndex = e.ItemIndex;
                    RecognizeAlarm();
                    break;
                case ActionOnSwipeEndingEnum.DoNothing:
                    break;
            }
            // Returns the row's offset to zero after release.
            e.SwipeOffset = 0;
        }

        /// <summary>
        /// Acknowledges the current alarm on the server. Nothing is sent when the view model is
        /// offline, when the alarm is already acknowledged, or when any of the three version checks
        /// returns true. In every case the row's swipe is reset at the end.
        /// </summary>
        async void RecognizeAlarm(bool recognizeDirectly = false)
        {
            if (!vm.NetworkStatusOffline)
            {
                try
                {
                    var selectedItem = vm.Alarms[itemIndex];
                    if (!selectedItem.Ack && !(await VersionManager.IsVersion21() || await VersionManager.IsVersion23() || await VersionManager.IsVersion25()))
                    {
                        IAppSettings _appSettings = new AppSettings();
                        bool showRecognizeDialog = true;
                        // When this setting is off, no dialog is shown and acknowledgment goes
                        // ahead directly.
                        if (_appSettings.ShouldShowNotificationRecognizeMessage)
                        {
                            showRecognizeDialog = await BelroFen.Helpers.MessageHelper.ShowConfirmMessageAsync(AppResources.MessageRecognizeAlarmTitle, AppResources.MessageRecognizeAlarmDesc);
                        }
                        if (showRecognizeDialog)
                        {
                            var res = await vm._alarmManager.RecognizeAlarm(selectedItem.Id);
                            // Local state changes only after the server call reports success; the
                            // list is then refreshed through the view model.
                            if (res)
                            {
                                selectedItem.Ack = true;
                                selectedItem.AckUser = _appSettings.Usuario;
                                await vm.UpdateAlarms();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, so the swipe is still reset below.
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                }
            }
            ResetSwipe();
        }

        Image GetImage()
        {
            // A centered 24-by-24 image that scales to fit its bounds without cropping.
            return new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 24.0,
                WidthRequest = 24.0,
                Aspect = Aspect.AspectFit
            };
        }

    }

}
