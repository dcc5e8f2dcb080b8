/*
 * Gives derived pages an offline banner. The constructor builds networkStatusWrapper, a horizontal
 * strip with an icon and the OfflineMode text, and binds its visibility to NetworkStatusOffline on
 * the page's binding context. The base class only creates the strip, so each derived page must add
 * the field to its own layout, as ReportsView does.
 */
using SMFramework.Views;
using Xamarin.Forms;
using Autofac;
using SMFramework;
using BelroFen.Resources;

using BelroFen.Converters;
using BelroFen.ViewModels;
using BelroFen.Managers;
using BelroFen.Controls;
using BelroFen.Platform;
using BelroFen.Services.Settings;

namespace BelroFen.Views
{
    /// <summary>
    /// Inherited class to add in childs an element. In this case the <networkStatusWrapper> will appears at the top the screens
    /// </summary>
    public class SellaNorBaseContentPage : BaseContentPage
    {
        /// <summary>
        /// Public so derived pages can place it in their content; nothing here adds it to Content.
        /// </summary>
        public StackLayout networkStatusWrapper;
        public SellaNorBaseContentPage()
        {
            var settings = new Services.Settings.AppSettings();

            var networkStatusImage = new Image()
            {
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = "ic_error_outline_white_24dp"
            };

            var networkStatus = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                StyleId = settings.StyleIdLight,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = AppResources.OfflineMode,
                AutomationId = "offlineMode"
            };

            // Padding is 15 on the left, 5 on the right and 7 above and below, so the icon and
            // text keep clear of the edges.
            this.networkStatusWrapper = new StackLayout
            {
                BackgroundColor = Color.FromHex("#ec616e"),
                Padding = new Thickness(15, 7, 5, 7),
                Orientation = StackOrientation.Horizontal,
                Children = { networkStatusImage, networkStatus }
            };

            // The binding path is resolved on whatever BindingContext the derived page receives,
            // so that object must expose NetworkStatusOffline for the banner to follow it.
            networkStatusWrapper.SetBinding(IsVisibleProperty, "NetworkStatusOffline");
        }
    }
}
