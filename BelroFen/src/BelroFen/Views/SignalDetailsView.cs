/*
 * Builds a signal detail page entirely in code: a header with the signal's name, values and an
 * anomalies switch, a date-based line chart, an optional prediction row and a name/value grid, all
 * stacked inside a scroll view. Every displayed value comes from bindings against the page's
 * BindingContext, so the page holds no signal data of its own. The only logic runs when the
 * anomalies switch is toggled: the choice is written to app settings and, if a SignalDetailsVM is
 * bound, its graph is reloaded. Field initializers run before the constructor body, so
 * _appSettings already exists when the layout is built.
 */
namespace BelroFen.Views
{
	#region Using Directives

    using System;

    using Controls;

    using Helpers;

    using Resources;

    using Services.Settings;
    
    using SMFramework.Styles;

    using Syncfusion.SfChart.XForms;

    using Platform;

    using Xamarin.Forms;

    #endregion

    public class SignalDetailsView : SellaNorBaseContentPage
    {
        #region constructor

        public SignalDetailsView()
        {
            // The whole visual tree is created once here; later changes reach the UI only through
            // the bindings set up inside GetLayout.
            Content = GetLayout();
        }

        /// <summary>
        /// Sizes the chart to 45% of the screen height, rounded to an int, for example 1000 gives
        /// 450. If reading the screen size or converting throws, the error is logged and a fixed
        /// height is used instead: 600 on desktop, 300 otherwise.
        /// </summary>
        public int GetGraphHeight()
        {
            try
            {
                return Convert.ToInt32(Math.Round(SizeHelper.GetScreenHeight() * 0.45));
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);

                return Device.Idiom == TargetIdiom.Desktop ? 600 : 300;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Creates the controls, binds each one to a view-model property name, and nests them in
        /// stacks, so the property names below must match the bound view-model.
        /// </summary>
        private View GetLayout()
        {
            var lblSignalName = GetLabelContent();
            lblSignalName.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblSignalName.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            var lblRealTimeValue = GetLabelContent();
            var lblSignalValue = GetLabelContent();

            var lblDescripcion = GetLabelContent();
            var lblComentarios = GetLabelContent();
            lblDescripcion.HorizontalOptions = LayoutOptions.Fill;
            lblComentarios.HorizontalOptions = LayoutOptions.Fill;

            lblRealTimeValue.HorizontalOptions = LayoutOptions.StartAndExpand;
            // This overrides the Fill set a few lines above, so the description label ends up with
            // StartAndExpand.
            lblDescripcion.HorizontalOptions = LayoutOptions.StartAndExpand;

            lblSignalName.SetBinding(Label.TextProperty, "SignalName");
            lblRealTimeValue.SetBinding(Label.TextProperty, "RealTime");
            lblRealTimeValue.SetBinding(Label.TextColorProperty, "RealTimeValueColor");
            lblSignalValue.SetBinding(Label.TextProperty, "AdquisitionTime");
            lblDescripcion.SetBinding(Label.TextProperty, "Descripcion");
            lblComentarios.SetBinding(Label.TextProperty, "Comentarios");

            var lblComentariosDesc = GetLabelContent();
            lblComentariosDesc.Text = AppResources.SignalComentarios;
            lblComentariosDesc.StyleId = _appSettings.StyleIdBold;
            lblComentariosDesc.HorizontalOptions = LayoutOptions.Fill;
            lblComentarios.HorizontalOptions = LayoutOptions.Fill;
            var vmoreComments = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblComentariosDesc, lblComentarios } };
            // The caption and the comment text are shown or hidden together through the bound
            // IsVisibleComments flag.
            vmoreComments.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleComments");
            
            var lblSwitchTitle = GetLabelContent();
            lblSwitchTitle.Text = AppResources.Anomalies;
            lblSwitchTitle.HorizontalOptions = LayoutOptions.End;
            lblSwitchTitle.VerticalOptions = LayoutOptions.CenterAndExpand;

            // IsToggled is seeded from the stored setting before the Toggled handler is attached,
            // so building the page does not fire the handler or reload the graph.
            var switchAnomalies = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsToggled = _appSettings.AnomaliesEnabled
            };
            // Whether the user may flip the switch is controlled by the view-model, while its
            // on/off state starts from settings.
            switchAnomalies.SetBinding(VisualElement.IsEnabledProperty, "IsEnabledSwitch");
            switchAnomalies.Toggled += SwitchAnomalies_Toggled;

            var hStkLabels = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Children = { lblSignalName, lblSwitchTitle, switchAnomalies } };
            var hStkValues = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Children = { lblRealTimeValue, lblSignalValue } };
            // Vertical order is the header row, the values row, the description and then the
            // comments row.
            var stack = new StackLayout { Padding = new Thickness(10, 5, 10, 5), HorizontalOptions = LayoutOptions.FillAndExpand, Children = { hStkLabels, hStkValues, lblDescripcion, vmoreComments } };

            var chart = new SfChartExt
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = GetGraphHeight(),
            };
            // Zooming and panning are limited to the X (time) axis, so the value range stays as
            // the axis computes it.
            var behavior = new ChartZoomPanBehavior
            {
                ZoomMode = ZoomMode.X,
                EnableZooming = true,
                EnableDoubleTap = true,
                EnableSelectionZooming = true,
                EnablePanning = true,
            };
            chart.ChartBehaviors.Add(behavior);

            // The visible time window follows the bound StartDate and EndDate rather than being
            // derived from the data.
            primaryAxis = new DateTimeAxis();
            primaryAxis.SetBinding(DateTimeAxis.MinimumProperty, "StartDate");
            primaryAxis.SetBinding(DateTimeAxis.MaximumProperty, "EndDate");
            chart.PrimaryAxis = primaryAxis;

            var secondaryAxis = new NumericalAxis { RangePadding = NumericalPadding.Auto };
            chart.SecondaryAxis = secondaryAxis;
            // A strip line supplied by GraphsView is added to the value axis before any series is
            // attached.
            secondaryAxis.StripLines.Add(GraphsView.CreateNoDataStripLine());

            // Each item in LineData must expose XValue, YValue and ToolTip properties, which are
            // read for the point position and for the tooltip text.
            var lineSeries = new Controls.FastLineSeriesWithMarker();
            lineSeries.SetBinding(ChartSeries.ItemsSourceProperty, "LineData");
            lineSeries.SetBinding(ChartSeries.ColorProperty, "ChartColor");
            lineSeries.XBindingPath = "XValue";
            lineSeries.YBindingPath = "YValue";
            var templateStackLayout = new DataTemplate(() =>
            {
                var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                var nameLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                nameLabel.SetBinding(Label.TextProperty, "ToolTip");
                stackLayout.Children.Add(nameLabel);
                return stackLayout;
            });
            lineSeries.EnableTooltip = true;
            lineSeries.TooltipTemplate = templateStackLayout;
            // Every point gets a 5x5 red ellipse marker and its label is hidden, so point values
            // show only through the tooltip.
            lineSeries.DataMarker = new ChartDataMarker();
            lineSeries.DataMarker.ShowLabel = false;
            lineSeries.DataMarker.ShowMarker = true;
            lineSeries.DataMarker.MarkerType = DataMarkerType.Ellipse;
            lineSeries.DataMarker.LabelStyle.LabelPosition = DataMarkerLabelPosition.Center;
            lineSeries.DataMarker.MarkerWidth = 5;
            lineSeries.DataMarker.MarkerHeight = 5;
            lineSeries.DataMarker.MarkerColor = Color.Red;
            // Set so that the series reacts to property changes in its bound items and not only
            // when the collection is swapped.
            lineSeries.ListenPropertyChange = true;

            chart.Series.Add(lineSeries);

            // With a gray background, 1-unit row spacing and 1-unit padding (none at the bottom),
            // the gray shows through the gaps as thin separators between cells.
            dataGrid = new Controls.ExtendedGrid { BackgroundColor = Color.Gray, MaxNumberItemsPerRow = 1, RowSpacing = 1, Padding = new Thickness(1, 1, 1, 0), VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.FillAndExpand };
            dataGrid.ItemTemplate = new DataTemplate(typeof(Controls.NameValueCellView));
            dataGrid.SetBinding(Controls.ExtendedGrid.ItemsSourceProperty, "DataGridData");
            var layoutGrid = new StackLayout { Margin = 0, Padding = new Thickness(3, 0, 3, 0), Spacing = 0, Children = { dataGrid } };

            var overlay = new Gradient_Stack();
            var indicator = new ActivityIndicator { Color = Colors.MainColor, VerticalOptions = LayoutOptions.Center };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningActivity");
            // Binding visibility to the same flag as IsRunning keeps the indicator from taking
            // layout space when nothing is loading.
            indicator.SetBinding(IsVisibleProperty, "IsRunningActivity");

            var lblNextValue = GetLabelContent();
            lblNextValue.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
            lblNextValue.SetBinding(Label.TextProperty, "NextValue");
            lblNextValue.SetBinding(Label.TextColorProperty, "RealTimeValueColor");

            var lblPrediction = GetLabelContent();
            lblPrediction.Text = AppResources.Prediction;
            var predictedLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { lblPrediction, lblNextValue },
                Padding = new Thickness(10, 2.5, 0, 2.5)
            };
            // The prediction row appears only when the view-model reports a predicted value, and
            // its text shares the colour used for the real-time value.
            predictedLayout.SetBinding(IsVisibleProperty, "HasPredictedValue");

            // Child order sets the on-screen order from top to bottom: network status, overlay,
            // header, loading indicator, chart, prediction and grid.
            wrapper = new StackLayout { Padding = 0, Spacing = 0, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { networkStatusWrapper, overlay, stack, indicator, chart, predictedLayout, layoutGrid } };

            scrollView = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = wrapper };
            return scrollView;
        }

        /// <summary>
        /// Stores the new anomalies choice so it outlasts this page, then asks the bound view-model
        /// to rebuild the graph. With no BindingContext only the setting changes, and a
        /// BindingContext of another type would make the cast throw.
        /// </summary>
        private void SwitchAnomalies_Toggled(object sender, ToggledEventArgs e)
        {
            _appSettings.AnomaliesEnabled = e.Value;

            if(BindingContext != null)
                ((ViewModels.SignalDetailsVM)BindingContext).RechargeGraph();
        }

        /// <summary>
        /// Gives each label the shared defaults of grey text, the light style and EndAndExpand
        /// alignment; callers override alignment or style after creating it.
        /// </summary>
        private Label GetLabelContent()
        {
            Label lblCell = new Label { TextColor = Colors.Grey4c };
            lblCell.StyleId = _appSettings.StyleIdLight;
            lblCell.HorizontalOptions = LayoutOptions.EndAndExpand;
            return lblCell;
        }

        #endregion

        #region private members

        /// <summary>
        /// A new settings instance is created for each page and is used for style ids and for the
        /// anomalies flag that is read and written.
        /// </summary>
        IAppSettings _appSettings = new AppSettings();
        Controls.ExtendedGrid dataGrid;
        StackLayout wrapper;
        ScrollView scrollView;

        /// <summary>
        /// Kept as a field so the time axis can be reached after construction, though within this
        /// class it is only assigned.
        /// </summary>
        DateTimeAxis primaryAxis;
        #endregion
    }
}
