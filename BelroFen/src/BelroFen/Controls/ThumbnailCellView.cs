/*
 * Builds a bindable cell for a thumbnail tile: an image above a small, wrapped white title,
 * vertically centred between two transparent spacer boxes. Every height, the background colour and
 * the gesture commands are bound by property name to the cell's binding context (Height,
 * HeightImg, HeightWrapperImg, HeightTitle, HeightWithoutTitleAndImageDividedBy2, BackgroundColor,
 * TapCommand, DownCommand, UpCommand). The item model therefore computes the layout, and the cell
 * only places the pieces.
 */
using Xamarin.Forms;
using BelroFen.Services.Settings;
using BelroFen.Helpers;
using Acr.UserDialogs;
using BelroFen.Views;
using BelroFen.Managers;

namespace BelroFen.Controls
{
    public class ThumbnailCellView : ViewCell
    {

        DocumentManager documentManager = new DocumentManager();

        public ThumbnailCellView()
        {

            IAppSettings appSettings = new AppSettings();
            

            Label lblTitulo = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                StyleId = appSettings.StyleIdNormal,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,

            };
            lblTitulo.SetBinding(Label.TextProperty, "Nombre");
            // The label and its wrapping stack both bind HeightTitle, so the wrapper is exactly as
            // tall as the title area.
            lblTitulo.SetBinding(Label.HeightRequestProperty, "HeightTitle");
            MR.Gestures.StackLayout stckLblTitulo = new MR.Gestures.StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Children =
                {
                    lblTitulo
                }
            };
            stckLblTitulo.SetBinding(VisualElement.HeightRequestProperty, "HeightTitle");

            // DeviceHelper supplies both the image element and the source property to bind.
            // IconOrThumbnail is bound to whichever property that helper returns.
            var objImage = DeviceHelper.GetImageObject();
            objImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            objImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
            objImage.SetBinding(DeviceHelper.GetImageSourceProperty(),"IconOrThumbnail");
            StackLayout stckImage = new StackLayout
            {
                Padding = new Thickness(15,0,15,0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    objImage,
                    stckLblTitulo
                }
            };

            var boxTop = new BoxView { BackgroundColor = Color.Transparent};
            var boxBottom = new BoxView { BackgroundColor = Color.Transparent};
            // Both spacers take the same bound height, half of what remains after the title and
            // image, which keeps the content centred within the bound Height.
            boxTop.SetBinding(VisualElement.HeightRequestProperty, "HeightWithoutTitleAndImageDividedBy2");
            boxBottom.SetBinding(VisualElement.HeightRequestProperty, "HeightWithoutTitleAndImageDividedBy2");

            var stackLayoutForm = new MR.Gestures.StackLayout
            {
                Padding = 0,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    boxTop,
                    stckImage,
                    boxBottom
                }
            };
            stackLayoutForm.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            // Tap and long press bind to the same TapCommand, so either gesture runs the same
            // action.
            stackLayoutForm.SetBinding(MR.Gestures.StackLayout.TappedCommandProperty, "TapCommand");
            stackLayoutForm.SetBinding(MR.Gestures.StackLayout.LongPressedCommandProperty, "TapCommand");
            // Press and release are bound separately from tap, so they reach the model as their
            // own commands.
            stackLayoutForm.SetBinding(MR.Gestures.StackLayout.DownCommandProperty, "DownCommand");
            stackLayoutForm.SetBinding(MR.Gestures.StackLayout.UpCommandProperty, "UpCommand");
            stackLayoutForm.SetBinding(VisualElement.HeightRequestProperty, "Height");
            objImage.SetBinding(VisualElement.HeightRequestProperty, "HeightImg");
            stckImage.SetBinding(VisualElement.HeightRequestProperty, "HeightWrapperImg");


            View = stackLayoutForm;
        }
    }
}
