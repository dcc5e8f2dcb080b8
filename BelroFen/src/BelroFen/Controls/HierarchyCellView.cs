/*
 * Builds a list cell for a Hierarchy entry as one white horizontal row: an icon with a shortcut
 * badge overlaid on it, a bold gray label, and a trailing arrow. The icon, text, font attributes
 * and arrow visibility come from bindings on the cell's context. The shortcut badge is switched on
 * or off in code each time that context changes. Image views come from DeviceHelper and are
 * treated as CachedImage on Android and Image elsewhere.
 */
using FFImageLoading.Forms;

using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Services.Settings;

using SMFramework.Styles;

using Xamarin.Forms;

namespace BelroFen.Controls
{
    public class HierarchyCellView : ViewCell
    {
        /// <summary>
        /// Kept as a field so that OnBindingContextChanged can show or hide the shortcut badge
        /// after construction; it starts hidden.
        /// </summary>
        Xamarin.Forms.View imageShortcut;

        public HierarchyCellView()
        {
            // A new AppSettings is created for each cell only to read the label's style id.
            IAppSettings _appSettings = new AppSettings();

            var image = DeviceHelper.GetImageObject();
            image.VerticalOptions = LayoutOptions.Center;
            image.BackgroundColor = Colors.MainColor;

            var label = new Label
            {
                TextColor = Color.Gray,
                StyleId = _appSettings.StyleIdNormal,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            // The bound property is chosen by platform to match the image type: CachedImage on
            // Android, Image elsewhere. Both read the "Icon" path.
            image.SetBinding(Xamarin.Forms.Device.RuntimePlatform == "Android" ? 
                             CachedImage.SourceProperty : 
                             Image.SourceProperty, "Icon");
            label.SetBinding(Label.TextProperty, "Nombre");
            // Font attributes are bound too, so a context that supplies NombreFontAttributes
            // replaces the Bold set above.
            label.SetBinding(Label.FontAttributesProperty, "NombreFontAttributes");

            imageShortcut = DeviceHelper.GetImageObject();

            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                (imageShortcut as CachedImage).Source = "shortcut";
            else
                (imageShortcut as Image).Source = "shortcut";
            imageShortcut.IsVisible = false;

            // No layout bounds are set, so both images sit at the layout's origin and the badge,
            // added second, is drawn on top of the icon.
            var stackImage = new AbsoluteLayout
            {
                Padding = new Thickness(0, 10),
                BackgroundColor = Color.White,
                Children =
                {
                    image,
                    imageShortcut
                }
            };

            var imageArrow = DeviceHelper.GetImageObject();
            imageArrow.VerticalOptions = LayoutOptions.CenterAndExpand;

            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                (imageArrow as CachedImage).Source = "ic_siguiente_red_24dp";
            else
                (imageArrow as Image).Source = "ic_siguiente_red_24dp";
            
            imageArrow.BackgroundColor = Color.Gray.Lighter();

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

            // The arrow column's visibility follows the context's IsVisibleArrow; when it is
            // hidden, the row holds only the icon and the label.
            stackImageArrow.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleArrow");

            var stack = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
            };
            stack.Children.Add(stackImage);
            stack.Children.Add(label);
            stack.Children.Add(stackImageArrow);

            View = stack;
        }

        /// <summary>
        /// Only a Hierarchy context with IsShortcut true shows the badge; any other context, null
        /// included, hides it. Without the else branch, a badge shown for one context would stay
        /// visible after the context changes.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            var favorite = BindingContext as Hierarchy;
            if (favorite != null && favorite.IsShortcut)
            {
                imageShortcut.IsVisible = true;
            }
            else
            {
                imageShortcut.IsVisible = false;
            }

            base.OnBindingContextChanged();
        }

    }
}
