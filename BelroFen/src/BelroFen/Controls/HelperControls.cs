/*
 * Builds reusable Xamarin.Forms views: 100 by 2 separator bars, either black or in a given color,
 * and a centered no-data panel that shows an image above a large gray label. The label's style id
 * comes from the passed IAppSettings. An optional height fixes the whole panel's height and gives
 * the image what is left after subtracting the label's large named font size.
 */
using Xamarin.Forms;
using BelroFen.Services.Settings;

namespace BelroFen.Controls
{
	public class HelperControls
	{
		public static Xamarin.Forms.BoxView Separator()
		{
			var sep = new Xamarin.Forms.BoxView()
			{
				WidthRequest = 100,
				HeightRequest = 2,
				Color = Xamarin.Forms.Color.Black,
			};
			return sep;
		}

		public static Xamarin.Forms.BoxView Separator(Xamarin.Forms.Color color)
		{
			var sep = new Xamarin.Forms.BoxView()
			{
				WidthRequest = 100,
				HeightRequest = 2,
				Color = color,
			};
			return sep;
		}

		public static StackLayout GetNoDataStackLayout(IAppSettings iAppSettings, string imageSource, string noDataText, int heightNoDataStack = 0)
		{
			var noDataImage = new Xamarin.Forms.Image
			{
				Source = imageSource,
			};

			var lblNoData = new Xamarin.Forms.Label
			{
				Text = noDataText,
				StyleId = iAppSettings.StyleIdNormal,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label)),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.Gray.Lighter()
			};

			var imageNoData = new Xamarin.Forms.StackLayout
			{
				Children =
				{
					lblNoData,
				},
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			var stackNoData = new Xamarin.Forms.StackLayout
			{
				Children =
				{
					noDataImage,
					lblNoData,
				},
				Padding = new Thickness(20, 0, 20, 0),
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			// Zero means no fixed height, so layout sizes both views; for example, a height of 300
			// with a large named size of 20 gives the panel 300 and the image 280.
			if (heightNoDataStack != 0)
			{
				noDataImage.HeightRequest = heightNoDataStack - Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label));
				stackNoData.HeightRequest = heightNoDataStack;
			}

			return stackNoData;
		}

	}
}
