/*
 * Builds a one-line search result cell that shows the context's Nombre value in a medium,
 * light-styled gray label inside a horizontal row that fills the available width.
 */
using BelroFen.Services.Settings;

using Xamarin.Forms;

using SMFramework.Styles;

namespace BelroFen.Controls
{
    public class SearchCellViewHierarchy : ViewCell
    {
        public SearchCellViewHierarchy()
        {
            // AppSettings is created here only to supply the light style id for the label.
            IAppSettings _appSettings = new AppSettings();

            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                StyleId = _appSettings.StyleIdLight,
                TextColor = Colors.Grey4c,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var stackInformation = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                        label
                }
            };

            label.SetBinding(Label.TextProperty, "Nombre");

            View = stackInformation;
        }
    }
}
