/*
 * Shows the selected signals as a zoomable time chart with a custom legend, above a date range
 * navigator that draws a small preview of the first line. Three paths lead to a data reload.
 * Panning or zooming the chart calls viewModel.Reload, with Android events first passed through a
 * 200 ms timer. Dragging the navigator also calls viewModel.Reload. Accepting the filter page
 * rebuilds the series and legend. ComputeGraphTypeAndSetSecondaryAxis fills chartSeriesType before
 * CreateLines reads it, and ignoreDatesChangedEvents on the view model mutes the range handlers
 * while a rebuild runs.
 */
using Acr.UserDialogs;
using SellaNor.Enums;
using SellaNor.WebAPI.Basic;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using Plugin.Connectivity;
using Syncfusion.RangeNavigator.XForms;
using Syncfusion.SfChart.XForms;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using SMFramework.Views;

namespace BelroFen.Views
{
    public class GraphsView : BaseContentPage
    {
        /// <summary>
        /// Series type chosen per selected signal, indexed like the view model's Line{i}
        /// properties; only the first SignalsSelectedCount entries are filled and read.
        /// </summary>
        ChartSeriesType[] chartSeriesType = new ChartSeriesType[SignalsVM.MAXIMUM_SIGNALS];
        private BelroFen.Controls.SfChartExt chart;
        private ChartZoomPanBehavior zoomPanBehavior;
        private SfDateTimeRangeNavigator rangeNavigator;
        private Grid wrapperGrid;
        private NumericalAxis secondaryAxis;
        private NumericalStripLine noDataStripLine;
        /// <summary>
        /// Filled lazily from BindingContext by the handlers, because the constructor runs before
        /// any binding context exists.
        /// </summary>
        private BelroFen.ViewModels.GraphsVM viewModel;
        private SfChart contentChart;
        private ScrollView scrollViewLegend;
        private StackLayout rootLayout;
        private Helpers.Timer timer;

        public GraphsView () : base() {
            // On iOS the item has no text and shows only the pencil icon.
            ToolbarItems.Add(new ToolbarItem (Device.RuntimePlatform != "iOS" ? AppResources.ConfigureGraph : "", "ic_pencil", FilterButton));
            Content = GetLayout (true);
        }

        /// <summary>
        /// Opens the filter page, seeded with the current visible range and selections, unless the
        /// app is offline or a load is running.
        /// </summary>
        async void FilterButton ()
    {
            if (viewModel == null)
    {
                viewModel = (BelroFen.ViewModels.GraphsVM)BindingContext;
            }
            // The same offline flag is passed to GetDateTimeNowAsync below, so the reference date
            // is chosen according to connectivity.
            var offline = await ConnectionManager.OffLineModeAsync();
            if (offline) {
                MessageHelper.ShowInformationMessage (AppResources.OfflineMessageGraphUse, 1500);
                return;
            }
            if (viewModel.IsRunningActivity)
{
                return;
            }

            // The interpolation option is offered only when the version check reports something
            // other than 2.1.
            bool shouldShowInterpolation = !await VersionManager.IsVersion21();
               
            var startDateFilter = viewModel.VisibleRangeStartDate;
            var endDateFilter = viewModel.VisibleRangeEndDate;
            // Time-of-day parts are passed apart from the dates because the filter page edits date
            // and hour separately; Fdv_AcceptClicked joins them back.
            var startHourFilter = viewModel.VisibleRangeStartDate.TimeOfDay;
            var endHourFilter = viewModel.VisibleRangeEndDate.TimeOfDay;
            var dateServer = await DatesHelper.GetDateTimeNowAsync(offline);
           
            var fdv = new FilterDatesView( 
                        startDateFilter,
                        endDateFilter,
                        startHourFilter,
                        endHourFilter,
                        dateServer,
                        viewModel.selectedIndexRange,
                        viewModel.selectedIntervalSeries,
                        viewModel.selectedIntervalTextSeries,
                        viewModel.selectedInterval,
                        viewModel.selectedIntervalText,
                        viewModel.selectedInterpolation,
                        viewModel.selectedInterpolationSeries,
                        viewModel.selectedStatistic,
                        viewModel.selectedStatisticSeries,
                        viewModel.SignalsSelected, shouldShowInterpolation);
            // The result comes back only through this event; closing the page any other way leaves
            // the view model untouched.
            fdv.AcceptClicked += new EventHandler(Fdv_AcceptClicked);


            await Navigation.PushAsync (fdv);
        }

        protected override void OnBindingContextChanged ()
    {
            base.OnBindingContextChanged ();
            // rangeNavigator already exists here because the constructor built it in GetLayout, so
            // its preview chart can be bound to the new context.
            AssignRangeNavigatorContent ();
        }

        /// <summary>
        /// Builds the navigator's preview: a chart with hidden axes and grid lines drawing
        /// Line0ExtendedData, which covers the extended date range the navigator spans.
        /// </summary>
        private void AssignRangeNavigatorContent ()  {
            contentChart = new SfChart ();
            // Set explicitly because the preview chart is created after the binding context change
            // and would otherwise not share the page's view model.
            contentChart.BindingContext = BindingContext;
            contentChart.PrimaryAxis = new DateTimeAxis () {
                ShowMajorGridLines = false,
                IsVisible = false
            };
            contentChart.SecondaryAxis = new NumericalAxis () {
                ShowMajorGridLines = false,
                IsVisible = false,
                RangePadding = NumericalPadding.Auto
            };
            var line = new LineSeries () {
            };
            line.SetBinding (ChartSeries.ItemsSourceProperty, new Binding ("Line0ExtendedData"));
            line.SetBinding (ChartSeries.ColorProperty, new Binding ("RangeNavigatorColor"));
            line.XBindingPath = "XValue";
            line.YBindingPath = "YValue";
            contentChart.Series.Add (line);
            rangeNavigator.Content = contentChart;

            // En IOS no se aplica el idioma correcto en el primer arranque, aunque si se cierra la aplicación, a la siguiente abrirá en el idioma correcto (por ser el primer lanzamiento)
            if (Device.RuntimePlatform == Device.iOS) {

                IAppSettings _appSettings = new AppSettings();
                // Runs in the background, so the language may be applied after the navigator is
                // first drawn.
                Task.Run(() => DependencyService.Get<ILocalize>().SetLanguageToRangeNavigatorAsync(_appSettings.Idiom, rangeNavigator));
            }
            
        }

        /// <summary>
        /// Creates the navigator and the grid that holds it, then has CreateChart fill both grid
        /// rows; firstTime tells CreateChart whether a view model can be read yet.
        /// </summary>
        private View GetLayout (bool firstTime) {
            #region RangeNavigator
            IAppSettings _appSettings = new AppSettings();
            rangeNavigator = new SfDateTimeRangeNavigator ();
            if (Device.RuntimePlatform == Device.iOS) {
                // With deferred updates, an infinite delay on iOS keeps RangeChanged from firing
                // while the thumbs are still being dragged.
                rangeNavigator.DeferredUpdateDelay = Double.PositiveInfinity;
            }
            rangeNavigator.EnableDeferredUpdate = true;
            rangeNavigator.TooltipFormat = "dd/MM/yyyy";
            
            rangeNavigator.SetBinding (SfDateTimeRangeNavigator.MinimumProperty,
                    new Binding ("StartDateExtended"));

            rangeNavigator.SetBinding (SfDateTimeRangeNavigator.MaximumProperty,
                new Binding ("EndDateExtended"));

            // Two-way, so dragging the navigator writes the visible range back to the view model,
            // which FilterButton later reads as the current range.
            rangeNavigator.SetBinding (SfDateTimeRangeNavigator.ViewRangeStartProperty,
                    new Binding ("VisibleRangeStartDate", BindingMode.TwoWay));

            rangeNavigator.SetBinding (SfDateTimeRangeNavigator.ViewRangeEndProperty,
                    new Binding ("VisibleRangeEndDate", BindingMode.TwoWay));

            rangeNavigator.SetBinding (Grid.IsEnabledProperty,
                new Binding ("IsEnabledRangeNavigator"));

            // Reloads data for the dragged range, unless the view model has muted date events.
            rangeNavigator.RangeChanged += RangeNavigator_RangeChanged; 
            wrapperGrid = new Grid () {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                            new RowDefinition () { Height = new GridLength (0.75, GridUnitType.Star) },
                            new RowDefinition () { Height = new GridLength (0.25, GridUnitType.Star) }
                        }

            };
            CreateChart (firstTime);
            
            return wrapperGrid;
#endregion
        }

        /// <summary>
        /// Order matters: the strip line must exist before the secondary axis takes it, series
        /// types must be computed before CreateLines, and CreateLegend reads chart.Series, so it
        /// runs after CreateLines.
        /// </summary>
        private void CreateChart (bool firstTime) {
            rootLayout = new StackLayout ();
            rootLayout.BackgroundColor = Color.White;
           
            noDataStripLine = CreateNoDataStripLine ();

            chart = new BelroFen.Controls.SfChartExt ();
            chart.VerticalOptions = LayoutOptions.FillAndExpand;
            chart.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Only the X axis zooms and pans, so the value scale stays on auto range while the
            // user moves through time.
            zoomPanBehavior = new ChartZoomPanBehavior () {
                ZoomMode = ZoomMode.X,
                EnableZooming = true,
                EnableDoubleTap = false,
                EnableSelectionZooming = false,
                EnablePanning = true
            };
            chart.ChartBehaviors.Add (zoomPanBehavior);
            chart.VisibleRangeChanged += Chart_VisibleRangeChanged; // Event To Get VisibleRange. There's no construction with faciliity to bind.

            // A ZoomFactor of 0.5 shows half of the axis range, and a ZoomPosition of 0.5 starts
            // that window halfway along. Over a 30-day span, the last 15 days show first.
            DateTimeAxis primaryAxis = new DateTimeAxis () {
                ZoomFactor = 0.5,
                ZoomPosition = 0.5
            };
            primaryAxis.Title.SetBinding (ChartAxisTitle.TextProperty, new Binding ("TitleXAxis"));
            primaryAxis.LabelStyle.LabelFormat = "dd/MM/yyyy";

            primaryAxis.SetBinding (DateTimeAxis.MinimumProperty, new Binding ("StartDate"));
            primaryAxis.SetBinding (DateTimeAxis.MaximumProperty, new Binding ("EndDate"));

            chart.PrimaryAxis = primaryAxis;
            
            // This local shadows the field; on the first build it stays null and every continuous
            // signal gets a plain line.
            BelroFen.ViewModels.GraphsVM viewModel = null;
            if (firstTime == false) {
                viewModel = (BelroFen.ViewModels.GraphsVM)BindingContext;
            }
            ComputeGraphTypeAndSetSecondaryAxis (viewModel);
            // The built-in legend is created, but every series sets IsVisibleOnLegend to false, so
            // the custom legend from CreateLegend does the visible work.
            chart.Legend = new ChartLegend ();
            chart.Legend.LabelStyle.TextColor = SMFramework.Styles.Colors.MainColor;
            chart.Legend.ToggleSeriesVisibility = true;
            chart.SetBinding (VisualElement.IsEnabledProperty,new Binding ("IsEnabledRangeNavigator"));

            CreateLines ();

            CreateLegend ();

            // The legend is the first child of rootLayout; Fdv_AcceptClicked swaps it by index 0
            // on Android.
            rootLayout.Children.Add (scrollViewLegend);
            rootLayout.Children.Add (chart);

            wrapperGrid.Children.Add (rootLayout, 0, 0);
            wrapperGrid.Children.Add (rangeNavigator, 0, 1);
        } // CreateChart

        /// <summary>
        /// Builds a horizontally scrolling legend: a busy spinner, then one icon and label per
        /// chart series. Tapping an entry toggles that series and dims it.
        /// </summary>
        private void CreateLegend () {
            IAppSettings _appSettings = new AppSettings();
            
            SimpleWrapLayout legendView = new SimpleWrapLayout() {
                Padding = new Thickness (10, 10, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            ActivityIndicator activityIndicator = new ActivityIndicator ();
            activityIndicator.Color = SMFramework.Styles.Colors.MainColor;
            activityIndicator.VerticalOptions = LayoutOptions.Center;
            activityIndicator.SetBinding (ActivityIndicator.IsRunningProperty, new Binding ("IsRunningActivity"));
            activityIndicator.SetBinding (ActivityIndicator.IsVisibleProperty, new Binding ("IsRunningActivity"));
            legendView.Children.Add (activityIndicator);


            // The series variable is declared inside the loop, so each tap handler captures its
            // own series and not the last one.
            for (int i = 0; i < chart.Series.Count; i++) {
                var series = chart.Series [i];
                var legendItemContainer = new StackLayout ();
                legendItemContainer.Orientation = StackOrientation.Horizontal;
                
                
                Image legendImage = new Image () {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent
                };
                
                // Binds to a view model property named by index, for example IconSerie2 for the
                // third series.
                legendImage.SetBinding (Image.SourceProperty, "IconSerie" + i);
                
                legendItemContainer.Children.Add (legendImage);
                Label legendLabel = new Label () {
                    FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = SMFramework.Styles.Colors.Grey4c,
                    StyleId = _appSettings.StyleIdLight,
                };
                
                // Text and colour follow the series itself and not the view model, so colours set
                // in CreateLines appear here.
                legendLabel.SetBinding (Label.TextProperty, new Binding { Source = series, Path = "Label" });
                legendLabel.SetBinding (Label.TextColorProperty, new Binding { Source = series, Path = "Color" });
                
                legendLabel.LineBreakMode = LineBreakMode.TailTruncation;

                var tapGestureRecognizer = new TapGestureRecognizer ();

                tapGestureRecognizer.Tapped += delegate {
                        series.IsVisible = !series.IsVisible;
                        legendItemContainer.Opacity = series.IsVisible ? 1 : 0.5;
                        bool allSeriesDeactivated = true;
                        foreach (ChartSeries serie in chart.Series) {
                            allSeriesDeactivated = allSeriesDeactivated && !serie.IsVisible;
                        }
                        // With every series hidden, the axis has no data to size itself from, so
                        // it is pinned to the navigator's view range; showing any series again
                        // clears the pin back to automatic range.
                        if (allSeriesDeactivated) {                    
                            ((DateTimeAxis)chart.PrimaryAxis).Minimum = rangeNavigator.ViewRangeStart;
                            ((DateTimeAxis)chart.PrimaryAxis).Maximum = rangeNavigator.ViewRangeEnd;
                        } else {                        
                            ((DateTimeAxis)chart.PrimaryAxis).Minimum = null;
                            ((DateTimeAxis)chart.PrimaryAxis).Maximum = null;
                        } //if                    
                }; //TapGestureRecognizer
                legendItemContainer.GestureRecognizers.Add (tapGestureRecognizer);
                
                legendItemContainer.Children.Add (legendLabel);
                legendView.Children.Add (legendItemContainer);

            }//for
            scrollViewLegend = new ScrollView ();
            scrollViewLegend.Orientation = ScrollOrientation.Horizontal;
            scrollViewLegend.Content = legendView;
        }

        /// <summary>
        /// Builds a transparent band from 0.4 to 0.6 on the value axis whose label shows
        /// NoDataStripLineText. The view model can then show its message mid-chart, and an empty
        /// text leaves the band invisible.
        /// </summary>
        public static NumericalStripLine CreateNoDataStripLine ()
    {
            NumericalStripLine noDataStripLine = new NumericalStripLine () {
                Start = 0.4,
                Width = 0.2,
            };
            noDataStripLine.SetBinding (ChartStripLine.TextProperty, new Binding ("NoDataStripLineText"));

            noDataStripLine.LabelStyle.Font = Font.SystemFontOfSize (20);
            noDataStripLine.FillColor = Color.Transparent;
            return noDataStripLine;
        }

        /// <summary>
        /// Both branches end in VisibleRangeChanged; on Android each event disposes the pending
        /// timer and starts a new one, so only the last of a quick burst gets through.
        /// </summary>
        private void Chart_VisibleRangeChanged (object sender, BelroFen.Controls.ScrollEventArgs e)
    {
            if (Device.RuntimePlatform == "Android") {// En Android el listener se dispara demasiado, así que lo ponemos en timer para que se coma algunos eventos
                Helpers.TimerCallback timerCallback = new Helpers.TimerCallback (this.Timer_Elapsed);
                if (timer != null) {
                    timer.Dispose ();
                }
                // The event args travel as the timer state, and Timer_Elapsed casts them back.
                timer = new Helpers.Timer (timerCallback, e, 200, 0);
            } else
    {
                VisibleRangeChanged (e);
            }
        }

        private void Timer_Elapsed (object state) {
           
            var e = (BelroFen.Controls.ScrollEventArgs)state;
            VisibleRangeChanged (e);
        }

        /// <summary>
        /// Reloads the view model for the chart's visible minimum and maximum, unless a rebuild in
        /// Fdv_AcceptClicked has set ignoreDatesChangedEvents.
        /// </summary>
        private void VisibleRangeChanged (BelroFen.Controls.ScrollEventArgs e)
    {
            if (viewModel == null)
    {
                viewModel = (BelroFen.ViewModels.GraphsVM)BindingContext;
            }
            if (viewModel.ignoreDatesChangedEvents == false) {
                DisableAnimations ();
                viewModel.Reload (e.VisibleMinimum, e.VisibleMaximum, chart);
            }
        }

        /// <summary>
        /// Turns off the iOS animation that CreateLines enables, so series reloaded during pan,
        /// zoom or drag redraw without animating.
        /// </summary>
        private void DisableAnimations () {

            if (Device.RuntimePlatform == Device.iOS) {
                if (chart != null && chart.Series != null && chart.Series.Count > 0) {
                    for (int i = 0; i < chart.Series.Count; i++) {
                        chart.Series [i].EnableAnimation = false;
                    }
                }
            }

        }

        /// <summary>
        /// Adds one series per selected signal, with type from chartSeriesType and colour from
        /// colorModel at the same index. Both arrays must hold at least SignalsSelectedCount
        /// entries.
        /// </summary>
        private void CreateLines () {
            for (int i = 0; i < SignalWithRealTime.SignalsSelectedCount; i++) {
                ChartSeries series;
                switch (chartSeriesType [i]) {
                    case ChartSeriesType.FastLine:
                        series = CreateFastLineSeries (i);
                        break;
                    case ChartSeriesType.RangeArea:
                        series = CreateRangeAreaSeries (i);
                        break;
                    case ChartSeriesType.StepLine:
                        series = CreateStepLineSeries (i);
                        break;
                    default:
                        series = CreateFastLineSeries (i);
                        break;
                }
                series.Color = StylesSellaNor.Colors.colorModel [i];
                if (Device.RuntimePlatform == Device.iOS) {
                    series.EnableAnimation = true;
                    series.AnimationDuration = 1;
                }
                chart.Series.Add (series);
            }
        }

        /// <summary>
        /// Each factory binds to view model properties named by index: for i = 1 the data comes
        /// from Line1Data and the label from Line1Info.
        /// </summary>
        private FastLineSeries CreateFastLineSeries (int i) {
            
            var series = new FastLineSeries {
            };
            series.SetBinding (ChartSeries.ItemsSourceProperty, new Binding ("Line" + i + "Data"));
            series.XBindingPath = "XValue";
            series.YBindingPath = "YValue";
            series.SetBinding (ChartSeries.LabelProperty, new Binding ("Line" + i + "Info"));
            
            // The tooltip shows the ToolTip property of the touched data point, not the raw X and
            // Y values.
            var dt = new DataTemplate (() => {
                
                var grid = new StackLayout ();
                grid.Orientation = StackOrientation.Vertical;
                var xLabel = new Label ();
                xLabel.HorizontalTextAlignment = TextAlignment.Center;
                xLabel.SetBinding (Label.TextProperty, new Binding ("ToolTip"));

                grid.Children.Add (xLabel);

                return grid;
            });
            
            series.EnableTooltip = true;
            series.TooltipTemplate = dt;
            series.IsVisibleOnLegend = false;

            return series;   
        }

        /// <summary>
        /// Draws a band between YValue (upper) and Y2Value (lower) for each point, used for
        /// statistics that give a spread rather than a single value.
        /// </summary>
        private RangeAreaSeries CreateRangeAreaSeries (int i) {
            
            var series = new RangeAreaSeries () {
            };
            series.SetBinding (ChartSeries.ItemsSourceProperty, new Binding ("Line" + i + "Data"));
            series.XBindingPath = "XValue";
            series.High = "YValue";
            series.Low = "Y2Value";
            series.StrokeColor = Color.Black;
            series.SetBinding (ChartSeries.LabelProperty, new Binding ("Line" + i + "Info"));

            var dt = new DataTemplate (() => {
                
                var grid = new StackLayout ();
                grid.Orientation = StackOrientation.Vertical;
                var xLabel = new Label ();
                xLabel.HorizontalTextAlignment = TextAlignment.Center;
                xLabel.SetBinding (Label.TextProperty, new Binding ("ToolTip"));
                grid.Children.Add (xLabel);
               
                return grid;
            });
            
            series.EnableTooltip = true;
            series.TooltipTemplate = dt;
            series.IsVisibleOnLegend = false;

            return series;   
        }

        /// <summary>
        /// Holds each value until the next point, used for counts and for punctual or tritonado
        /// signals.
        /// </summary>
        private StepLineSeries CreateStepLineSeries (int i) {
            
            var series = new StepLineSeries () {
            };
            series.SetBinding (ChartSeries.ItemsSourceProperty, new Binding ("Line" + i + "Data"));
            series.XBindingPath = "XValue";
            series.YBindingPath = "YValue";
            series.SetBinding (ChartSeries.LabelProperty, new Binding ("Line" + i + "Info"));
            
            var dt = new DataTemplate (() => {
                
                var grid = new StackLayout ();
                grid.Orientation = StackOrientation.Vertical;
                var xLabel = new Label ();
                xLabel.HorizontalTextAlignment = TextAlignment.Center;
                xLabel.SetBinding (Label.TextProperty, new Binding ("ToolTip"));
                
                grid.Children.Add (xLabel);
                
                return grid;
            });
            
            series.EnableTooltip = true;
            series.TooltipTemplate = dt;
            series.IsVisibleOnLegend = false;

            return series;   
        }

        /// <summary>
        /// Same guard and reload as VisibleRangeChanged, but fed by the navigator's dragged range
        /// rather than the chart's zoom.
        /// </summary>
        private void RangeNavigator_RangeChanged (object sender, RangeChangedEventArgs e) {
            if (viewModel == null) {
                viewModel = (BelroFen.ViewModels.GraphsVM)BindingContext;
            }
            if (viewModel.ignoreDatesChangedEvents == false) {
                DisableAnimations ();
                viewModel.Reload (e.ViewRangeStartDate, e.ViewRangeEndDate, chart);
            }

        }

        /// <summary>
        /// Applies the filter page's choices. It copies them into the view model, mutes range
        /// events and reloads the data, then rebuilds the series and legend in place on Android or
        /// the whole layout elsewhere.
        /// </summary>
        private void Fdv_AcceptClicked (object sender, EventArgs e)
    {
            if (viewModel == null)
    {
                viewModel = (BelroFen.ViewModels.GraphsVM)BindingContext;
            }
            var filterDateEventArgs = (Helpers.DateFilterEventArgs)e;
            // Joins the date part of one value with the hour part of another. A start date of day
            // 5 with start hour 14:30:00 gives day 5 at 14:30:00, and any milliseconds are
            // dropped.
            var _startDate = new DateTime (filterDateEventArgs.startDate.Year, filterDateEventArgs.startDate.Month, filterDateEventArgs.startDate.Day, filterDateEventArgs.startHour.Hours, filterDateEventArgs.startHour.Minutes, filterDateEventArgs.startHour.Seconds);
            var _endDate = new DateTime (filterDateEventArgs.endDate.Year, filterDateEventArgs.endDate.Month, filterDateEventArgs.endDate.Day, filterDateEventArgs.endHour.Hours, filterDateEventArgs.endHour.Minutes, filterDateEventArgs.endHour.Seconds);
            viewModel.selectedIndexRange = ((DateFilterEventArgs)e).selectedIndexRange;
            viewModel.selectedIntervalSeries = ((DateFilterEventArgs)e).selectedIntervalSeries;
            viewModel.selectedIntervalTextSeries = ((DateFilterEventArgs)e).selectedIntervalTextSeries;
            viewModel.selectedInterval = ((DateFilterEventArgs)e).selectedInterval;
            viewModel.selectedIntervalText = ((DateFilterEventArgs)e).selectedIntervalText;
            viewModel.selectedInterpolation = ((DateFilterEventArgs)e).selectedInterpolation;
            viewModel.selectedInterpolationSeries = ((DateFilterEventArgs)e).selectedInterpolationSeries;
            viewModel.selectedInterpolationTextSeries = ((DateFilterEventArgs)e).selectedInterpolationTextSeries;
            viewModel.selectedStatistic = ((DateFilterEventArgs)e).selectedStatistic;
            viewModel.selectedStatisticSeries = ((DateFilterEventArgs)e).selectedStatisticSeries;
            viewModel.SignalsSelected = ((DateFilterEventArgs)e).signalsSelected;
            viewModel.previousVisibleRangeStartDate = _startDate;
            viewModel.previousVisibleRangeEndDate = _endDate;
            // Disabling the navigator and setting the ignore flag stop the bound range changes
            // made during the rebuild from firing their own Reload calls.
            viewModel.IsEnabledRangeNavigator = false;
            viewModel.ignoreDatesChangedEvents = true;
            Device.BeginInvokeOnMainThread (async () => {
                await viewModel.ComputeDatesAsync (_startDate, _endDate, true);

               await  viewModel.ReloadData (null);
                // Must run before the series are recreated, since the chosen statistics can change
                // which series type each signal needs.
                ComputeGraphTypeAndSetSecondaryAxis (viewModel);
                if (Device.RuntimePlatform == "Android") {
                    chart.Series.Clear ();
                    CreateLines ();
                    CreateLegend ();
                    // Replaces the old legend in place, because the new legend's tap handlers
                    // refer to the new series.
                    rootLayout.Children[0] = scrollViewLegend;
                } else {
                    // Outside Android, everything is rebuilt, including a new navigator, whose
                    // preview chart must then be assigned again.
                    Content = GetLayout (false);
                    AssignRangeNavigatorContent ();
                }
                

                // Resets the zoom to half the range, starting at the position the view model
                // worked out for the new dates.
                chart.PrimaryAxis.ZoomFactor = 0.5;
                chart.PrimaryAxis.ZoomPosition = viewModel.zoomPositionStart;

                viewModel.IsEnabledRangeNavigator = true;
                // Cleared last, so range events from the rebuild are ignored until the chart and
                // navigator are settled.
                viewModel.ignoreDatesChangedEvents = false;
           
            });
        }

        /// <summary>
        /// Picks a series type per selected signal from its point type and, for continuous signals,
        /// from the chosen statistic. It then installs a new value axis carrying the no-data strip
        /// line.
        /// </summary>
        private void ComputeGraphTypeAndSetSecondaryAxis (BelroFen.ViewModels.GraphsVM viewModel)
    {
            for (int i = 0; i < SignalWithRealTime.SignalsSelectedCount; i++)
    {
                switch (ViewModels.GraphsVM.pointType [i]) {
                case TipoPunto.Continuo:
                    // A null view model means the first build, before any statistic is selected.
                    if (viewModel == null ) {
                        chartSeriesType [i] = ChartSeriesType.FastLine;
                    } else
    {
                        // Standard deviation and range give a low and high value per point, so
                        // they need the band series.
                        if (viewModel.selectedStatisticSeries [i] == StatisticFields.StdDesviation ||
                           viewModel.selectedStatisticSeries [i] == StatisticFields.Range)
    {
                            chartSeriesType [i] = ChartSeriesType.RangeArea;
                        }
                        else
    {
                            if (viewModel.selectedStatisticSeries [i] == StatisticFields.Count)
    {
                                chartSeriesType [i] = ChartSeriesType.StepLine;
                            }
                            else
    {
                                chartSeriesType [i] = ChartSeriesType.FastLine;
                            }
                        }
                    }
                    break;
                case TipoPunto.Puntual:
                case TipoPunto.Tritonado:
                    chartSeriesType [i] = ChartSeriesType.StepLine;
                    break;
                // Other point types keep whatever type the array already holds for that index.
                default:
                    break;
                }
            }
              
            // A new axis is created each time, with automatic padding, and the same shared strip
            // line object is moved onto it.
            secondaryAxis = new NumericalAxis () {
                RangePadding = NumericalPadding.Auto
            };
            secondaryAxis.StripLines.Add (noDataStripLine);
            chart.SecondaryAxis = secondaryAxis;

        }
    }
}
