/*
 * Defines a list cell for one recent search: a white horizontal row with the bound searchText on
 * the left and a fixed recents icon pushed to the right. Taps go through the MR.Gestures cell to
 * the bound TapCommand.
 */
using Xamarin.Forms;

namespace BelroFen.Controls
{
	public class RecentsViewCell : MR.Gestures.ViewCell
	{
		public RecentsViewCell()
		{
			// The item bound to this cell must expose a property named TapCommand for a tap to run
			// anything.
			this.SetBinding(TappedCommandProperty, "TapCommand");

			// A new AppSettings is created for each cell only to read its normal style id.
			var Settings = new BelroFen.Services.Settings.AppSettings();

			var searchText = new Xamarin.Forms.Label
			{
				StyleId = Settings.StyleIdNormal,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center
			};
			searchText.SetBinding(Label.TextProperty, "searchText");

			var recent = new Xamarin.Forms.Image { Source = "recientes", VerticalOptions = LayoutOptions.Center, HeightRequest = 40 };

			// EndAndExpand lets this stack take the row's spare width, which keeps the icon at the
			// right edge.
			var findImageStack = new Xamarin.Forms.StackLayout { Padding = new Thickness(0, 0, 10, 0), Spacing = 0, Margin = 0, VerticalOptions = LayoutOptions.Center, HorizontalOptions = Xamarin.Forms.LayoutOptions.EndAndExpand,
				Children = { recent }
			};

			var descriptionStack = new Xamarin.Forms.StackLayout { Spacing = 0, Margin = 0, Padding = new Thickness(15, 0, 0, 0), VerticalOptions = LayoutOptions.Center,
				Children = { searchText }
			};

			var mainStack = new Xamarin.Forms.StackLayout
			{
				Children = { descriptionStack, findImageStack },
				Spacing = 0,
				Padding = 0,
				Margin = 0,
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center
			};

			View = mainStack;
		}
	}
}
