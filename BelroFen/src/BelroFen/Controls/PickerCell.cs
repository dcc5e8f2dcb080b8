/*
 * Builds a list row with a gray title label beside a Picker filled from the given strings, laid
 * out horizontally. The picker is kept in the public picker field, so its items and selection can
 * be read or changed after construction.
 */
using System;
using BelroFen.Helpers;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using Xamarin.Forms;

namespace BelroFen.Controls
{
    /// <summary>
    /// Elemento de la lista (cell) que simula un Picker al estar definido como un ViewCell
    /// </summary>
    public class PickerCell : ViewCell
    {
        public Picker picker;
        public PickerCell(string title, string[] comboValues)
        {
            // Created but not read anywhere in this constructor.
            var appSettings = new AppSettings();

            var lblTitle = new Label
            {
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = title
            };

            picker = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = Device.Idiom == TargetIdiom.Phone ? 100 : 100,
            };

            // Items keep the order of comboValues; a null array throws here, outside the try
            // block.
            foreach (var item in comboValues)
            {
                // A failure on one item shows the communication error message, with 2000 as its
                // second argument, and moves on. The picker can then hold fewer entries than
                // comboValues.
                try
                {
                    picker.Items.Add(item);
                }
                catch (Exception)
                {
                    MessageHelper.ShowErrorMessage(AppResources.CommunicationError, 2000);
                }
            }

            var mainStack = new StackLayout
            {
                Padding = new Thickness(15, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                    {
                        lblTitle,
                        picker
                    },
            };

            View = mainStack;
        }
    }
}
