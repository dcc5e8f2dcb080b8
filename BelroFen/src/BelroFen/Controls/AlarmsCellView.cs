/*
 * Builds a list cell that shows one alarm as two rows inside a light grey frame. The top row pairs
 * a severity image and the bound "Pid" text with a right-aligned formatted date. The bottom row
 * pairs the bound "Description" text with a formatted value whose color also comes from the
 * binding context. All shown content comes from bindings, so the cell stores no alarm data itself.
 * Each row is a two-column grid wrapped in a stack layout, and both rows sit inside a frame and an
 * outer padded stack that becomes the cell's View.
 */
using BelroFen.Services.Settings;
using SMFramework.Styles;
using Xamarin.Forms;
using BelroFen.Helpers;
using BelroFen.Managers;

namespace BelroFen.Controls
{
    public class AlarmsCellView : ViewCell
    {
        private StackLayout wrapperData;
        View imgSeverity;

        public AlarmsCellView()
        {
            // A new AppSettings is created for each cell, and only its StyleIdLight is read here,
            // to style every label.
            IAppSettings appSettings = new AppSettings();

            Label lblDate = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Grey4c,
                StyleId = appSettings.StyleIdLight,

                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };


            Label lblTime = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Grey4c,
                StyleId = appSettings.StyleIdLight,

                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            // Whatever their names suggest, lblDate shows the context's Pid and lblTime shows its
            // Description; they are the left-hand texts of the top and bottom rows.
            lblDate.SetBinding(Label.TextProperty, "Pid");
            lblTime.SetBinding(Label.TextProperty, "Description");

            //FECHA
            Label lblSignalDate = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Grey4c,
                StyleId = appSettings.StyleIdLight,

                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            Label lblSignalName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Colors.MainColor,
                StyleId = appSettings.StyleIdLight,

                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            // lblSignalDate is the top-right text and lblSignalName the bottom-right value; the
            // ValueColor binding replaces the MainColor set in the initializer once it resolves.
            lblSignalDate.SetBinding(Label.TextProperty, "DateWithFormat", BindingMode.TwoWay);
            lblSignalName.SetBinding(Label.TextProperty, "ValueWithFormat", BindingMode.TwoWay);
            lblSignalName.SetBinding(Label.TextColorProperty, "ValueColor");

            // The severity image is a square whose side is AlarmManager.SEVERITY_IMAGE_SIZE.
            var imageSize = AlarmManager.SEVERITY_IMAGE_SIZE;

            // DeviceHelper supplies both the image view and the property its source is bound
            // through, so the ImgSeverity binding targets whatever property that helper returns.
            this.imgSeverity = DeviceHelper.GetImageObject();
            this.imgSeverity.WidthRequest = imageSize;
            this.imgSeverity.HeightRequest = imageSize;
            this.imgSeverity.SetBinding(DeviceHelper.GetImageSourceProperty(), "ImgSeverity");

            var aStackA = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, Orientation = StackOrientation.Horizontal, Children = { imgSeverity, lblDate } };
           

            var aStackEnd = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children = {lblSignalDate}
            };


            var aStackB = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { lblTime } };
            
            var aStackStart = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = {lblSignalName}
            };

            // Two 1-star columns split the top row evenly, so at 300 wide the image and Pid get
            // 150 and the date gets 150.
            var gridWrapper = new Xamarin.Forms.Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            gridWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // Columns of 1 and 0.5 stars give the left text two thirds and the value one third, so
            // 300 wide becomes 200 and 100.
            var gridDataWrapper = new Xamarin.Forms.Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            gridDataWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridDataWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });
            // Children.Add takes column then row, so each grid holds one row, with the left stack
            // in column 0 and the right stack in column 1.
            gridWrapper.Children.Add(aStackA, 0, 0);
            gridWrapper.Children.Add(aStackEnd, 1, 0);
            gridDataWrapper.Children.Add(aStackB, 0, 0);
            gridDataWrapper.Children.Add(aStackStart, 1, 0);


            var aStackWrapper = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, Children = { gridWrapper } };
            var aStackDataWrapper = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, Children = { gridDataWrapper } };

            // wrapperData holds both rows and adds 5 units of padding around them inside the
            // frame.
            wrapperData = new StackLayout { Padding = 5, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { aStackWrapper, aStackDataWrapper } };

            // The frame has zero padding, so the spacing around the content comes only from
            // wrapperData; the background is gray lightened twice.
            var innerWrappper = new Frame() { Padding = new Thickness(0, 0, 0, 0), BackgroundColor = Color.Gray.Lighter().Lighter(), HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = wrapperData };

            // The transparent outer stack pads 2 left, 2 top, 0 right and 3 bottom, which leaves a
            // gap around the frame between neighbouring cells.
            StackLayout byStackView = new StackLayout
            {
                Padding = new Thickness(2, 2, 0, 3),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Children = { innerWrappper }
            };

            View = byStackView;
        }

		// Helper method to convert a byte array to ImageSource.
		private ImageSource ConvertToImageSource(byte[] value)
		{
			// Return null for a null value.
			if (value == null) { return null; }
			// Capture the byte array variable for use inside lambda.
			byte[] bytes = value;
			// FromStream takes a factory, so every load of the source opens a new MemoryStream
			// over the same captured array.
			return ImageSource
			  .FromStream(() => new System.IO.MemoryStream(bytes));
		}
   }
}
