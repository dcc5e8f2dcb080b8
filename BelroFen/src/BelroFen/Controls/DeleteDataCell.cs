/*
 * Builds a list cell that shows a title and a value side by side, with a coloured vertical bar on
 * the left, and toggles a selection flag on each tap. The tap handler flips Selected and recolours
 * the bar and both labels together: MainColor when selected and noSelectedColor otherwise, so all
 * three share one colour after any tap. Selected is publicly settable, but assigning it directly
 * recolours nothing; only taps update the colours.
 */
using System;
using Xamarin.Forms;
using BelroFen.Services.Settings;
using BelroFen.Helpers;
using Acr.UserDialogs;
using BelroFen.Views;
using BelroFen.Managers;
using BelroFen.Models;
using SMFramework.Styles;

namespace BelroFen.Controls
{
    public class DeleteDataCell : ViewCell
    {
        BoxView verticalSeparator;
        Label lblTitle;
        Label lblValue;

        /// <summary>
        /// Starts false, which matches the noSelectedColor given to both labels and the bar in the
        /// constructor.
        /// </summary>
        public bool Selected { get; set; }

        public DeleteDataCell(string title, string value)
        {

            IAppSettings appSettings = new AppSettings();


            lblTitle = new Label
            {
                StyleId = appSettings.StyleIdNormal,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = title,
                BackgroundColor = Color.Transparent,


            };

            lblTitle.TextColor = Colors.noSelectedColor;


            
            StackLayout stckLblTitulo = new StackLayout
            {
                Padding = new Thickness(5,2,0,2),
                VerticalOptions = LayoutOptions.CenterAndExpand,

                Children =
                {
                    lblTitle
                    
                }
            };

            lblValue = new Label
            {
                StyleId = appSettings.StyleIdNormal,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
               
                Text = value,
                BackgroundColor = Color.Transparent,
            };

            lblValue.TextColor = Colors.noSelectedColor;
            

            StackLayout stckLblValue = new StackLayout
            {
                Padding = new Thickness(0,2,5,2),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,

                Children =
                {
                        lblValue

                }
            };

            

            

            // A bar 15 units wide that fills the cell's height; its colour is the visible sign of
            // selection.
            verticalSeparator = new BoxView
            {
                Color = Colors.noSelectedColor,
                WidthRequest = 15,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout stackSeparator = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    verticalSeparator
                }
            };

            // Horizontal row of bar, title and value. The value's EndAndExpand pushes it to the
            // right edge, and zero spacing lets the bar sit directly against the title's left
            // padding.
            var stackLayoutForm = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    stackSeparator,
                    stckLblTitulo,
                    stckLblValue
                }
            };


            // The handler recolours verticalSeparator, lblTitle and lblValue, which are all
            // assigned above before the event can fire.
            this.Tapped += DeleteDataCell_Tapped;

            View = stackLayoutForm;
        }

        void DeleteDataCell_Tapped(object sender, EventArgs e)
        {
            Selected = !Selected;

            var newColor = Selected ? Colors.MainColor : Colors.noSelectedColor;
            verticalSeparator.Color = newColor;
            lblTitle.TextColor = newColor;
            lblValue.TextColor = newColor;
        }
    }
}
