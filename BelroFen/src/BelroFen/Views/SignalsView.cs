/*
 * Shows the SignalsVM signals in a Syncfusion SfListView, with toolbar items for real-time
 * recharge, alarm filter and chart, plus a no-data panel and a loading indicator, all bound to the
 * view model. Tapping a signal toggles its selection colour and broadcasts it through
 * MessagingCenter. Swiping a row right past 70 makes that signal the view model's SelectedSignal.
 * The list's internal scroll axis, reached by reflection, is watched so that scrolling near the
 * end schedules SignalsVM.GetSignalsLoadMore through a timer.
 */
using System;
using Xamarin.Forms;
using SMFramework.ViewModels;
using SMFramework.Styles;
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;
using BelroFen.Models;
using BelroFen.ViewModels;
using BelroFen.Controls;
using Syncfusion.GridCommon.ScrollAxis;
using System.Reflection;
using System.Linq;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.Helpers;
using SellaNor.Enums;

namespace BelroFen.Views
{
    public class SignalsView : SellaNorBaseContentPage
    {
        SfListView _signals;

        ScrollAxisBase scrollRows;
        /// <summary>
        /// Latch that is set when a load has been scheduled and cleared once the scroll position
        /// leaves the trigger row, so one arrival at the end schedules one load.
        /// </summary>
        public bool isFooterLoaded = false;
        VisualContainer visualContainer;
        Frame frame;
        /// <summary>
        /// Static, so every SignalsView shares it. The previous instance is disposed before a new
        /// one is created.
        /// </summary>
        private static Helpers.Timer timer;

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_signals != null)
                _signals.ClearValue(ListView.SelectedItemProperty);
        }

        #region swipe

        /// <summary>
        /// Index of the row being swiped, or -1 when a swipe starts. Details reads it to pick the
        /// signal.
        /// </summary>
        int itemIndex = -1;

        #endregion

        public SignalsView()
        {
            IAppSettings _appSettings = new AppSettings();
            //Buttons
            ToolbarItem rechargingItem = new ToolbarItem();
            rechargingItem.Icon = "ic_play";
            // On iOS the toolbar items carry no text, only icons.
            rechargingItem.Text = Device.RuntimePlatform != "iOS" ? AppResources.RechargeRealTime : "";
            rechargingItem.SetBinding(MenuItem.IconProperty, nameof(SignalsVM.ToolBarRechargingIcon));
            rechargingItem.SetBinding(MenuItem.CommandProperty, nameof(SignalsVM.RechargeRealTimeCommand));
            ToolbarItems.Add(rechargingItem);

            ToolbarItem alarmItem = new ToolbarItem();
            alarmItem.Icon = "ic_alarmToolbar";
            alarmItem.Text = Device.RuntimePlatform != "iOS" ? AppResources.AlarmFilter : "";
            alarmItem.SetBinding(MenuItem.CommandProperty, nameof(SignalsVM.AlarmCommand));
            ToolbarItems.Add(alarmItem);


            ToolbarItem graphItem = new ToolbarItem();
            graphItem.Text = Device.RuntimePlatform != "iOS" ? AppResources.ChartItem : "";
            graphItem.SetBinding(MenuItem.IconProperty, nameof(SignalsVM.ToolBarGraphIcon));
            graphItem.SetBinding(MenuItem.CommandProperty, nameof(SignalsVM.ChartCommand));
            ToolbarItems.Add(graphItem);

            if (Device.RuntimePlatform == "iOS" && !_appSettings.ChargeFavorites)
            {
                ToolbarItem addToSiriToolbarButton = Helpers.SiriHelper.ToolBarItemAddToSiri();
                ToolbarItems.Add(addToSiriToolbarButton);

            }

            Content = GetLayout();
        }

        protected override bool OnBackButtonPressed()
        {
            IAppSettings appSettings = new AppSettings();
            //FromFavoriteGraphView
            if ((Navigation.NavigationStack.Count) > 1)
            {
                Navigation.PopAsync();
            }
            else
            {
                SMFramework.BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
            }
            return true;
        }


        private View GetLayout()
        {
            IAppSettings _appSettings = new AppSettings();
            this._signals = new SfListView();
            _signals.ItemTemplate = new DataTemplate(typeof(SignalsCellView));

            _signals.HorizontalOptions = LayoutOptions.FillAndExpand;
            _signals.VerticalOptions = LayoutOptions.FillAndExpand;
            _signals.SetBinding(SfListView.ItemsSourceProperty, nameof(SignalsVM.Signals));
            _signals.AutoFitMode = AutoFitMode.Height;
            _signals.ItemTapped += _signals_ItemTapped;
            _signals.SelectionBackgroundColor = Color.Transparent;
            #region swipe
            // SwipeOffset lets a row slide up to 360 to reveal DetailsCellSwipeView. The threshold
            // of 70 matches the offset the Swiping and SwipeEnded handlers test.
            _signals.RightSwipeTemplate = new DataTemplate(() =>
            {
                return new DetailsCellSwipeView();
            });
            this._signals.AllowSwiping = true;
            this._signals.SwipeOffset = 360;
            this._signals.SwipeThreshold = 70;
            this._signals.SwipeStarted += _signals_SwipeStarted;
            this._signals.SwipeEnded += _signals_SwipeEnded;
            this._signals.Swiping += _signals_Swiping;
            #endregion

            #region To load more data(LazyLoading)
            // VisualContainer and ScrollRows are looked up by name through reflection, and First
            // throws InvalidOperationException if the type has no property with that name.
            visualContainer = this._signals.GetType().GetRuntimeProperties().First(p => p.Name == "VisualContainer").GetValue(this._signals) as VisualContainer;
            scrollRows = visualContainer.GetType().GetRuntimeProperties().First(p => p.Name == "ScrollRows").GetValue(visualContainer) as ScrollAxisBase;
            scrollRows.Changed += ScrollRows_Changed;
            #endregion

            var listViewWithAdvancedOptions = new StackLayout
            {
                Padding = new Thickness(3, 0, 3, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { _signals }
            };
            // The list and its wrapper bind IsVisible to IsVisibleListView, and the no-data panel
            // binds to IsVisibleLabelListViewEmpty, so the view model decides which of the two
            // shows.
            _signals.SetBinding(VisualElement.IsVisibleProperty, nameof(SignalsVM.IsVisibleListView));
            listViewWithAdvancedOptions.SetBinding(VisualElement.IsVisibleProperty, nameof(SignalsVM.IsVisibleListView));

            StackLayout noDataView;
            // Favorites mode passes a different key and text plus an extra 0 argument. Otherwise
            // the signals variant is used.
            if (_appSettings.ChargeFavorites)
            {
                noDataView = HelperControls.GetNoDataStackLayout(_appSettings, "favoritosNoFound", AppResources.NoDataFoundFavorites, 0);
            }
            else
            {
                noDataView = HelperControls.GetNoDataStackLayout(_appSettings, "explorar", AppResources.NoDataFoundSignals);
            }
            noDataView.AutomationId = "NoElementsFound";
            noDataView.SetBinding(VisualElement.IsVisibleProperty, nameof(SignalsVM.IsVisibleLabelListViewEmpty));

            var gradient = new Gradient_Stack();

            var layout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { networkStatusWrapper, gradient, listViewWithAdvancedOptions, noDataView }
            };

            //Loading
            var carga = new ActivityIndicator()
            {
                Color = Colors.MainColor,
            };
            // Binding both IsRunning and IsVisible to IsRunningActivity hides the indicator
            // completely while idle, so it takes no room below the list.
            carga.SetBinding(ActivityIndicator.IsRunningProperty, nameof(SignalsVM.IsRunningActivity));
            carga.SetBinding(VisualElement.IsVisibleProperty, nameof(SignalsVM.IsRunningActivity));


            var overall = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,// the overall stack using FillAndExpand
                Children =
                {
                    layout,
                    carga
                }
            };
            return overall;
        }

        /// <summary>
        /// Header and footer rows count only when their templates exist and are not sticky. A load
        /// is requested when the last visible body line is the second-to-last row and the total is
        /// an exact multiple of SignalsVM._numReg. For example, with _numReg 20, 40 items and no
        /// header or footer, the total is 40, 40 % 20 is 0 and the trigger index is 38. With 45
        /// items, 45 % 20 is 5, so nothing is requested.
        /// </summary>
        private void ScrollRows_Changed(object sender, ScrollChangedEventArgs e)
        {
            var lastBodyVisibleLineIndex = scrollRows.LastBodyVisibleLineIndex;

            var headerCount = _signals.HeaderTemplate != null && !_signals.IsStickyHeader ? 1 : 0;
            var footerCount = _signals.FooterTemplate != null && !_signals.IsStickyFooter ? 1 : 0;

            var totalDataRow = _signals.DataSource.DisplayItems.Count + headerCount + footerCount;

            //-- Load more data
            if (totalDataRow > 0 && lastBodyVisibleLineIndex == totalDataRow - 2 && totalDataRow % SignalsVM._numReg == 0)
            {
                if (!isFooterLoaded)
                {
                    isFooterLoaded = true;
                    // The load is not called directly. A helper timer invokes Timer_Elapsed, and
                    // any timer created earlier is disposed first so only the newest remains.
                    Helpers.TimerCallback callback = new Helpers.TimerCallback(Timer_Elapsed);
                    if (timer != null)
                        timer.Dispose();
                    timer = new Helpers.Timer(callback, "", 200, 0);
                }
            }
            else
            {
                isFooterLoaded = false;
            }
        }

        private void Timer_Elapsed(object state)
        {
            ((SignalsVM)BindingContext).GetSignalsLoadMore();
        }

        //Select
        private void _signals_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Select((SignalWithRealTime)e.ItemData);
        }

        #region swipe
        /// <summary>
        /// Uses the index recorded by the swipe handlers, which SwipeEnded sets just before
        /// calling. ResetSwipe(false) closes the open row after SelectedSignal is set.
        /// </summary>
        private void Details()
        {
            SignalsVM vm = (SignalsVM)this.BindingContext;
            var signal = vm.Signals[itemIndex];
            vm.SelectedSignal = signal;
            this._signals.ResetSwipe(false);
        }

        void Select(SignalWithRealTime s)
        {
            SelectSignalColor(s);
            // The colour changes before the message goes out, so subscribers to
            // AppResources.SignalsMessage see the new state. The sender is the wrapper and the
            // argument is its inner signal.
            MessagingCenter.Send(s, AppResources.SignalsMessage, s.signal);
        }

        /// <summary>
        /// Toggles selection through SelectionColor alone, and deselecting always succeeds. Unless
        /// forceToChangeColor is true, selecting needs three things: the selected count plus
        /// SearchVM's previous alarms must be below SignalsVM.MAXIMUM_SIGNALS, the point type must
        /// be Analogic, Digital or String, and the signal must not be among those alarms. For
        /// example, with a maximum of 5, 3 selected signals and 2 previous alarms give a count of
        /// 5, so the signal stays unselected.
        /// </summary>
        public static void SelectSignalColor(SignalWithRealTime s, Boolean forceToChangeColor = false)
        {
            //Para seleccionar
            if (s.SelectionColor == Colors.noSelectedColor)
            {
                int cont_signals_selected = SignalWithRealTime.SignalsSelectedCount;
                if (SearchVM.SignalsPreviouslySelectedAlarms != null && SearchVM.SignalsPreviouslySelectedAlarms.Count > 0)
                {
                    cont_signals_selected += SearchVM.SignalsPreviouslySelectedAlarms.Count;
                }
                if (forceToChangeColor || (cont_signals_selected < SignalsVM.MAXIMUM_SIGNALS                       //Comprueba que no se ha alcanzado el máximo de seleccionadas
                            && (s.signal.TipoPunto == (int)TipoPunto.Analogic || s.signal.TipoPunto == (int)TipoPunto.Digital || s.signal.TipoPunto == (int)TipoPunto.String)     //Comprueba que no son directorios ni carpeta, solo analógicas, digitales y cadenas
                            && (SearchVM.SignalsPreviouslySelectedAlarms == null || SearchVM.SignalsPreviouslySelectedAlarms.Count == 0 || !SearchVM.IsOnSignals(SearchVM.SignalsPreviouslySelectedAlarms, s.signal))))
                {
                    s.SelectionColor = Colors.MainColor;
                }
            }
            //Para deseleccionar
            else
            {
                s.SelectionColor = Colors.noSelectedColor;
            }
        }

        void _signals_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            this.itemIndex = -1;
        }

        /// <summary>
        /// Fires repeatedly during a swipe and records the row. At an offset of 70 or more it shows
        /// the details part on a darker grey, and below 70 it hides it on a lighter grey.
        /// </summary>
        void _signals_Swiping(object sender, SwipingEventArgs e)
        {
            this.itemIndex = e.ItemIndex;
            var signalWithRealTime = ((SignalsVM)this.BindingContext).Signals[this.itemIndex];
            if (e.SwipeOffSet >= 70)
            {
                signalWithRealTime.SwipeDetailsVisibility = true;
                signalWithRealTime.SwipeViewBackgroundColor = Color.Gray.Lighter();
            }
            else
            {
                signalWithRealTime.SwipeDetailsVisibility = false;
                signalWithRealTime.SwipeViewBackgroundColor = Color.Gray.Lighter().Lighter();
            }
        }

        void _signals_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            // Releasing at 70 or more opens the details for that row. The args' SwipeOffset is set
            // to 0 in either case.
            if (e.SwipeOffset >= 70)
            {
                this.itemIndex = e.ItemIndex;
                this.Details();
            }
            e.SwipeOffset = 0;
        }
        #endregion
        /// <summary>
        /// Builds a 24 by 24 image, centred vertically and scaled with AspectFit to keep its
        /// proportions inside that box.
        /// </summary>
        private Image GetImage()
        {
            Image image = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            image.HeightRequest = 24;
            image.WidthRequest = 24;
            image.Aspect = Aspect.AspectFit;
            return image;
        }
    }
}
