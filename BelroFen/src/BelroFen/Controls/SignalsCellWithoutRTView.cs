/*
 * Builds a signal list cell with a colored vertical bar on the left and, beside it, the signal's
 * PID above its description. The bar color and the PID text color both bind to SelectionColor, so
 * a change in selection recolors both. Three static helpers each build one piece and return it
 * wrapped in a stack layout. The constructor puts the bar and the text stack side by side in a
 * horizontal stack, inside a grey frame and an outer padded stack. The text bindings go through a
 * nested "signal" object on the binding context.
 */
using BelroFen.Services.Settings;
using SMFramework.Styles;
using Xamarin.Forms;

namespace BelroFen.Controls
{
    public class SignalsCellWithoutRTView : ViewCell
    {
        public SignalsCellWithoutRTView()
        {
            // The helpers take IAppSettings but read only StyleIdLight from it, to style their
            // labels.
            AppSettings appSettings = new AppSettings();

            //ID - TITLE
            StackLayout lblWrapperName = GetWrapperName(appSettings);

            //DESCRIPTION
            StackLayout lblWrapperDescription = GetWrapperDescription(appSettings);

            //Vertical Separator
            StackLayout vsWrapper = GetVerticalSeparator();

            //Stacklayout for separator and content
            var vsAndContentWrapper = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 0, // needed to avoid overlap between textlabel when scrolling
                Spacing = 0,
            };

            StackLayout wrapperBorderData = new StackLayout
            {
                Padding = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Children = {lblWrapperName, lblWrapperDescription }
            };

            // The order of these two lines matters: the separator is added first, so it sits at
            // the left edge of the horizontal stack.
            vsAndContentWrapper.Children.Add(vsWrapper);
            vsAndContentWrapper.Children.Add(wrapperBorderData);

            //Frame main usefull for no border problem in iOS
            Frame byFrameView = new Frame() { Padding = new Thickness(0, 0, 0, 0), BackgroundColor = Color.Gray.Lighter().Lighter(), HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = vsAndContentWrapper };

            //StackLayout main merely for equal margins
            StackLayout byStackView = new StackLayout
            {
                Padding = new Thickness(2, 2, 0, 3),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Children = { byFrameView }
            };

            View = byStackView;
        }

        /// <summary>
        /// Returns a 15-wide BoxView that fills the cell's height; the SelectionColor binding
        /// replaces its initial MainColor once it resolves.
        /// </summary>
        public static StackLayout GetVerticalSeparator()
        {
            var brdrVertical = new BoxView
            {
                Color = Colors.MainColor,
                WidthRequest = 15,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            brdrVertical.SetBinding(BoxView.ColorProperty, "SelectionColor");

            var wrapperVerticalBorder = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    brdrVertical
                }
            };

            return wrapperVerticalBorder;
        }

        /// <summary>
        /// Shows signal.PID; the SelectionColor binding overrides the Grey4c text color set in the
        /// initializer.
        /// </summary>
        public static StackLayout GetWrapperName(IAppSettings iAppSettings)
        {
            Label lblPointName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Grey4c,
                StyleId = iAppSettings.StyleIdLight,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand

            };
            lblPointName.SetBinding(Label.TextColorProperty, "SelectionColor");
            lblPointName.SetBinding(Label.TextProperty, "signal.PID");

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { lblPointName },
            };
        }

        /// <summary>
        /// Binds only the text, to the path "signal.Descripcion" exactly as written, so this label
        /// keeps its Grey4c color and is not recolored on selection.
        /// </summary>
        public static StackLayout GetWrapperDescription(IAppSettings iAppSettings)
        {
            Label lblPointName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Grey4c,
                StyleId = iAppSettings.StyleIdLight,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            lblPointName.SetBinding(Label.TextProperty, "signal.Descripcion");

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { lblPointName },
            };
        }
    }
}
