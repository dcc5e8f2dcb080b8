/*
 * Builds a search result cell as one white horizontal row. Two labels bound to PID and Descripcion
 * are stacked vertically on the left, and a gray-backed arrow image sits on the right. Unlike the
 * hierarchy cell, the arrow has no visibility binding, so it is always shown.
 */
using FFImageLoading.Forms;

using BelroFen.Helpers;
using BelroFen.Services.Settings;

using SMFramework.Styles;

using Xamarin.Forms;

namespace BelroFen.Controls
{
    public class SearchCellViewSignals : ViewCell
    {
        public SearchCellViewSignals()
        {
            IAppSettings _appSettings = new AppSettings();

            // The PID line uses Micro size and the description uses Small, so the identifier reads
            // as a smaller caption above the description.
            var lblNombre = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Colors.Grey4c,
                StyleId = _appSettings.StyleIdLight,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var lblDescripcion = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Grey4c,
                StyleId = _appSettings.StyleIdLight,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            lblNombre.SetBinding(Label.TextProperty, "PID");
            lblDescripcion.SetBinding(Label.TextProperty, "Descripcion");

            // Each label gets its own StackLayout. Both wrappers are stacked vertically in
            // stackTextThree, whose padding of 10 applies on every side.
            var stackText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    lblNombre
                }
            };

            var stackTextDos = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    lblDescripcion
                }
            };

            var stackTextThree = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    stackText,
                    stackTextDos
                }
            };

            // The source is set through the platform-specific type, because the helper's image
            // object is treated as a CachedImage on Android and as an Image elsewhere.
            var imageArrow = DeviceHelper.GetImageObject();
            imageArrow.VerticalOptions = LayoutOptions.CenterAndExpand;

            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                (imageArrow as CachedImage).Source = "ic_siguiente_red_24dp";
            else
                (imageArrow as Image).Source = "ic_siguiente_red_24dp";

            imageArrow.BackgroundColor = Color.Gray.Lighter();

            // EndAndExpand aligns the arrow column to the end of the row, and 10 units of padding
            // above and below keep the arrow away from the row's edges.
            var stackImageArrow = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 10),
                Children =
                {
                    imageArrow
                }
            };

            var stack = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Children =
                {
                    stackTextThree,
                    stackImageArrow
                }
            };

            View = stack;
        }
    }
}
