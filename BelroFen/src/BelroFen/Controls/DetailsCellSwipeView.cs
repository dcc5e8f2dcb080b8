/*
 * Builds the cell for a swipe "Details" action: an icon above a localized "Details" caption,
 * centered in a frame whose background comes from SwipeViewBackgroundColor. The icon and the
 * caption show or hide together through the same SwipeDetailsVisibility binding. The constructor
 * hands the whole layout to DetailsOption and uses the padded stack it returns as the cell's View.
 */
using BelroFen.Services.Settings;
using Xamarin.Forms;
using ZXing;
using BelroFen.Helpers;
using BelroFen.Resources;
using SMFramework.Styles;

namespace BelroFen.Controls
{
	public class DetailsCellSwipeView : ViewCell
	{
		public Xamarin.Forms.Frame frameDetails;

		public DetailsCellSwipeView()
		{
			IAppSettings appSettings = new AppSettings();
			StackLayout gridWrapper = DetailsOption(appSettings);
			View = gridWrapper;
		}

		/// <summary>
		/// Builds the layout and, as a side effect, assigns the public frameDetails field, which
		/// stays null until this runs; the constructor calls it once.
		/// </summary>
		protected StackLayout DetailsOption(IAppSettings appSettings)
		{
			var image = new Image
			{
				Source = "ic_details",

				// Center image
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			image.SetBinding(VisualElement.IsVisibleProperty, "SwipeDetailsVisibility");

			// On tablets the icon gets a fixed 30 by 25 size; on other idioms no size is
			// requested.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				image.WidthRequest = 30;
				image.HeightRequest = 25;
			}

            Label label = new Label
            {
                StyleId = appSettings.StyleIdLight,

                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),

                // Text color
                TextColor = Color.White,

                // Text align for horizontal
                HorizontalTextAlignment = TextAlignment.Center,

                // Center text
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,

                Text = AppResources.Details
            };
            label.SetBinding(VisualElement.IsVisibleProperty, "SwipeDetailsVisibility");

            var aStackDetails = new StackLayout
			{
				Padding = 0,
				Orientation = StackOrientation.Vertical,

				Children = {
					image,
					label
				}
			};

			// The initial gray background is only a fallback until the SwipeViewBackgroundColor
			// binding on the next line resolves.
			frameDetails = new Frame() { Padding = new Thickness(0, 0, 0, 0), BackgroundColor = Color.Gray.Lighter().Lighter(), HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = aStackDetails};
			frameDetails.SetBinding(Frame.BackgroundColorProperty, "SwipeViewBackgroundColor");

			// The outer stack uses the same 2, 2, 0, 3 padding as the other cells, so this swipe
			// option lines up with the row it belongs to.
			StackLayout byStackViewBorder = new StackLayout
			{
				Padding = new Thickness(2, 2, 0, 3),
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,

				Children = { frameDetails }
			};

			return byStackViewBorder;
		}
	}
}
