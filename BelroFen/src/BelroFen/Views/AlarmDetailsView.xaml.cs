/*
 * Builds the alarm details page in code. A one-column ExtendedGrid is bound to "DataGridData" on
 * the page's binding context and draws each item with a NameValueCellView. The grid sits under
 * networkStatusWrapper and a Gradient_Stack inside a white stack, which is wrapped in a
 * ScrollView. The constructor builds the whole tree once.
 */
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Services.Settings;
using SMFramework.Controls;
using SMFramework.Interfaces;
using SMFramework.Styles;
using SMFramework.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using XLabs.Ioc;

namespace BelroFen.Views
{
    public class AlarmDetailsView : SellaNorBaseContentPage
    {
        BelroFen.Controls.ExtendedGrid dataGrid;
        StackLayout wrapper;
        ScrollView scrollView;
        /// <summary>
        /// Created here rather than injected; GetLabelContent reads its StyleIdLight.
        /// </summary>
        IAppSettings _appSettings = new AppSettings();

        public AlarmDetailsView()
        {
            Content = GetLayout();
        }

        private View GetLayout()
        {

            // MaxNumberItemsPerRow = 1 puts every item on its own row, so the items read as a
            // vertical list. The gray background can show through the 1-unit row spacing and the
            // padding on the top and sides.
            dataGrid = new ExtendedGrid
            {
                BackgroundColor = Color.Gray,
                MaxNumberItemsPerRow = 1,
                RowSpacing = 1,
                Padding = new Thickness(1, 1, 1, 0),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            dataGrid.ItemTemplate = new DataTemplate(typeof(NameValueCellView));
            // The path resolves against the page's BindingContext, so whatever context is assigned
            // must expose DataGridData for any rows to appear.
            dataGrid.SetBinding(ExtendedGrid.ItemsSourceProperty, "DataGridData");

            StackLayout dataStackLayout = new StackLayout()
            {
                Margin = 0,
                Spacing = 0,
                Padding = new Thickness(3, 0, 3, 0),
                Children = { dataGrid }
            };

            wrapper = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Children = { networkStatusWrapper, new Gradient_Stack(), dataStackLayout }
            };


            // Wrapping everything in a ScrollView lets a long item list scroll with the header
            // strips.
            scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = wrapper
            };

            return scrollView;
        }

        /// <summary>
        /// Returns an empty, right-aligned grey label with the light style id; callers set its
        /// text.
        /// </summary>
        private Label GetLabelContent()
        {
            var label = new Label
            {
                StyleId = _appSettings.StyleIdLight,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Colors.Grey4c,
            };

            return label;
        }
    }
}
