/*
 * Builds the side menu on BaseMenuView, styled with the main colour and the bold style id from
 * settings. Its header is a padded stack holding one logo image. That image is the bundled logo
 * when no custom logo is configured, and otherwise bytes read from disk through the IPicture
 * service, with a fallback to the bundled logo on any read error.
 */
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using SMFramework.Styles;
using SMFramework.ViewModels;
using SMFramework.Views;
using System;
using Xamarin.Forms;
using BelroFen.Platform;
using SMFramework.Interfaces;
using System.IO;
using FFImageLoading.Forms;

namespace BelroFen.Views
{
    public class MenuView : BaseMenuView
    {
        private IAppSettings _appSettings;
        private readonly MenuOptionItem settingsOption = MenuOptionItem.Init<ExternalSettingsVM>(BelroFen.Resources.AppResources.Settings);
        
        private string automationIDLogo = "imagen_Logo";

        public MenuView(IAppSettings appSettings)
            : base(new MenuStyleConfiguration
            {
                TextColor = Colors.MainColor
            }, appSettings.StyleIdBold)
        {
            // _appSettings must be assigned before the header is built, because the header reads
            // the Logo setting.
            this._appSettings = appSettings;

            this.HeaderView = this.GetConfiguracionExternaLayout();
            // labelUser comes from the base view and may be null, so it is styled only when
            // present.
            if (this.labelUser != null)
            {
                labelUser.StyleId = _appSettings.StyleIdBold;
                labelUser.FontAttributes =FontAttributes.Bold;
            }
        }
        
        

        private View GetConfiguracionExternaLayout()
        {
            var sellanorIcon = Helpers.DeviceHelper.GetImageObject();
            sellanorIcon.HeightRequest = 30;
            sellanorIcon.VerticalOptions = LayoutOptions.Center;
            sellanorIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
            if (string.IsNullOrEmpty(this._appSettings.Logo))
            {
                SetIcon(sellanorIcon, ImageSource.FromResource("SellaNor_logo2"), automationIDLogo);
            }
            else
            {
                try
                {
                    // The bytes are read once here, and the stream factory wraps that same array
                    // in a new MemoryStream each time the source is opened. A missing file falls
                    // back to the bundled logo without logging, while any other exception is
                    // logged as an error first.
                    byte[] image = DependencyService.Get<SMFramework.Interfaces.IPicture>().GetPictureFromDisk(LoginVM.imageIDMenuLogo);
                    SetIcon(sellanorIcon, ImageSource.FromStream(() => new MemoryStream(image)), "new_image");
                }
                catch (FileNotFoundException)
                {
                    SetIcon(sellanorIcon, ImageSource.FromResource("SellaNor_logo2"), automationIDLogo);
                }
                catch (Exception ex)
                {
                    Xamarin.Forms.DependencyService.Get<IPlatformFeatures>()
                    .WriteLogException(ex, CustomLogPriority.Error);
                    SetIcon(sellanorIcon, ImageSource.FromResource("SellaNor_logo2"), automationIDLogo);
                }
            }

            StackLayout output = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 30),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    sellanorIcon
                }
            };

            return output;
        }

        /// <summary>
        /// Android sets CachedImage.SourceProperty and other platforms set Image.SourceProperty, so
        /// the view passed in has to be the matching control type. The AutomationId tells the
        /// bundled logo apart from a custom one.
        /// </summary>
        private static void SetIcon(View sellanorIcon, ImageSource source, string automationID)
        {
            if(Device.RuntimePlatform == Device.Android)
            {
                sellanorIcon.SetValue(CachedImage.SourceProperty, source);
            }
            else
            {
                sellanorIcon.SetValue(Image.SourceProperty, source);
            }
            sellanorIcon.AutomationId = automationID;
        }

        /// <summary>
        /// Casts the main page to the framework's master-detail page, so the cast throws for any
        /// other main page type.
        /// </summary>
        void CloseMenuCommand()
        {
            ((BaseMasterDetailPage<MenuVM, MenuView>)Application.Current.MainPage).CloseMenu();
        }
    }
}
