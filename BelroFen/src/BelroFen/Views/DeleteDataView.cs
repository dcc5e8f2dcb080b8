/*
 * Shows a page where the user picks categories of locally stored data, each labeled with its
 * current size, and deletes them with one button. The constructor creates one manager per store,
 * builds the table of selectable cells and sets the content. DeleteData then clears the chosen
 * stores, prunes hierarchy and asset records depending on what remains, optionally clears the
 * platform cache, and navigates back.
 */
using Acr.UserDialogs;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using SMFramework;
using SMFramework.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BelroFen.Views
{
    /// <summary>
    /// Delete data.
    /// </summary>
    public class DeleteDataView : BaseContentPage
    {
        SettingsTableView _tableView;
        DeleteDataCell deleteDataSignalsCell;
        DeleteDataCell deleteDataNotificationsCell;
        DeleteDataCell deleteDataDocumentsCell;
        DeleteDataCell deleteDataAlarmsCell;
        DeleteDataCell deleteCacheCell;
        NotificationManager _notificationManager;
        SignalManager _signalManager;
        RealTimeManager _realTimeManager;
        HierarchyManager _hierarchyManager;
        DocumentManager _documentManager;
        DashboardManager27 _dashboardManager27;
        AlarmManager _alarmManager;
        AssetManager _assetManager;
        /// <summary>
        /// Guards DeleteData so that its deletion work runs at most once per page instance.
        /// </summary>
        bool firstTime;
        IAppSettings appSettings = new AppSettings();
        IAppSettings _appSettings = new AppSettings();

        /// <summary>
        /// Constructor of DeleteDataView.
        /// </summary>
        public DeleteDataView()
        {
            _notificationManager = new NotificationManager();
            _signalManager = new SignalManager();
            _realTimeManager = new RealTimeManager();
            _hierarchyManager = new HierarchyManager();
            _documentManager = new DocumentManager();
            _dashboardManager27 = new DashboardManager27();
            _alarmManager = new AlarmManager();
            _assetManager = new AssetManager();
            Title = AppResources.DeleteData;
            // InitTableView must run before GetLayout, which places _tableView on the page.
            InitTableView();
            InitToolbar();
            firstTime = true;
            Content = GetLayout();
        }

        /// <summary>
        /// Places the table above a single button that starts the deletion.
        /// </summary>
        View GetLayout()
        {
            var button = new Button
            {
                Text = AppResources.DeleteData
            };
            button.Clicked += ButtonDeleteData_Clicked;
            var buttonStack = new StackLayout
            {
                Children = { button }
            };
            var stackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                Children = { _tableView, buttonStack }
            };

            return stackLayout;
        }

        /// <summary>
        /// DeleteData catches its own exceptions, so none escape from this async void handler.
        /// </summary>
        async void ButtonDeleteData_Clicked(object sender, EventArgs e)
        {
            await DeleteData();
        }
        
        void InitTableView()
        {
            // The root has an empty title; the single section added next holds all the cells.
            _tableView = new SettingsTableView
            {
                Intent = TableIntent.Settings,
                Root = new TableRoot("")
            };

            AddDeleteDataSection();
        }

        /// <summary>
        /// Initializes the toolbar.
        /// </summary>
        void InitToolbar()
        {
            // The navigation bar color is set through the application's shared instance.
            var app = (BaseApplicationWithLogin<LoginVM, RootVM>.Instance);
            app.SetNavigationBarColor(SMFramework.Styles.Colors.MainColor);
        }

        /// <summary>
        /// Sizes are read once, when the page is built, and are not refreshed afterwards.
        /// </summary>
        void AddDeleteDataSection()
        {
            var section = new TableSection(AppResources.SelectDataToDelete);
            // Signals combine the signal and real-time stores, and documents combine the document
            // and dashboard stores; DeleteData deletes the same pairs together.
            var sizeSignals = _signalManager.GetSize() + _realTimeManager.GetSize();
            var sizeNotifications = _notificationManager.GetSize();
            var sizeDocs = _documentManager.GetSize() + _dashboardManager27.GetSize();
            var sizeAlarms = _alarmManager.GetSize();
            // The cache cell shows no size label.
            deleteCacheCell = new DeleteDataCell(AppResources.DeleteCache, "");
            deleteDataSignalsCell = new DeleteDataCell(AppResources.MenuSignals, FormatHelper.FormatBytesSize(sizeSignals));
            deleteDataNotificationsCell = new DeleteDataCell(AppResources.MenuNotifications, FormatHelper.FormatBytesSize(sizeNotifications));
            deleteDataDocumentsCell = new DeleteDataCell(AppResources.Documents, FormatHelper.FormatBytesSize(sizeDocs));
            deleteDataAlarmsCell = new DeleteDataCell(AppResources.Alarms, FormatHelper.FormatBytesSize(sizeAlarms));
            section.Add(deleteCacheCell);
            section.Add(deleteDataSignalsCell);
            section.Add(deleteDataNotificationsCell);
            section.Add(deleteDataDocumentsCell);
            section.Add(deleteDataAlarmsCell);
            _tableView.Root.Add(section);
        }
        
        /// <summary>
        /// Delete data and navigate back.
        /// </summary>
        public async Task DeleteData()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Deleting);

                // With nothing selected, an error message is shown for 2000 and nothing is
                // deleted.
                if (deleteDataSignalsCell.Selected ||
                    deleteDataNotificationsCell.Selected ||
                    deleteDataDocumentsCell.Selected ||
                    deleteDataAlarmsCell.Selected ||
                    deleteCacheCell.Selected)
                {
                    // Cleared before the first await, so a second call made while deletion is
                    // under way, or any later call, skips the deletion and returns without
                    // navigating.
                    if (firstTime)
                    {
                        firstTime = false;
                        if (deleteDataSignalsCell.Selected)
                        {
                            _signalManager.DeleteRecords();
                            _realTimeManager.DeleteRecords();
                            // Once signal records are gone, the asset leaf-child flags in the
                            // local database are reset.
                            await _assetManager.SetLeafChildsOnLocalDbToFalseAsync();
                        }
                        if (deleteDataNotificationsCell.Selected)
                        {
                            _notificationManager.DeleteNotifications();
                        }
                        if (deleteDataDocumentsCell.Selected)
                        {
                            _documentManager.DeleteRecords();
                            _dashboardManager27.DeleteRecords();
                        }
                        if (deleteDataAlarmsCell.Selected)
                        {
                            _alarmManager.DeleteRecords();
                        }
                        // When the signal, document, dashboard and alarm stores are all empty,
                        // hierarchy and asset records are removed as well; if only documents and
                        // dashboards are empty, hierarchy child flags are reset instead. The
                        // notification count plays no part in this check.
                        if (_signalManager.Count == 0 &&
                            _documentManager.Count == 0 &&
                            _dashboardManager27.Count == 0 &&
                            _alarmManager.Count == 0)
                        {
                            _hierarchyManager.DeleteRecords();
                            _assetManager.DeleteRecords();
                        }
                        else if (_documentManager.Count == 0 && _dashboardManager27.Count == 0)
                        {
                            await _hierarchyManager.SetChildsOnLocalDbToFalseAsync();
                        }
                        if (deleteCacheCell.Selected)
                        {
                            DependencyService.Get<IPlatformFeatures>().ClearCache();
                        }
                        // Loading is hidden before the success message; the finally block hides it
                        // again on every other path, including errors and no selection.
                        UserDialogs.Instance.HideLoading();
                        MessageHelper.ShowSuccessMessage(AppResources.DeleteDataSuccess, 2000);
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    MessageHelper.ShowErrorMessage(AppResources.DeleteDataSelectAny, 2000);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so after a failure the page stays open.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        
    }
}
