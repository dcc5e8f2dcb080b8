/*
 * Builds the list cell for one notification from code. The top row is a grid that gives the
 * description three quarters of the width and the date one quarter. Below it sits a status row
 * with a bound image and a status text. Both rows are wrapped in a light grey frame with outer
 * padding. Every label and the image read their values through bindings to the cell's
 * BindingContext, which is the item of the list row.
 */
using Humanizer;
using BelroFen.Services.Settings;
using SMFramework.Styles;
using Xamarin.Forms;

namespace BelroFen.Controls
{
	public class NotificationCellView : ViewCell
	{
		public NotificationCellView()
		{
			// A new AppSettings is made for each cell and supplies the StyleId strings that tag
			// the light and normal labels.
			var appSettings = new AppSettings();
			var lblDate = new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.Grey4c, StyleId = appSettings.StyleIdLight, HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.EndAndExpand };

			StackLayout stkDate = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand };
			stkDate.Children.Add(lblDate);

			var lblDescription = new Label() { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Colors.Grey4c, StyleId = appSettings.StyleIdNormal, HorizontalOptions = LayoutOptions.StartAndExpand };

			StackLayout stkDescription = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
			stkDescription.Children.Add(lblDescription);

			// The image view comes from DeviceHelper, and its bindable source property comes from
			// GetImageSourceProperty further down, so the two helpers must refer to the same
			// control type.
			var colorNoLeido = BelroFen.Helpers.DeviceHelper.GetImageObject();
			colorNoLeido.VerticalOptions = LayoutOptions.CenterAndExpand;
			// The main colour is painted behind the image, so it shows wherever the bound image is
			// transparent or not yet loaded.
			colorNoLeido.BackgroundColor = Colors.MainColor;
			var lblStatus = new Label() { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Colors.MainColor, StyleId = appSettings.StyleIdNormal, VerticalOptions = LayoutOptions.CenterAndExpand };

			StackLayout stkStatus = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
			stkStatus.Children.Add(colorNoLeido);
			stkStatus.Children.Add(lblStatus);

			// This stack holds only the status row, and EndAndExpand pushes it to the bottom of
			// the vertical stack that contains it.
			StackLayout stkHorion = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.EndAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			stkHorion.Children.Add(stkStatus);

			// Property names are plain strings resolved against each item's BindingContext, so
			// renaming a model property leaves the matching label empty without any compile error.
			lblDescription.SetBinding(Label.FontAttributesProperty, "DescripcionFontAttributes");
			colorNoLeido.SetBinding(BelroFen.Helpers.DeviceHelper.GetImageSourceProperty(), "image");
			lblDate.SetBinding(Label.TextProperty, "DateWithFormat");
			lblDescription.SetBinding(Label.TextProperty, "Descripcion");
			lblStatus.SetBinding(Label.TextProperty, "StatusDescripcion");

			Grid stkwrapperData = new Grid() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			// Star widths are ratios, so 0.75 to 0.25 splits a 400-unit row into 300 for the
			// description and 100 for the date.
			stkwrapperData.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
			stkwrapperData.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

			stkwrapperData.Children.Add(stkDescription, 0, 0);
			stkwrapperData.Children.Add(stkDate, 1, 0);

			// Stacks the description/date grid first and the status row beneath it.
			StackLayout stkDescriptionStatus = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };

			stkDescriptionStatus.Children.Add(stkwrapperData);
			stkDescriptionStatus.Children.Add(stkHorion);

			var stkWrapper = new StackLayout
			{
				Padding = 5,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					stkDescriptionStatus,
				}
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
				Content = stkWrapper
			};

			// The outer padding is 2 left, 2 top, 0 right and 3 bottom, which leaves a small
			// transparent gap between consecutive cards.
			var wrapper = new StackLayout
			{
				Padding = new Thickness(2, 2, 0, 3),
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					frame,
				}
			};

			View = wrapper;
		}
	}
}
