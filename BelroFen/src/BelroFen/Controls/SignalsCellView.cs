/*
 * Builds the list cell for a signal. It reuses the name, description and separator builders from
 * SignalsCellWithoutRTView, so both kinds of signal cell share those parts, and it adds
 * right-aligned real-time moment and value labels. A first grid pairs the name with the moment and
 * a second grid pairs the description with the value. Both grids go into a padded data stack
 * placed right of a vertical separator inside a light grey frame. Every real-time element shows
 * only while the bound IsVisibleRealTime is true.
 */
using BelroFen.Services.Settings;
using SMFramework.Styles;
using Xamarin.Forms;

namespace BelroFen.Controls
{
	public class SignalsCellView : ViewCell
	{
		/// <summary>
		/// Holds the padded two-row data stack that the constructor builds.
		/// </summary>
		StackLayout wrapperData;

		public SignalsCellView()
		{
			var appSettings = new AppSettings();

			// The shared helpers receive the same AppSettings, so both cell kinds get the same
			// StyleId tags for their name and description.
			StackLayout stkMomentDescription = SignalsCellWithoutRTView.GetWrapperName(appSettings);
			StackLayout stkValueGeneralDescription = SignalsCellWithoutRTView.GetWrapperDescription(appSettings);

			var lblMomentValueRealTime = new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.Grey4c, StyleId = appSettings.StyleIdLight, HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.EndAndExpand };
			var lblValueRealTime = new Label() { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Colors.MainColor, StyleId = appSettings.StyleIdLight, HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.EndAndExpand };
			// Once the context supplies RealTimeValueColor, this colour binding replaces the
			// MainColor set in the initializer.
			lblValueRealTime.SetBinding(Label.TextColorProperty, "RealTimeValueColor");

			StackLayout stkMomentValueRealTime = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand };
			stkMomentValueRealTime.Children.Add(lblMomentValueRealTime);

			StackLayout stkValueRealTime = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.EndAndExpand };
			stkValueRealTime.Children.Add(lblValueRealTime);

			lblValueRealTime.SetBinding(Label.TextProperty, "ValueWithFormat", BindingMode.TwoWay);
			lblMomentValueRealTime.SetBinding(Label.TextProperty, "MomentWithFormat", BindingMode.TwoWay);
			lblMomentValueRealTime.HorizontalTextAlignment = TextAlignment.End;
			lblValueRealTime.HorizontalTextAlignment = TextAlignment.End;

			// All four real-time elements bind to the same flag, so the labels and their stacks
			// are hidden together and only the name and description columns stay in view.
			lblMomentValueRealTime.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleRealTime");
			lblValueRealTime.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleRealTime");
			stkMomentValueRealTime.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleRealTime");
			stkValueRealTime.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleRealTime");



			var grdFirstRow = new Grid() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			// Two equal star columns split the first row evenly, so a 300-unit width gives 150 to
			// the name and 150 to the moment.
			grdFirstRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grdFirstRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var grdSecondRow = new Grid() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			grdSecondRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// Stars of 1 and 0.5 give two thirds to the description and one third to the value, so
			// a 300-unit width splits into 200 and 100.
			grdSecondRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

			grdFirstRow.Children.Add(stkMomentDescription, 0, 0);
			grdFirstRow.Children.Add(stkMomentValueRealTime, 1, 0);
			grdSecondRow.Children.Add(stkValueGeneralDescription, 0, 0);
			grdSecondRow.Children.Add(stkValueRealTime, 1, 0);

			// The separator comes from the shared helper and sits to the left of the data.
			StackLayout verticalSeparator = SignalsCellWithoutRTView.GetVerticalSeparator();

			StackLayout stackFirstRow = new StackLayout() { HorizontalOptions = LayoutOptions.StartAndExpand };
			stackFirstRow.Children.Add(grdFirstRow);

			StackLayout stackSecondRow = new StackLayout() { HorizontalOptions = LayoutOptions.StartAndExpand };
			stackSecondRow.Children.Add(grdSecondRow);

			wrapperData = new StackLayout
			{
				Padding = 5,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					stackFirstRow,
					stackSecondRow
				}
			};

			// Spacing and padding of zero let the separator sit flush against the frame edge and
			// against the data stack.
			var wrapper = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Padding = 0,
				Children = { verticalSeparator, wrapperData }
			};

			// A frame with zero padding and no shadow forms the card, and its grey is lightened
			// twice for a pale background.
			var frame = new Frame
			{
				Padding = 0,
				BackgroundColor = Color.Gray.Lighter().Lighter(),
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = wrapper
			};

			// The outer padding is 2 left, 2 top, 0 right and 3 bottom, which leaves a small
			// transparent gap between cards in the list.
			var mainWrapper = new StackLayout
			{
				Padding = new Thickness(2, 2, 0, 3),
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					frame,
				}
			};

			View = mainWrapper;
		}
	}
}
