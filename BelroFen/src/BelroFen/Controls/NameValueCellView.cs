/*
 * Builds a list cell that shows an item's name and value side by side as gray text on white. The
 * two labels are bound by path to "name" and "value" on the cell's binding context. Each label
 * sits in its own padded white StackLayout. The two stacks fill a two-column grid whose gray
 * background shows through the one-unit column spacing as a thin divider.
 */
using BelroFen.Services.Settings;
using Xamarin.Forms;

namespace BelroFen.Controls
{
    public class NameValueCellView : ViewCell
    {
        public NameValueCellView()
        {
            // A new AppSettings is created for each cell only to read StyleIdNormal for both
            // labels.
            var appSettings = new AppSettings();

            var lblNombre = new Label
            {
                StyleId = appSettings.StyleIdNormal,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Gray,
                BackgroundColor = Color.White,
            };
            // The path is lower-case "name", so the bound object needs a property spelled exactly
            // that way.
            lblNombre.SetBinding(Label.TextProperty, "name");

            // The white stack covers the grid's gray background, so gray shows only in the spacing
            // between columns.
            var stackName = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5),
                Children =
                {
                    lblNombre
                }
            };

            var lblValue = new Label
            {
                StyleId = appSettings.StyleIdNormal,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Gray,
                BackgroundColor = Color.White,
            };
            lblValue.SetBinding(Label.TextProperty, "value");

            var stackValue = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5),
                Children =
                {
                    lblValue
                }
            };

            // Star widths are relative: on a 301-unit-wide cell, the 1-unit column spacing leaves
            // 300, which splits into 90 for the name and 210 for the value.
            var mainStack = new Grid
            {
                ColumnSpacing = 1,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star)},
                },
                BackgroundColor = Color.Gray,
            };
            // Column 0 holds the name and column 1 the value, both in row 0.
            mainStack.Children.Add(stackName, 0, 0);
            mainStack.Children.Add(stackValue, 1, 0);

            View = mainStack;
        }
    }
}
