/*
 * Builds a settings screen as a table of sections whose cells bind two-way by property name to the
 * page's binding context, and adds a Save toolbar item bound to SaveCommand. Whether
 * ApiHelper.Token is set decides three things. The server entry is editable only without a token.
 * Logout is offered only with one. The back button goes to the main page only with one. The
 * constructor must run InitTableView before GetLayout, because GetLayout returns the _tableView
 * that InitTableView creates and fills. Two entry cells keep the last accepted text in a closure
 * so they can put it back when the new input is rejected.
 */
using System;
using Xamarin.Forms;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.ViewModels;
using BelroFen.Services.Settings;
using BelroFen.Platform;
using BelroFen.Resources;
using SMFramework;
using SMFramework.Styles;
using SMFramework.Views;

namespace BelroFen.Views
{
    //External settings page (we can access to API)
    public class ExternalSettingsView : BaseContentPage
    {
        /// <summary>
        /// Created in InitTableView; each Add...Section method appends its section to Root, so the
        /// order of those calls is the order the sections appear on screen.
        /// </summary>
        SettingsTableView _tableView;
        IAppSettings _appSettings = new AppSettings();
        public ExternalSettingsView()
        {
            Title = AppResources.Settings;

            InitTableView();
            InitToolbar();

            Content = GetLayout();
        }

        private void Logout()
        {
            // Passed as the Logout toolbar item's action; ending the session is left to the static
            // ExternalSettingsVM.CloseSession.
            ExternalSettingsVM.CloseSession();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so with a session the page is
            // replaced by the main page; returning false lets the default back behaviour run.
            if (!string.IsNullOrEmpty(ApiHelper.Token))
            {
                BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
                return true;
            }
            return false;
        }

        private View GetLayout()
        {
            return _tableView;
        }

        private void InitTableView()
        {
            // The root gets an empty title; only the sections below carry headers.
            _tableView = new SettingsTableView
            {
                Intent = TableIntent.Settings,
                Root = new TableRoot(""),
                BackgroundColor = Color.White
            };

            // Passes true when there is no token, so the server address can only be edited while
            // logged out.
            AddGeneralSettingsSection(string.IsNullOrEmpty(ApiHelper.Token));
            AddNotificationAndAlarmsSettingsSection();
            AddGraphSettingsSection();
            AddConnectivitySettingsSection();
            AddSyncSettingsSection();
            AddVersionSection();
        }

        private void InitToolbar()
        {
            var saveToolbarItem = new ToolbarItem
            {
                Text = AppResources.Save,
                Icon = "ic_save"
            };
            // The command is resolved by name from whatever binding context the page is given.
            saveToolbarItem.SetBinding(MenuItem.CommandProperty, "SaveCommand");
            saveToolbarItem.AutomationId = "saveBTN";
            ToolbarItems.Add(saveToolbarItem);

            // Same token test as the back button: the Logout item exists only while a session
            // token is set.
            if (!string.IsNullOrEmpty(ApiHelper.Token))
            {
                var logoutToolbarItem = new ToolbarItem(AppResources.MenuLogout, "ic_logout", Logout);
                logoutToolbarItem.AutomationId = "logoutBTN";
                ToolbarItems.Add(logoutToolbarItem);
            }
            BaseApplicationWithLogin<LoginVM, RootVM>.Instance.SetNavigationBarColor(Colors.MainColor);
        }

        private void AddGeneralSettingsSection(bool enableCells)
        {
            var tableSection = new TableSection(AppResources.GeneralSettings);

            var autoCompleteEntryServer = new AutomationEntryCell()
            {
                Label = AppResources.Server,
                Placeholder = AppResources.Server,
                Keyboard = Keyboard.Url,
                IsEnabled = enableCells
            };

            // Two-way binding writes each edit back to ServerAndPort.
            autoCompleteEntryServer.SetBinding(EntryCell.TextProperty, "ServerAndPort", BindingMode.TwoWay);
            tableSection.Add(autoCompleteEntryServer);
            
            _tableView.Root.Add(tableSection);
        }

        private void AddNotificationAndAlarmsSettingsSection()
        {
            var tableSection = new TableSection(AppResources.NotificationsAndAlarms);

            var showRecognizeNotification = new AutomationSwitchCell
            {
                Text = AppResources.ShouldShowNotifRecognize
            };
            showRecognizeNotification.SetBinding(SwitchCell.OnProperty, "ShouldShowNotificationRecognizeMessage", BindingMode.TwoWay);

            tableSection.Add(showRecognizeNotification);
            _tableView.Root.Add(tableSection);
        }

        private void AddGraphSettingsSection()
        {
            var tableSection = new TableSection(AppResources.Graphs);

            var descrInsteadTagCell = new AutomationSwitchCell
            {
                Text = AppResources.DescriptionInsteadOfTag
            };
            descrInsteadTagCell.SetBinding(SwitchCell.OnProperty, "DescriptionInsteadOfTag", BindingMode.TwoWay);

            tableSection.Add(descrInsteadTagCell);
            _tableView.Root.Add(tableSection);
        }

        private void AddConnectivitySettingsSection()
        {
            var tableSection = new TableSection(AppResources.ConnectivitySettings);

            var onlyWifiCell = new AutomationSwitchCell
            {
                Text = AppResources.WifiOnly
            };
            onlyWifiCell.AutomationId = "onlyWifiBTN";
            onlyWifiCell.SetBinding(SwitchCell.OnProperty, "OnlyWifi", BindingMode.TwoWay);

            var secondsRealTimeCell = new AutomationEntryCell
            {
                LabelColor = Color.Gray,
                Keyboard = Keyboard.Numeric,
                Placeholder = AppResources.Seconds,
                Label = AppResources.RealTimeRechargeParameter
            };
            secondsRealTimeCell.SetBinding(EntryCell.TextProperty, "SecondsRechargeRealTime", BindingMode.TwoWay);

            // Last accepted text for the seconds cell, captured by the handler below; it starts as
            // the empty string, which parses as 0.
            string previousText = "";
            // PropertyChanged fires for any property of the cell, so the current text is
            // re-checked each time. Example: the cell shows "30" and the user types "-5"; it
            // parses to -5, an error is shown and the text goes back to "30". Setting Text here
            // raises the event again, but "30" passes the check, so the handler does not keep
            // firing.
            secondsRealTimeCell.PropertyChanged += (sender, args) =>
            {
                string value = secondsRealTimeCell.Text;
                try
                {
                    // Empty or null text counts as 0 and is accepted. Convert.ToInt32 throws on
                    // non-numeric text or on values outside the int range; in that case
                    // previousText keeps its last accepted value.
                    var seconds = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
                    if (seconds < 0)
                    {
                        MessageHelper.ShowErrorMessage(AppResources.RealTimeParameterLessThanZero, 1500);
                        value = previousText;
                        secondsRealTimeCell.Text = value;
                    }
                    previousText = value;
                }
                catch (Exception)
                {
                    value = previousText;
                }
            };

            tableSection.Add(onlyWifiCell);
            tableSection.Add(secondsRealTimeCell);
            _tableView.Root.Add(tableSection);
        }

        private void AddSyncSettingsSection()
        {
            var tableSection = new TableSection(AppResources.SyncSettings);

            var deleteDataCell = new AutomationArrowCell(AppResources.DeleteData)
            {
                AutomationId = "deleteBTN"
            };
            deleteDataCell.SetBinding(ArrowCell.CommandProperty, "DeleteDataCommand");

            var numDaysLastNotifications = new AutomationEntryCell
            {
                LabelColor = Color.Gray,
                Keyboard = Keyboard.Numeric,
                Placeholder = AppResources.Days,
                Label = AppResources.NumDaysLastNotifications
            };
            numDaysLastNotifications.SetBinding(EntryCell.TextProperty, "NumDaysLastNotifications", BindingMode.TwoWay);

            // Only the length is checked, not the digits: with a limit of 2, "123" is replaced by
            // the previous text, for example "12", while any two characters pass.
            int _limit = 2;
            string previousText = "";
            numDaysLastNotifications.PropertyChanged += (sender, args) =>
            {
                string value = numDaysLastNotifications.Text;
                // Null is turned into "" so that the Length check below cannot throw.
                value = string.IsNullOrEmpty(value) ? "" : value;
                if (value.Length > _limit)
                {
                    value = previousText;
                    numDaysLastNotifications.Text = value;
                }

                previousText = value;
            };

            var timeZoneCell = new AutomationTextCell
            {
                TextColor = Color.Gray
            };
            // The time zone text is loaded asynchronously and set on the main thread; the cell is
            // added to the section straight away and shows no text until the awaited result
            // arrives.
            Device.BeginInvokeOnMainThread(async () =>
            {
                timeZoneCell.Text = await DatesHelper.GetTimeZoneStringAsync();
            });
            tableSection.Add(deleteDataCell);
            tableSection.Add(numDaysLastNotifications);

            timeZoneCell.AutomationId = "timeZoneCell";
            tableSection.Add(timeZoneCell);
            _tableView.Root.Add(tableSection);
        }

        private void AddVersionSection()
        {
            // The section title is a non-breaking space on Android and an empty string on other
            // platforms.
            var tableSection = new TableSection($"{(Device.RuntimePlatform == Device.Android ? "\u00A0" : "")}");

            // The version string comes from the IPlatformFeatures implementation registered with
            // DependencyService by the platform project.
            var versionCell = new AutomationTextCell
            {
                TextColor = Color.Gray,
                Text = AppResources.ApplicationVersion + " " + DependencyService.Get<IPlatformFeatures>().GetCompleteVersion()
            };
            tableSection.Add(versionCell);
            _tableView.Root.Add(tableSection);
        }
    }
}
