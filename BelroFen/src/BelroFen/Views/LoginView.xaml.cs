/*
 * Builds the login page in code and keeps it in step with IAppSettings. When no Server is stored,
 * a server URL entry is added and the grid has three rows. Otherwise a settings icon row is added
 * on top and the grid has four rows. The entries are two-way bound to Username, Password,
 * OAuthServer and URL on the binding context. The login button and the last entry's Done key run
 * LoginCommand. An OAuth switch saves OAuthEnabled and slides the credential area to swap between
 * the username/password pair and the OAuth server field. Each swap rebuilds the return-key chain.
 */
using System;
using System.Threading.Tasks;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using SMFramework.Controls;
using SMFramework.Enumerations;
using SMFramework.Interfaces;
using SMFramework.Styles;
using SMFramework.Views;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.IO;

namespace BelroFen.Views
{

    public class LoginView : BaseContentPage
    {
        /// <summary>
        /// Fixed at construction; GetLayout and GetLoginFormLayout both branch on it.
        /// </summary>
        private readonly bool _showServerEntry;
        private SMEntry usernameEntry, passwordEntry, urlEntry, oAuthServerEntry;
        private StackLayout wrapperUsrPassOrOauthServer;
        private StackLayout usernameView;
        private StackLayout passwordView;
        private StackLayout oAuthURLView;
        private Button btnLogin;
        private IAppSettings _appSettings;

        public LoginView(IAppSettings appSettings)
        {
            Title = AppResources.LoginTitle;

            _appSettings = appSettings;

            // True when the stored Server is null or empty. It must be set before GetLayout runs,
            // because the row layout and the URL entry depend on it.
            _showServerEntry = string.IsNullOrEmpty(appSettings.Server);
            Content = GetLayout();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // In case device is Android, we override back button behaviour.
            // Otherwhise Xamarin.Forms will close the app any PopAsync executed on the view.
            // In ios PopAsync works fines
            if (Device.RuntimePlatform == Device.Android)
            {
                // Resolved through DependencyService, so each platform project supplies the
                // minimize behaviour.
                var platformFeatures = DependencyService.Get<IPlatformFeatures>();
                platformFeatures.MinimizeApp();
            }

            // Returning true marks the press as handled, so the page is never popped from here. On
            // other platforms the press does nothing.
            return true;
        }

        /// <summary>
        /// Overall layout of view
        /// </summary>
        /// <returns></returns>
        private View GetLayout()
        {
            var header = GetHeaderLayout();
            var form = GetLoginFormLayout();
            var buttons = GetButtonsLayout();

            RowDefinitionCollection rowDefinition;
            // Star heights are proportional shares. With a server entry, the header, form and
            // buttons get 40%, 40% and 20%. Without one, the settings row takes 10%, leaving 35%,
            // 35% and 20%.
            if (_showServerEntry)
            {
                rowDefinition = new RowDefinitionCollection
                            {
                                new RowDefinition {Height = new GridLength(0.4, GridUnitType.Star)},
                                new RowDefinition {Height = new GridLength(0.4, GridUnitType.Star)},
                                new RowDefinition {Height = new GridLength(0.2, GridUnitType.Star)}
                            };
            }
            else
            {
                rowDefinition = new RowDefinitionCollection
                            {
                                new RowDefinition {Height = new GridLength(0.1, GridUnitType.Star)},
                                new RowDefinition {Height = new GridLength(0.35, GridUnitType.Star)},
                                new RowDefinition {Height = new GridLength(0.35, GridUnitType.Star)},
                                new RowDefinition {Height = new GridLength(0.2, GridUnitType.Star)}
                            };
            }

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Colors.LoginBackgroundColor,
                RowDefinitions = rowDefinition
            };

            // Row indices must match the collection chosen above: three rows (0 to 2) or four rows
            // (0 to 3).
            if (_showServerEntry)
            {
                grid.Children.Add(header, 0, 0);
                grid.Children.Add(form, 0, 1);
                grid.Children.Add(buttons, 0, 2);
            }
            else
            {
                var configuracionExternaView = GetConfiguracionExternaLayout();
                grid.Children.Add(configuracionExternaView, 0, 0);
                grid.Children.Add(header, 0, 1);
                grid.Children.Add(form, 0, 2);
                grid.Children.Add(buttons, 0, 3);
            }

            // The ScrollView lets the grid scroll when its content is taller than the space
            // available.
            return new ScrollView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = grid
            };
        }

        private View GetConfiguracionExternaLayout()
        {
            var imgSettings = new Image
            {
                AutomationId = "iconSettings",
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromResource("settings"),
                Aspect = Aspect.AspectFill,
                BackgroundColor = Colors.MainColor
            };

            var panel = new StackLayout
            {
                AutomationId = "wrapperConfiguration",
                Spacing = 0,
                Padding = new Thickness(0, 10, 10, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { imgSettings }
            };

            // The tap is attached to the padded panel, not the image, so the whole panel area is
            // tappable. It runs GoToSettingsPageCommand from the binding context.
            var commandGesture = new TapGestureRecognizer();
            commandGesture.SetBinding(TapGestureRecognizer.CommandProperty, "GoToSettingsPageCommand");
            panel.GestureRecognizers.Add(commandGesture);
            return panel;
        }

        private View GetHeaderLayout()
        {
            //HEADER LOGO
            var logoImage = new Image
                       {
                           AutomationId = "logoImage",
                           HeightRequest = 140,
                           VerticalOptions = LayoutOptions.Center,
                           HorizontalOptions = LayoutOptions.FillAndExpand,
                           Aspect = Aspect.AspectFit,
                       };

            // Tries the logo saved on disk under LoginVM.imageIDLogin first. Any exception thrown
            // while fetching it falls back to the embedded BelroFen_logo resource.
            try
            {
                var imageInfo = DependencyService.Get<IPicture>().GetPictureFromDisk(LoginVM.imageIDLogin);
                // The factory builds a new MemoryStream over the same byte array each time the
                // image source asks for a stream.
                logoImage.SetValue(Image.SourceProperty, ImageSource.FromStream(() => new MemoryStream(imageInfo)));
            }
            catch (Exception)
            {
                logoImage.SetValue(Image.SourceProperty, ImageSource.FromResource("BelroFen_logo"));
            }
            var containerLogo = new StackLayout
            {
                AutomationId = "HeaderStackLayout",
                Padding = new Thickness(0, 30, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = { logoImage }
            };

            return containerLogo;
        }

        private View GetLoginFormLayout()
        {
            // The out arguments store each entry in a field, so ConfigureReturnKeys can later wire
            // their return keys.
            usernameView = GetFormEntry(
                entry: out usernameEntry,
                placeholer: AppResources.Username,
                textPropertyName: "Username",
                keyboard: Keyboard.Text);

            usernameView.AutomationId = "usernameView";

            passwordView = GetFormEntry(
                entry: out passwordEntry,
                placeholer: AppResources.Password,
                textPropertyName: "Password",
                keyboard: Keyboard.Create(KeyboardFlags.None),
                isPassword: true);

            passwordView.AutomationId = "passwordView";

            // Built here but not placed yet; CheckOAuthWithoutAnimation decides whether it or the
            // username/password pair fills the wrapper.
            oAuthURLView = GetFormEntry(
                entry: out oAuthServerEntry,
                placeholer: AppResources.OAuthServer,
                textPropertyName: "OAuthServer",
                keyboard: Keyboard.Url);

            wrapperUsrPassOrOauthServer = new StackLayout
            {
                Spacing = 20,
                Children = { usernameView, passwordView }
            };

            var wrapperLogin = new StackLayout
            {
                AutomationId = "wrapperLoginLayout",
                Spacing = 20,
                Padding = new Thickness(50, 0, 50, 10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { wrapperUsrPassOrOauthServer }
            };

            if (_showServerEntry)
            {
                var urlView = GetFormEntry(
                    entry: out urlEntry,
                    placeholer: AppResources.Server,
                    textPropertyName: "URL",
                    keyboard: Keyboard.Url);

                urlView.AutomationId = "urlView";

                // Inserted at index 0, so the server URL appears above the credential fields.
                wrapperLogin.Children.Insert(0, urlView);
            }

            var layoutOAuthSwitch = GetOAuthLayout();
            // Must run after all entries exist, because it swaps views and ConfigureReturnKeys
            // dereferences usernameEntry, passwordEntry and oAuthServerEntry.
            CheckOAuthWithoutAnimation();
            // Places the switch right after the credential wrapper. With a URL the children are
            // [url, wrapper], so the index is 2; without one they are [wrapper], so it is 1.
            wrapperLogin.Children.Insert(_showServerEntry ? 2 : 1, layoutOAuthSwitch);

            return wrapperLogin;
        }

        private View GetButtonsLayout()
        {
            btnLogin = new Button
                       {
                           AutomationId = "btnLogin",
                           Text = AppResources.Login.ToUpper(),
                           BackgroundColor = Colors.MainColor,
                           TextColor = Colors.LoginBackgroundColor,
                           FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                           FontAttributes = FontAttributes.Bold,
                           HeightRequest = 50,
                           BorderRadius = 0
                       };

            // Binds to LoginCommand, the same command the last entry's Done key runs.
            btnLogin.SetBinding(Button.CommandProperty, "LoginCommand");

            var containerButtons = new StackLayout
            {
                AutomationId = "ButtonsStackLayout",
                Padding = new Thickness(50, 10),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { btnLogin}
            };

            return containerButtons;
        }

        private StackLayout GetOAuthLayout()
        {
            var labelOAuth = new Label
            {
                StyleId = _appSettings.StyleIdLight,
                Text = AppResources.OAuthAuthentication,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Colors.Grey4c,
                VerticalOptions = LayoutOptions.Center 
            };

            var switchOAuth = new Switch
            {
                VerticalOptions = LayoutOptions.Center,
                IsToggled = _appSettings.OAuthEnabled
            };

            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = { labelOAuth, switchOAuth }
            };
            // Subscribed after IsToggled is given the stored value, so setting the initial state
            // does not fire the handler.
            switchOAuth.Toggled += SwitchOAuth_ToggledAsync;

            return mainStack;
        }


        /// <summary>
        /// The setting is saved before the animation starts, and CheckOAuthAsync reads that saved
        /// value to pick directions and content.
        /// </summary>
        private async void SwitchOAuth_ToggledAsync(object sender, ToggledEventArgs e)
        {
            _appSettings.OAuthEnabled = e.Value;
            await CheckOAuthAsync();
        }

        private async Task CheckOAuthAsync()
        {
            // In landscape, SizeHelper's height value is used as the slide distance; otherwise its
            // width is used.
            var device = XLabs.Ioc.Resolver.Resolve<XLabs.Platform.Device.IDevice>();
            var screenWidth = 0.0;
            if (device.Orientation == XLabs.Enums.Orientation.Landscape)
                screenWidth = SizeHelper.GetScreenHeight();
            else
                screenWidth = SizeHelper.GetScreenWidth();


            //hide
            if (_appSettings.OAuthEnabled)
                await wrapperUsrPassOrOauthServer.TranslateTo(screenWidth, 0, 250);
            else
                await wrapperUsrPassOrOauthServer.TranslateTo(-screenWidth, 0, 250);

            // Swaps the children while the wrapper is off-screen, so the change is never seen
            // mid-layout.
            CheckOAuthWithoutAnimation();

            //show
            if (_appSettings.OAuthEnabled)
            {
                await wrapperUsrPassOrOauthServer.TranslateTo(-screenWidth, 0, 0);
                await wrapperUsrPassOrOauthServer.TranslateTo(0, 0, 250);
            }
            else
            {
                await wrapperUsrPassOrOauthServer.TranslateTo(screenWidth, 0, 0);
                await wrapperUsrPassOrOauthServer.TranslateTo(0, 0, 250);
            }

        }

        private void CheckOAuthWithoutAnimation()
        {
            // Clears first, so repeated calls never add a view twice.
            wrapperUsrPassOrOauthServer.Children.Clear();
            if (_appSettings.OAuthEnabled)
            {
                wrapperUsrPassOrOauthServer.Children.Add(oAuthURLView);
                // The spacer takes the OAuth field's current rendered height, so the wrapper holds
                // two rows of about that size. Before that view has been laid out, Height is still
                // -1, which as a HeightRequest means no explicit request.
                wrapperUsrPassOrOauthServer.Children.Add(new StackLayout
                {
                    HeightRequest = oAuthURLView.Height
                });

            }
            else
            {
                wrapperUsrPassOrOauthServer.Children.Add(usernameView);
                wrapperUsrPassOrOauthServer.Children.Add(passwordView);
            }

            // Rerun on every swap, because the entry that should end the chain with Done changes.
            ConfigureReturnKeys();
        }

        private View GetActivityIndicator()
        {
            // Starts running but hidden, so showing it only needs IsVisible to be set.
            var activityIndicator = new ActivityIndicator
                                    {
                                        IsRunning = true,
                                        IsVisible = false
                                    };

            return activityIndicator;
        }

        /// <summary>
        /// Wraps an SMEntry, two-way bound to textPropertyName, above a 0.5-high strip in MainColor
        /// that acts as an underline.
        /// </summary>
        private StackLayout GetFormEntry(out SMEntry entry,
            string placeholer,
            string textPropertyName,
            Keyboard keyboard,
            bool isPassword = false)
        {
            entry = new SMEntry
                    {
                        HasBorder = false,
                        Placeholder = placeholer,
                        PlaceholderColor = Colors.MainColor,
                        TextColor = Colors.MainColor,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Keyboard = keyboard,
                        IsPassword = isPassword,
                        PlaceholderTextColor = Colors.MainColor
                    };

            entry.SetBinding(Entry.TextProperty, textPropertyName, BindingMode.TwoWay);
            var formEntry = new StackLayout
            {
                Spacing = 0,
                Children = { entry, new StackLayout { HeightRequest = 0.5, BackgroundColor = Colors.MainColor } }
            };

            return formEntry;
        }

        /// <summary>
        /// With OAuth on, the chain is URL → OAuth server → login. With it off, the chain is URL →
        /// username → password → login. urlEntry is only created when no server is stored, which is
        /// why it is null-checked.
        /// </summary>
        private void ConfigureReturnKeys()
        {
            if (_appSettings.OAuthEnabled)
            {
                if (urlEntry != null)
                {
                    urlEntry.ReturnKey = ReturnKeyType.Next;
                    urlEntry.OnReturnKeyPressed = () => oAuthServerEntry.Focus();
                }

                AssignLoginCommand(oAuthServerEntry);
            }
            else
            {
                if (urlEntry != null)
                {
                    urlEntry.ReturnKey = ReturnKeyType.Next;
                    urlEntry.OnReturnKeyPressed = () => usernameEntry.Focus();
                }

                usernameEntry.ReturnKey = ReturnKeyType.Next;
                usernameEntry.OnReturnKeyPressed = () => passwordEntry.Focus();

                AssignLoginCommand(passwordEntry);
            }
        }

        private void AssignLoginCommand(SMEntry entry)
        {
            // Done marks this entry as the end of the chain. The binding makes
            // ReturnKeyActionCommand follow LoginCommand from the binding context.
            entry.ReturnKey = ReturnKeyType.Done;
            entry.SetBinding(SMEntry.ReturnKeyActionCommandProperty, "LoginCommand", BindingMode.OneWay);
            // The command is read from the bound property when the key is pressed, not captured at
            // wiring time. On Android the entry is unfocused before the command runs.
            entry.OnReturnKeyPressed = () =>
            {
                if (Device.RuntimePlatform == Device.Android)
                    entry.Unfocus();
                entry.ReturnKeyActionCommand.Execute(null);
            };
        }
    }
}
