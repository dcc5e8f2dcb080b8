/*
 * Runs the alarm list page. The constructor builds the toolbar and takes its content from an
 * AlarmsSubview, and that subview receives the view model each time the binding context changes.
 * The filter button first checks the server version. It then pushes a FilterAlarmsView whose
 * accept event writes the chosen filter back to the AlarmsVM, saves it when savable and reloads
 * the alarms. When the page appears it clears SearchVM's static list of previously selected
 * alarms, which SignalsView counts when selecting signals.
 */
using FFImageLoading.Forms;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using SMFramework;
using SMFramework.Interfaces;
using SMFramework.Styles;
using SMFramework.ViewModels;
using SMFramework.Views;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;

namespace BelroFen.Views
{
    public class AlarmsView : SellaNorBaseContentPage
    {
        private AlarmsSubview _alarmsSubview;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // SearchVM keeps this list statically, so clearing it here resets the extra count
            // SignalsView.SelectSignalColor adds against its selection limit.
            if (SearchVM.SignalsPreviouslySelectedAlarms != null)
                SearchVM.SignalsPreviouslySelectedAlarms.Clear();
            SearchVM.comesFromAlarmsToSearchOfFilterAlarms = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these settings are ready when the
        /// constructor reads ChargeAlarmsFromMenu.
        /// </summary>
        private IAppSettings _appSettings = new AppSettings();

        public AlarmsView()
        {
            ToolbarItem rechargingItem = new ToolbarItem();
            rechargingItem.Icon = "ic_play";
            rechargingItem.Text = Device.RuntimePlatform != "iOS" ? AppResources.RechargeRealTime : "";
            rechargingItem.SetBinding(MenuItem.IconProperty, nameof(AlarmsVM.ToolBarRechargingIcon));
            rechargingItem.SetBinding(MenuItem.CommandProperty, nameof(AlarmsVM.UpdateRealTimeCommand));
            ToolbarItems.Add(rechargingItem);

            //Filters/Configure Graph
            ToolbarItems.Add(new ToolbarItem(Device.RuntimePlatform != "iOS" ? AppResources.ConfigureGraph : "", 
                                             "ic_filter_white_24dp",
                                             FilterButtonAsync
            ));
            if (Device.RuntimePlatform == "iOS" && !_appSettings.ChargeAlarmsFromMenu)
            {
                ToolbarItem addToSiriToolbarButton = Helpers.SiriHelper.ToolBarItemAddToSiri();
                ToolbarItems.Add(addToSiriToolbarButton);
            }
            _alarmsSubview = new AlarmsSubview();
            Content = _alarmsSubview.GetLayout(false, networkStatusWrapper);
        }

        private async void FilterButtonAsync()
        {
            var viewModel = BindingContext as AlarmsVM;
            if (viewModel != null)
            {
                // The version checks short-circuit: 23 is queried only when 21 is false, and 25
                // only when both are false. Any true result shows ServerUpdateRequired and stops
                // before the filter page opens.
                bool isVersion21 = await VersionManager.IsVersion21();
                if (!isVersion21)
                {
                    isVersion21 = await VersionManager.IsVersion23();
                }

                if (isVersion21 || await VersionManager.IsVersion25())
                {
                    MessageHelper.ShowInformationMessage(AppResources.ServerUpdateRequired, 2000);
                    return;
                }

                // The filter page opens only while no load is running and a filter exists. Each
                // opening creates a new page and subscribes a handler to its AcceptClicked event.
                if (!viewModel.IsRunningActivity && viewModel.AlarmFilter != null)
                {
                    AlarmFilter filter = viewModel.AlarmFilter;
                    FilterAlarmsView fdv = new FilterAlarmsView(filter, await DatesHelper.GetDateTimeNowAsync(viewModel.NetworkStatusOffline), _appSettings.ChargeAlarmsFromMenu || viewModel.isOnTheFlyFilter, AlarmsVM.rechargingModeOn);
                    fdv.AcceptClicked += Fdv_AcceptClicked;
                    await Navigation.PushAsync(fdv);
                }
            }
        }

        /// <summary>
        /// Receives the filter accepted on the FilterAlarmsView. The save and refresh run in order
        /// on the main thread, so the stored filter is written before the alarms reload with it. A
        /// filter whose Id equals AlarmManager.idNoSaveFilter is applied without saving.
        /// </summary>
        private void Fdv_AcceptClicked(AlarmFilter filter)
        {
            var vm = BindingContext as AlarmsVM;
            if (vm != null)
            {
                vm.AlarmFilter = filter;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (vm.AlarmFilter.Id != AlarmManager.idNoSaveFilter)
                {
                    await vm._alarmManager.SaveAlarmFilterFromDB(vm.AlarmFilter, AlarmManager.idPersonalizedFilter);
                }
                await vm.GetAlarmsRefresh(filter);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back handling; a pushed page pops itself without
            // waiting, the menu's page goes to the main page.
            if ((Navigation.NavigationStack.Count) > 1)
            {
                Navigation.PopAsync();
            }
            else
            {
                SMFramework.BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
            }
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            // The direct cast throws for a binding context of another type. The subview gets the
            // model before the base handler runs.
            _alarmsSubview.setViewModel((AlarmsVM)BindingContext);
            base.OnBindingContextChanged();
        }
    }
}
