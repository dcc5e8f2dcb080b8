/*
 * Builds a tappable list row for one dashboard parameter. A two-row grid holds the formatted
 * IDWithIsRequired text over the Description. The bound Value follows, right-aligned, then an
 * arrow image. A tap on the row's outer stack queues work on the main thread. That work checks
 * that the binding context is a ParameterWebPart and awaits its literal or tag value editor,
 * chosen by the parameter's Type. The row shows any new value only through its Value binding.
 */
using System;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Services.Settings;
using Xamarin.Forms;

namespace BelroFen.Controls
{
    /// <summary>
    /// Celda para el listado de parámetros de una dashboard
    /// </summary>
    public class ParamWebPartCell : ViewCell
    {
        public ParamWebPartCell()
        {
            // Created but not read anywhere in this constructor.
            var appSettings = new AppSettings();


            // The recognizer is attached to the outer mainStack at the end of the constructor, not
            // to any single child.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += GestureRecognizer_Tapped;


            var lblDescription = new Label
            {
                TextColor = Color.Gray.Darker(),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Bound to FormattedTextProperty, so the source property has to supply a
            // FormattedString rather than plain text.
            lblDescription.SetBinding(Label.FormattedTextProperty, "IDWithIsRequired");

            var lblSubTitle = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            lblSubTitle.SetBinding(Label.TextProperty, "Description");


            var stackDescriptionAndSubtitle = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // With GridUnitType.Auto the 0.5 value has no effect; each row takes the height of its
            // label.
            stackDescriptionAndSubtitle.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0.5, GridUnitType.Auto)
            });
            stackDescriptionAndSubtitle.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0.5, GridUnitType.Auto)
            });

            stackDescriptionAndSubtitle.Children.Add(lblDescription, 0, 0);
            stackDescriptionAndSubtitle.Children.Add(lblSubTitle, 0, 1);

            var lblValue = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Gray.Darker(),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
            };
            lblValue.SetBinding(Label.TextProperty, "Value");


            // The branch below sets the same arrow source through CachedImage on Android and
            // through Image elsewhere, the concrete type each cast expects.
            var img = DeviceHelper.GetImageObject();
            img.VerticalOptions = LayoutOptions.CenterAndExpand;

            if (Device.RuntimePlatform == "Android")
            {
                (img as FFImageLoading.Forms.CachedImage).Source = "ic_siguiente_red_24dp";
            }
            else
            {
                (img as Xamarin.Forms.Image).Source = "ic_siguiente_red_24dp";
            }
            // The background is set on the image itself, so a light gray square shows behind the
            // arrow.
            img.BackgroundColor = Color.Gray.Lighter();

            var stackImageArrowView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0, 0, 10, 0),
                Children =
                {
                    img
                }
            };


            // The left padding is whichever of 20 or 15 DeviceHelper.ValueForDevice picks; top and
            // bottom are 5. The right is 0 because the arrow stack adds its own 10 on the right.
            var mainStack = new StackLayout
            {
                Padding = new Thickness(DeviceHelper.ValueForDevice(20, 15), 5, 0, 5),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    stackDescriptionAndSubtitle,
                    lblValue,
                    stackImageArrowView
                },
            };

            mainStack.GestureRecognizers.Add(tapGestureRecognizer);

            View = mainStack;
        }

        private void GestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The handler returns at once; the value change is queued on the main thread and
            // awaited inside this async lambda, not by the tap event.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A binding context of any other type, or null, makes the tap do nothing.
                if (BindingContext is ParameterWebPart param)
                {
                    // Only ParameterType.Literal uses ChangeValueLiteralAsync; every other type
                    // goes to ChangeValueTagAsync.
                    if(param.Type == ParameterType.Literal)
                    {
                        await param.ChangeValueLiteralAsync();
                    }
                    else
                    {
                        await param.ChangeValueTagAsync();
                    }
                }
            });
        }
    }
}
