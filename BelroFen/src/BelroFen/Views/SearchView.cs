/*
 * Builds a two-tab search page: a signals tab whose content comes from SignalsSearchSubview, and a
 * documents tab built here. The documents tab holds a search bar, a busy indicator, two
 * empty-state messages, a hierarchy result list and a recents list, all bound to properties of the
 * page's SearchVM. The constructor builds both layouts, adds toolbar items whose commands are
 * bound to the view model, and subscribes to messages that switch tabs on the main thread. Each
 * new binding context is passed on to the subview, and tapping a recent item either clears the
 * recents or reruns that search.
 */
using BelroFen.Controls;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using Syncfusion.ListView.XForms;
using SMFramework;
using SMFramework.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using BelroFen.ViewModels;
using BelroFen.Helpers;
using BelroFen.Platform;
using BelroFen.Models;
using ListView = Xamarin.Forms.ListView;


namespace BelroFen.Views
{
    public class SearchView : BaseTabbedPage
    {
        /// <summary>
        /// Created in BuildLayout, which the constructor always calls, so OnDisappearing can rely
        /// on it not being null.
        /// </summary>
        ListView _searchListViewHierarchy;

        /// <summary>
        /// Supplies the signals tab content and receives the SearchVM whenever the binding context
        /// changes.
        /// </summary>
        SignalsSearchSubview _signalsSearchSubView;

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Resets the selected hierarchy result when the page is left, so the last chosen row
            // is not still shown as selected on return.
            _searchListViewHierarchy.ClearValue(ListView.SelectedItemProperty);
        }


        /// <summary>
        /// Field initializers run before the constructor body, so both tab pages exist by the time
        /// BuildLayout reads their networkStatusWrapper and sets their Content.
        /// </summary>
        SellaNorBaseContentPage pageForSignals = new SellaNorBaseContentPage();
        SellaNorBaseContentPage pageForDocuments = new SellaNorBaseContentPage();

        public SearchView()
        {

            Title = BelroFen.Resources.AppResources.MenuSearch;
            // Must be created before BuildLayout, which calls GetSignalsSearchLayout on it.
            _signalsSearchSubView = new SignalsSearchSubview();


            BuildLayout();

            pageForSignals.Title = BelroFen.Resources.AppResources.MenuSignals;
            pageForDocuments.Title = BelroFen.Resources.AppResources.Documents;

            // Turns off swiping between tabs on Android, so tabs change only by tapping them or
            // through the messages subscribed below.
            this.On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false);

            if (Device.RuntimePlatform == "iOS")
            {
                pageForSignals.Icon = "signals";
                pageForDocuments.Icon = "documentos";
            }

            var rechargeItem = new ToolbarItem();
            rechargeItem.Icon = "ic_play";
            rechargeItem.AutomationId = "button_play";
            // On iOS the text is empty and only the icon shows; on other platforms the localized
            // text is used.
            rechargeItem.Text = Device.RuntimePlatform != "iOS"
            ? BelroFen.Resources.AppResources.RechargeRealTime : "";
            // The fixed "ic_play" icon is only the starting value; the bound ToolBarRechargingIcon
            // replaces it once the view model provides one.
            rechargeItem.SetBinding(MenuItem.IconProperty, "ToolBarRechargingIcon");
            rechargeItem.SetBinding(MenuItem.CommandProperty, "RechargeRealTimeCommand");
            pageForSignals.ToolbarItems.Add(rechargeItem);

            pageForSignals.AutomationId = "signals_page";
            pageForDocuments.AutomationId = "documents_page";

            var alarmsItem = new ToolbarItem();
            alarmsItem.Icon = "ic_alarmToolbar";
            alarmsItem.Text = Device.RuntimePlatform != "iOS" ? BelroFen.Resources.AppResources.AlarmFilter : "";
            alarmsItem.SetBinding(MenuItem.CommandProperty, "AlarmCommand");
            pageForSignals.ToolbarItems.Add(alarmsItem);

            var chartItem = new ToolbarItem();
            chartItem.Text = Device.RuntimePlatform != "iOS" ? BelroFen.Resources.AppResources.ChartItem : "\u00A0";
            chartItem.Icon = "graph_blanco";
            chartItem.AutomationId = "button_graph";
            chartItem.SetBinding(MenuItem.CommandProperty, "ChartCommand");
            pageForSignals.ToolbarItems.Add(chartItem);

            if (Device.RuntimePlatform == "iOS")
            {
                // Each tab gets its own item from a separate call rather than sharing one
                // ToolbarItem.
                var siriToolBarItem = SiriHelper.ToolBarItemAddToSiri();
                pageForSignals.ToolbarItems.Add(siriToolBarItem);
                var siriDocumentsToolBarItem = SiriHelper.ToolBarItemAddToSiri();
                pageForDocuments.ToolbarItems.Add(siriDocumentsToolBarItem);
            }

            // Signals is added first, so it is the first tab and the initial current page.
            this.Children.Add(pageForSignals);
            this.Children.Add(pageForDocuments);

            // Any sender typed as object that publishes this message switches the tab; the page
            // itself is the subscriber.
            MessagingCenter.Subscribe<object>(this, "ChangeToDocumentsPage",
            (sender) =>
            {
                ChangeToDocumentsPage();
            });

            MessagingCenter.Subscribe<object>(this, "ChangeToSignalsPage",
            (sender) =>
            {
                ChangeToSignalsPage();
            });
        }

        protected override void OnBindingContextChanged()
        {
            // The binding context must be a SearchVM; any other non-null type makes this cast
            // throw InvalidCastException.
            _signalsSearchSubView.setViewModel((SearchVM)this.BindingContext);
            base.OnBindingContextChanged();
        }

        void ChangeToDocumentsPage()
        {
            try
            {
                // The tab change is queued onto the UI thread because a message may arrive on any
                // thread; the catch only covers queueing, not errors inside the lambda, which runs
                // later.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.CurrentPage = pageForDocuments;
                });
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        void ChangeToSignalsPage()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.CurrentPage = pageForSignals;
                });
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }



        void BuildLayout()
        {

            var settings = new AppSettings();

            // The search bar comes from the subview's static factory but is placed on the
            // documents tab.
            var searchBar = SignalsSearchSubview.createSearchBar();

            var dataTemplate = new DataTemplate(typeof(HierarchyCellView));

            var activityIndicator = new ActivityIndicator()
            {
                Color = SMFramework.Styles.Colors.MainColor
            };

            // One view model flag drives both IsRunning and IsVisible, so the indicator takes no
            // space when idle.
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningActivityHierarchy");
            activityIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsRunningActivityHierarchy");

            // Both empty-state layouts use the same icon; this one shows when a search found
            // nothing, the next one when no text has been entered yet.
            var layoutNoDataSearchBar = HelperControls.GetNoDataStackLayout(settings, "lupaG",
                     AppResources.NoDataFoundSearch);

            layoutNoDataSearchBar.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleLabelListViewEmptyHierarchy");

            var layoutNoWrittenSearchBarText = HelperControls.GetNoDataStackLayout(settings, "lupaG",
                AppResources.NoSearch);

            layoutNoWrittenSearchBarText.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleInitMessage");

            // RecycleElement reuses cells while scrolling, so HierarchyCellView has to refresh
            // itself from each new binding context.
            _searchListViewHierarchy = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = dataTemplate,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
            };


            _searchListViewHierarchy.SetBinding(ListView.ItemsSourceProperty, "SearchResultsHierarchy");
            // A selected row is written back to SelectedSearchResultHierarchy, which is how the
            // view model learns of the chosen result.
            _searchListViewHierarchy.SetBinding(ListView.SelectedItemProperty, "SelectedSearchResultHierarchy");
            _searchListViewHierarchy.SetBinding(View.IsVisibleProperty, "IsVisibleListViewHierarchy");
            _searchListViewHierarchy.VerticalOptions = LayoutOptions.FillAndExpand;


            // Recents use a Syncfusion list whose template is picked per item; taps go to the
            // handler below instead of through a bound selection.
            var _sfListViewSearchRecents = new SfListView()
            {
                ItemTemplate = new RecentsDataTemplateSelector(),
            };

            _sfListViewSearchRecents.SetBinding(SfListView.ItemsSourceProperty, "SearchResultsHierarchyRecents");
            _sfListViewSearchRecents.SetBinding(Xamarin.Forms.View.IsVisibleProperty, "IsVisibleListViewHierarchyRecents");
            _sfListViewSearchRecents.ItemTapped += _searchListViewHierarchyRecents_ItemTapped;
            _sfListViewSearchRecents.SelectionBackgroundColor = Color.White;
            _sfListViewSearchRecents.Margin = new Thickness(0);



            // Stacks the indicator, both messages and both lists; which of them appear is decided
            // by the view model's visibility flags.
            var secondarySignalsLayout = new MR.Gestures.StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    activityIndicator,
                    layoutNoDataSearchBar,
                    layoutNoWrittenSearchBarText,
                    _searchListViewHierarchy,
                    _sfListViewSearchRecents

            }
            };

            // The signals tab content is built by the subview and shows the signals page's network
            // status wrapper.
            var signalsSearchSubView = _signalsSearchSubView.GetSignalsSearchLayout(pageForSignals.networkStatusWrapper);

            Gradient_Stack sep = new Gradient_Stack();


            var signalsMainSearchLayout = new StackLayout
            {
                Padding = new Thickness(3, 0, 3, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {   
                    searchBar,
                    secondarySignalsLayout
                }
            };

            // The documents tab stacks its network status wrapper, a gradient separator, and then
            // the search bar with the results.
            var documentsMainSearchLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                   pageForDocuments.networkStatusWrapper,
                   sep,
                   signalsMainSearchLayout

                }
            };

            pageForSignals.Content = signalsSearchSubView;
            pageForDocuments.Content = documentsMainSearchLayout;

        }

        private async void _searchListViewHierarchyRecents_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var vm = (SearchVM)this.BindingContext;

            // ItemData must be a Recent; an item flagged isRemoveRecentsItem clears the recents
            // instead of searching.
            if (((Recent)e.ItemData).isRemoveRecentsItem)
            {
                vm.RemoveRecentsAction();
            }
            else
            {
                string searchText = ((Recent)e.ItemData).searchText;
                // Items with null or empty text do nothing.
                if (!string.IsNullOrEmpty(searchText))
                {
                    // withTimer is off only while SearchText is assigned and is back on before the
                    // search is started directly below.
                    vm.withTimer = false;
                    vm.SearchText = searchText;
                    vm.withTimer = true;
                    await vm.PerformSearch("", searchText);
                    // Recorded only after PerformSearch completes; if it throws,
                    // previousSearchText keeps its old value.
                    vm.previousSearchText = searchText;
                }
            }

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back navigation, so back always goes to the main
            // page instead.
            BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
            return true;
        }
    }
}
