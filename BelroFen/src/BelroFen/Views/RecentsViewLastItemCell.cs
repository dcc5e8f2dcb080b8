/*
 * Builds one list cell: a gray label with the localized DeleteRecents text, centred vertically
 * inside a white horizontal row.
 */
using Xamarin.Forms;
using BelroFen.Resources;
using BelroFen.Services.Settings;

namespace BelroFen.Views
{
	/// <summary>
	/// Creates the last view item of the Recents listview.
	/// </summary>
	public class RecentsViewLastItemCell : ViewCell
	{
		public RecentsViewLastItemCell()
		{
			var settings = new AppSettings();

			var lbl = new Label()
			{
				TextColor = Color.Gray,
				StyleId = settings.StyleIdLight,
				VerticalTextAlignment = TextAlignment.Center,
				Text = AppResources.DeleteRecents,
			};

			// The inner stack indents the label 15 units from the left. The outer stack centres
			// the row vertically within the cell.
			var innerStack = new StackLayout()
			{
				Spacing = 0,
				Children =  { lbl },
				Padding = new Thickness(15, 0, 0, 0)
			};

			var stack = new StackLayout()
			{
				Spacing = 10,
				BackgroundColor = Color.White,
				Children =
				{
					innerStack
				},
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center
			};

			View = stack;
		}
	}
}
