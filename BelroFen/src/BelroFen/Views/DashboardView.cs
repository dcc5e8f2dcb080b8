/*
 * Builds a dashboard page that shows its items in two grids stacked in a scroll view under a
 * pull-to-refresh layout, and plays the view model's transitions between them. The grids and the
 * no-data panel get their data and visibility from bindings to a DashboardVM. When the binding
 * context is set, the page hands its containers to the view model and subscribes to its PreAnimate
 * and Animate events. The grids' FinishedLoading events feed loading flags back to the view model.
 * Disappearing the page resets per-element flags on every dashboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelroFen.Controls;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.ViewModels;
using Xamarin.Forms;
using SellaNor.Enums.Transitions;
using Syncfusion.SfPullToRefresh.XForms;
using SMFramework.ViewModels;
using SMFramework.Views;
using BelroFen.Helpers;
using BelroFen.Services.Settings;
using BelroFen.Resources;
using SMFramework.Styles;
using Refractored.XamForms.PullToRefresh;


namespace BelroFen.Views
{
    /// <summary>
    /// Vista Dashboardpara mostrar listado de charges
    /// </summary>
    public class DashboardView : SellaNorBaseContentPage
    {
        /// <summary>
        /// Static, so every instance shares these values; ExtendedGridControl overwrites both each
        /// time it builds a grid, choosing them by device idiom.
        /// </summary>
        public static double MAX_ROWS = 8;
        public static int MAX_COLUMNS = 4;
        /// <summary>
        /// The two grids swap roles on each transition: one holds the incoming dashboard while the
        /// other holds the outgoing one, selected by the evenTransition flag.
        /// </summary>
        private ExtendedGridDashboards _extendedGrid;
        private ExtendedGridDashboards _extendedGrid2;

        StackLayout wrapper = new StackLayout ();
        StackLayout wrapperRefresh = new StackLayout ();
        ScrollView scrollView = new ScrollView ();

        IAppSettings iAppSettings = new AppSettings ();
        /// <summary>
        /// Placeholder sizes used for slide offsets until the main-thread callback in the
        /// constructor replaces them with the real screen size.
        /// </summary>
        private double screenWidth = 1000;
        private double screenHeight = 1000;
        public DashboardView()
        {
            //If platform is iOS add voice support item
            if (Device.RuntimePlatform == Device.iOS && !iAppSettings.ChargeDashboardInitPage)
            {
                // The Siri toolbar item is added only on iOS and only when the charge dashboard is
                // not the start page.
                ToolbarItem siriyAddItem = SiriHelper.ToolBarItemAddToSiri ();
                ToolbarItems.Add(siriyAddItem);
            }


            // Get size screen
            Device.BeginInvokeOnMainThread(() =>
            {
                screenWidth = SizeHelper.GetScreenWidth();
                screenHeight = SizeHelper.GetScreenHeight();
            });

            //ExtendedGridControl We need to control if first grid had finished loading
            _extendedGrid = ExtendedGridControl();
            // Each grid has its own item source and visibility property, so the view model can
            // show or hide the two grids independently; IsEnabled follows visibility so a hidden
            // grid takes no taps.
            _extendedGrid.SetBinding(ExtendedGridDashboards.ItemsSourceProperty, "Elements");
            _extendedGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleElements");
            _extendedGrid.SetBinding(VisualElement.IsEnabledProperty, "IsVisibleElements");
            _extendedGrid.FinishedLoading += _extendedGrid_FinishedLoading;

            //ExtendedGridControl We need to control if first grid had finished loading
            _extendedGrid2 = ExtendedGridControl();
            _extendedGrid2.SetBinding(ExtendedGridDashboards.ItemsSourceProperty, "Elements2");
            _extendedGrid2.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleElements2");
            _extendedGrid2.SetBinding(VisualElement.IsEnabledProperty, "IsVisibleElements2");
            _extendedGrid2.FinishedLoading += _extendedGrid2_FinishedLoading;

            // Stack para mostrar Label no data found

            StackLayout chargeNoElementsStackLayout;
            // The no-data panel uses a different icon key and message depending on whether this
            // dashboard is configured as the start page.
            if (iAppSettings.ChargeDashboardInitPage)
            {
                chargeNoElementsStackLayout = BelroFen.Controls.HelperControls.GetNoDataStackLayout(iAppSettings, "home", AppResources.NoDataFoundInitPage, 0);
            }
            else
            {
                chargeNoElementsStackLayout = BelroFen.Controls.HelperControls.GetNoDataStackLayout(iAppSettings, "explorar", AppResources.NoDataFoundDashboard, 0);
            }


            
            chargeNoElementsStackLayout.AutomationId = "no_element_charge";
            // The empty-state panel sits first in the stack and is shown only while the view
            // model's IsVisibleLabelEmpty is true.
            chargeNoElementsStackLayout.SetBinding(IsVisibleProperty, "IsVisibleLabelEmpty");


           
            /* StackLayout transition:
            * Position 1: Label no data found if there is no 
            * Position 2: Extended grid with elements charges
            * Position 3: Extended grid to make a fake animation and avoid white screen     
            * */
            var stackTransition = new StackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { chargeNoElementsStackLayout, _extendedGrid, _extendedGrid2 }
            };

            scrollView = new ScrollView
            {
                IsClippedToBounds = true,
                Padding = new Thickness(10, 0, 10 ,0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = stackTransition
            };

            // Pull to refresh: Syncfusion on Android, Refractored on the other platforms
            Layout pullToRefresh;
            // Android gets a Syncfusion pull-to-refresh whose Refreshing event is forwarded to the
            // view model's RefreshCommand by DashboardView_Refreshing.
            if (Device.RuntimePlatform == Device.Android)
            {
                var sfPullToRefresh = new SfPullToRefresh
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    PullingThreshold = 150,
                    PullableContent = scrollView,
                    ProgressBackgroundColor = Color.White,
                    ProgressStrokeColor = Color.Black
                };
                sfPullToRefresh.Refreshing += DashboardView_Refreshing;
                pullToRefresh = sfPullToRefresh;
            }
            else
            {
                pullToRefresh = new PullToRefreshLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = scrollView
                };
            }

            pullToRefresh.SetBinding(VisualElement.IsEnabledProperty, "IsEnabledPullToRefresh");
            // The refreshing property is picked to match the control created above; the two-way
            // binding to IsBusy lets a pull gesture set IsBusy and lets the view model stop the
            // spinner by clearing it.
            pullToRefresh.SetBinding(Device.RuntimePlatform == Device.Android ? SfPullToRefresh.IsRefreshingProperty : PullToRefreshLayout.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only on iOS is the Refractored layout's command bound; on any platform other
                // than Android and iOS the layout is created with no refresh command.
                pullToRefresh.SetBinding(PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");
            }

            var gradientStack = new Gradient_Stack();

            var activityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.End,
                Color = Colors.MainColor
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningActivity");
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsRunningActivity");

            wrapperRefresh = new StackLayout () {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { pullToRefresh }
            };

            // Top-to-bottom order: network status, gradient header, the refreshable content, then
            // the activity indicator pinned at the end.
            wrapper = new StackLayout {
                Padding = 0,
                Spacing = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    networkStatusWrapper,
                    gradientStack,
                    wrapperRefresh,
                    activityIndicator}
            }; 

            // Queued on the main thread so the menu change and toolbar item run after construction
            // rather than inside it.
            Device.BeginInvokeOnMainThread(() => {
                EnableDisableMenu(this);
            });
            // Interface content
            Content = wrapper;
        }

        /// <summary>
        /// Returns ExtendedGridDashboards control
        /// </summary>
        private ExtendedGridDashboards ExtendedGridControl()
        {

            // On a phone each row holds at most 4 items; on tablet and desktop it holds at most
            // 12.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                MAX_ROWS = 8;
                MAX_COLUMNS = 4;
            }
            else 
            {
                // Tablet and desktop
                MAX_ROWS = 6;
                MAX_COLUMNS = 12;
            }

            ExtendedGridDashboards dgc = new ExtendedGridDashboards
            {
                MaxNumberItemsPerRow = MAX_COLUMNS,
                RowSpacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true,
                AutomationId = "dashboard_element",
                ItemTemplate = new DataTemplate(typeof(DashboardCellView))
            };

            // Item taps are routed to the view model's ItemSelectedCommand through the grid's
            // bindable command property.
            dgc.SetBinding(ExtendedGridDashboards.SelectedGridItemCommandProperty, "ItemSelectedCommand");
            return dgc;
        }

        /// <summary>
        /// Al cambiar el Contexto de la página tratamos el Evento Animate del VM cada vez que cambiamos de CategoriaDash mandamos iniciar la animación
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            DashboardVM vm = this.BindingContext as DashboardVM;
            if (vm != null)
            {
                // The view model receives the refresh wrapper, scroll view and both grids so it
                // can work on them directly during transitions.
                vm.SetWrapperRefreshAndScrollView(wrapperRefresh, scrollView, _extendedGrid, _extendedGrid2);
                vm.PreAnimate += Vm_PreAnimate;
                vm.Animate += Vm_Animate;
            }
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// On anmatiom start, preload some animations
        /// </summary>
        private async Task Vm_PreAnimate(bool evenTransition, DTODashboardTransition transition)
        {
            // With evenTransition true, the first grid enters and the second leaves; with false
            // the roles are reversed.
            ExtendedGridDashboards grdEntry  = evenTransition? _extendedGrid : _extendedGrid2;
            ExtendedGridDashboards grdOutput = evenTransition ? _extendedGrid2 : _extendedGrid;
            // The transition's AnimDuration is scaled by 1000 to get milliseconds; a value of 2
            // gives 2000.
            uint duration = (uint) transition.AnimDuration * 1000;
            // Sets each grid's starting state before Vm_Animate runs: Fade hides the entering
            // grid, Right, Left and Up move it off screen instantly with a zero-length translate,
            // Overlap fades the leaving grid out over the full duration, and Down slides the
            // leaving grid up by the screen height over the full duration.
            switch (transition.AnimationType)
            {
                case AnimationType.None:
                    break;
                case AnimationType.Fade:
                    grdEntry.Opacity = 0.0;
                    break;
                case AnimationType.Overlap:
                    await grdOutput.FadeTo(0, duration);
                    break;
                case AnimationType.Right:
                    // For example, with screenWidth 1000 the entering grid is placed at x 1000, so
                    // Vm_Animate can slide it back to 0.
                    await grdEntry.TranslateTo(screenWidth, 0, 0);
                    break;
                case AnimationType.Left:
                    await grdEntry.TranslateTo(-screenWidth, 0, 0);
                    break;
                case AnimationType.Up:
                    await grdEntry.TranslateTo(0, screenHeight, 0);
                    break;
                case AnimationType.Down:
                    await grdOutput.TranslateTo(0, -screenHeight, duration);
                    break;
            }
        }

        private async Task Vm_Animate (bool evenTransition, DTODashboardTransition transition)
        {
            ExtendedGridDashboards grdEntry  = evenTransition? _extendedGrid : _extendedGrid2;
            ExtendedGridDashboards grdOutput = evenTransition ? _extendedGrid2 : _extendedGrid;
            uint duration = (uint) transition.AnimDuration * 1000;
            // Completes what Vm_PreAnimate set up: entering grids fade in or slide back to the
            // origin over the duration, None just waits the duration, Overlap restores the leaving
            // grid to full opacity at once, and Down snaps the leaving grid back to the origin
            // with a zero-length translate.
            switch (transition.AnimationType)
            {
                case AnimationType.None:
                    await Task.Delay((int) duration);
                    break;
                case AnimationType.Fade:
                    await grdEntry.FadeTo(1, duration);
                    break;
                case AnimationType.Overlap:
                    grdOutput.Opacity = 1;
                    break;
                case AnimationType.Right:
                    await grdEntry.TranslateTo(0, 0, duration);
                    break;
                case AnimationType.Left:
                    await grdEntry.TranslateTo(0, 0, duration);
                    break;
                case AnimationType.Up:
                    await grdEntry.TranslateTo(0, 0, duration);
                    break;
                case AnimationType.Down:
                    await grdOutput.TranslateTo(0, 0, 0);
                    break;
            }
        }

        /// <summary>
        /// Raised only by the Android pull-to-refresh control; it does nothing while the binding
        /// context is not a DashboardVM.
        /// </summary>
        private void DashboardView_Refreshing(object sender, System.EventArgs e)
        {
            DashboardVM vm = this.BindingContext as DashboardVM;
            if (vm != null)
            {
                vm.RefreshCommand.Execute(null);
            }
        }
        /// <summary>
        /// Sets Dash1FinishedLoading and stops the activity indicator when Dashboards is null or
        /// holds 0 or 1 dashboards.
        /// </summary>
        private void _extendedGrid_FinishedLoading(object sender, System.EventArgs e)
        {
            DashboardVM vm = this.BindingContext as DashboardVM;
            if (vm != null)
            {
                vm.Dash1FinishedLoading = true;
                if (vm.Dashboards == null || vm.Dashboards.Count <= 1)
                {
                    vm.IsRunningActivity = false;
                }
            }
        }

        /// <summary>
        /// Only records that the second grid has loaded; unlike the first grid's handler it never
        /// touches the activity indicator.
        /// </summary>
        private void _extendedGrid2_FinishedLoading(object sender, System.EventArgs e)
        {
            DashboardVM vm = this.BindingContext as DashboardVM;
            if (vm != null)
            {
                vm.Dash2FinishedLoading = true;
            }
        }

        /// <summary>
        /// When MostrarMenu is false, the app's master-detail menu is disabled and a logout toolbar
        /// item is added to the given page. If the main page is not a BaseMasterDetailPage of
        /// MenuVM and MenuView, the cast throws and the exception is logged instead of propagating.
        /// </summary>
        public async static void EnableDisableMenu (BaseContentPage baseContentPage)
        {
            try
            {
                if (!new AppSettings().MostrarMenu)
                {
                //Disabled menu
                ((BaseMasterDetailPage<MenuVM, MenuView>)Application.Current.MainPage).EnableDisableMenu(false);

                baseContentPage.ToolbarItems.Add(new ToolbarItem(AppResources.MenuLogout, "ic_logout", () => DashboardView.Logout()));
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Cierra la sesión
        /// </summary>
        public static void Logout()
        {
            // Ends the session through the external settings view model; the logout toolbar item
            // added by EnableDisableMenu calls this.
            ExternalSettingsVM.CloseSession();
        }

        /// <summary>
        /// Returning true tells the platform the back press has been handled, so the default back
        /// navigation never runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // A page alone on its stack (the home page, a linked dashboard) is a root page.
            if ((Navigation.NavigationStack.Count) == 1)
            {
                // On a root page the app is minimized rather than closed or popped.
                DependencyService.Get<IPlatformFeatures>().MinimizeApp();
            }
            else
            {
                Navigation.PopAsync();
            }
            return true;
        }

        /// <summary>
        /// Walks every dashboard and every non-null element in it, clearing SavingDocument and
        /// setting finishedLoading to true before the page leaves the screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            DashboardVM vm = this.BindingContext as DashboardVM;
            // Skips the loop when the binding context is not a DashboardVM or when Dashboards is
            // null or empty.
            if (vm != null && vm.Dashboards != null && vm.Dashboards.Count > 0)
            {
                for (int i = 0; i < vm.Dashboards.Count; i++)
                {
                    // Dashboards whose element list is null or empty are skipped.
                    if (vm.Dashboards[i].DashboardElements != null && vm.Dashboards[i].DashboardElements.Count > 0)
                    {
                        for (int j = 0; j < vm.Dashboards[i].DashboardElements.Count; j++)
                        {
                            ElementoDashboard ce = vm.Dashboards[i].DashboardElements[j];
                            if (ce != null)
                            {
                                ce.SavingDocument = false;
                                ce.finishedLoading = true;
                            } 
                        }
                    }
                }
            }

            base.OnDisappearing();
        }
    }
}
