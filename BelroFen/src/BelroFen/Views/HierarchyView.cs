/*
 * Shows the HierarchyVM's Hierarchies collection either as a swipeable list or as a thumbnail
 * grid. The constructor builds the whole layout once, so view-model bindings resolve only when a
 * BindingContext is set. Both mode views are always present in the page; the IsVisibleListModeView
 * and IsVisibleThumbnailModeView flags decide which one shows. In list mode, the swipe handlers
 * share the swiped row index through itemIndex, and a right swipe released at 70 or more on a
 * qualifying leaf asset loads that item's details. Pull-to-refresh and the back button are both
 * routed to the view model or to navigation.
 */
using System;
using System.Threading.Tasks;

using SMFramework;
using SMFramework.Styles;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using SelectionMode = Syncfusion.ListView.XForms.SelectionMode;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;
using Syncfusion.SfPullToRefresh.XForms;

using SellaNor.Enums;
using BelroFen.Controls;
using BelroFen.Models;
using BelroFen.ViewModels;
using BelroFen.Platform;
using BelroFen.Helpers;
using BelroFen.Services.Settings;
using BelroFen.Resources;


namespace BelroFen.Views
{
    class HierarchyView : SellaNorBaseContentPage
    {
        #region fields

        /// <summary>
        /// Defines the index of the current swipped item
        /// </summary>
        int itemIndex = -1;

        /// <summary>
        /// List-mode list view, assigned in ListModeView while the constructor runs; OnDisappearing
        /// and DetailsAsync use it without a null check, so they depend on construction having
        /// finished.
        /// </summary>
        SfListView _hierarchy;

        #endregion

        /// <summary>
        /// Re-reads the stored thumbnail setting each time the page appears. It sets the toolbar
        /// icon to the mode the user would switch to: with thumbnail mode on the icon is
        /// "modoLista", otherwise "modoThumbnail".
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext != null)
            {
                // The as-cast gives null for any other context type, and the page then leaves the
                // icon unchanged.
                var ViewModel = BindingContext as HierarchyVM;
                if (ViewModel != null)
                {
                    if (new AppSettings().ThumbnailModeOn)
                    {
                        ViewModel.ChangeViewModeIcon = "modoLista";
                    }
                    else
                    {
                        ViewModel.ChangeViewModeIcon = "modoThumbnail";
                    }
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _hierarchy.ClearValue(Xamarin.Forms.ListView.SelectedItemProperty);
        }

        /// <summary>
        /// The toolbar text is empty on iOS, so only the icon shows there. The initial "modoLista"
        /// icon is replaced by the ChangeViewModeIcon binding once a view model is attached.
        /// </summary>
        public HierarchyView()
        {
            ToolbarItem changeViewMode = new ToolbarItem
            {
                Icon = (FileImageSource)"modoLista",
                Text = Device.RuntimePlatform != Device.iOS ? AppResources.ChangeViewMode : "",
                AutomationId = "changeView_button"
            };

            /**
             * Binding declarations
             */
            changeViewMode.SetBinding(MenuItem.IconProperty, "ChangeViewModeIcon");
            // Tapping the toolbar item runs the view model's ChangeViewModeCommand; the visibility
            // flags that command changes are what swap the two mode views.
            changeViewMode.SetBinding(MenuItem.CommandProperty, "ChangeViewModeCommand");
            /*
             * End of Binding declarations
             */

            ToolbarItems.Add(changeViewMode);

            // Content is built before any BindingContext exists; each SetBinding made inside waits
            // and resolves against the view model once it is set.
            Content = GetLayout();

        }

        Xamarin.Forms.View GetLayout()
        {
            // This panel shows only while IsVisibleLabelListViewEmpty is true.
            StackLayout noData = HelperControls.GetNoDataStackLayout(new AppSettings(), "explorar", AppResources.NoDataFoundHierarchy );

            /**
             * Binding declarations
             */
            noData.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleLabelListViewEmpty");

            noData.AutomationId = "error";


            Gradient_Stack gradient = new Gradient_Stack();

            // Both mode views are always built and added. ListModeView must run here because it is
            // where _hierarchy gets assigned.
            StackLayout listModeView = null, thumbnailModeView = null;

            listModeView = ListModeView();
            listModeView.AutomationId = "list_mode";

            thumbnailModeView = ThumbnailModeView();
            thumbnailModeView.AutomationId = "thumbnail_mode";

            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                Color = Colors.MainColor
            };
            // The indicator and its container both follow IsRunningActivity, so the container's
            // 30-unit top padding takes up no space while nothing is loading.
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningActivity");

            StackLayout activityIndicatorContainer = new StackLayout
            {
                Padding = new Thickness(0, 30, 0, 0),
                Children =
                {
                    activityIndicator
                }
            };
            activityIndicatorContainer.SetBinding(StackLayout.IsVisibleProperty, "IsRunningActivity");

            // Children are stacked top to bottom in this order, and the two mode views sit last,
            // below the status, no-data and loading areas.
            StackLayout masterLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Children =
                {
                   networkStatusWrapper,
                   gradient,
                   noData,
                   activityIndicatorContainer,
                   listModeView,
                   thumbnailModeView
                }
            };
            return masterLayout;
        }

        StackLayout ListModeView()
        {
            // Each row is created from HierarchyCellView with the row's Hierarchy as its binding
            // context.
            DataTemplate itemTemplate = new DataTemplate(typeof(HierarchyCellView));

            _hierarchy = new SfListView();
            _hierarchy.ItemTemplate = itemTemplate;
            _hierarchy.HorizontalOptions = LayoutOptions.FillAndExpand;
            _hierarchy.VerticalOptions = LayoutOptions.FillAndExpand;


            /**
             * Binding declarations
             */
            _hierarchy.SetBinding(SfListView.ItemsSourceProperty, "Hierarchies");

            // Rows take the height of their content instead of one fixed height.
            _hierarchy.AutoFitMode = AutoFitMode.Height;
            _hierarchy.ItemTapped += _hierarchy_ItemTapped;
            _hierarchy.BackgroundColor = Color.White;
            // A transparent selection colour means tapped rows are not highlighted; the tap is
            // passed on to the view model through ItemTapped.
            _hierarchy.SelectionBackgroundColor = Color.Transparent;


            #region SwipeTemplate

            // Swiping a row to the right reveals a DetailsCellSwipeView behind it.
            _hierarchy.RightSwipeTemplate = new DataTemplate(() =>
            {
                return new DetailsCellSwipeView();
            });
            _hierarchy.AllowSwiping = true;
            _hierarchy.SelectionMode = SelectionMode.Multiple;
            // The swipe view opens up to 360 units. The swipe handlers use 70, the same value as
            // SwipeThreshold, as the point where details become visible and get loaded.
            _hierarchy.SwipeOffset = 360;
            _hierarchy.SwipeThreshold = 70;
            _hierarchy.SwipeStarted += _hierarchy_SwipeStarted;
            _hierarchy.SwipeEnded += _hierarchy_SwipeEnded;
            _hierarchy.Swiping += _hierarchy_Swiping;

            #endregion

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the list's height request is set to the screen height.
                _hierarchy.HeightRequest = SizeHelper.GetScreenHeight();
            }

            StackLayout contentView = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { _hierarchy }
            };

            Xamarin.Forms.Layout pullToRefreshContent;

            // Android uses SfPullToRefresh, whose Refreshing event reaches RefreshCommand through
            // HierarchyView_Refreshing. Other platforms use the Refractored layout, which binds
            // RefreshCommand directly.
            if (Device.RuntimePlatform == Device.Android)
            {
                pullToRefreshContent = new SfPullToRefresh
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    PullingThreshold = 150,
                    PullableContent = contentView,
                    ProgressBackgroundColor = Color.White,
                    ProgressStrokeColor = Color.Black,
                };

                ((SfPullToRefresh)pullToRefreshContent).Refreshing += HierarchyView_Refreshing;
                // The two-way IsBusy binding lets a pull set IsBusy and lets the view model stop
                // the spinner by clearing it.
                pullToRefreshContent.SetBinding(SfPullToRefresh.IsRefreshingProperty, new Binding("IsBusy", mode: BindingMode.TwoWay));
            }
            else
            {
                pullToRefreshContent = new Refractored.XamForms.PullToRefresh.PullToRefreshLayout
                {
                    Content = contentView,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                pullToRefreshContent.SetBinding(Refractored.XamForms.PullToRefresh.PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");
                pullToRefreshContent.SetBinding(Refractored.XamForms.PullToRefresh.PullToRefreshLayout.IsRefreshingProperty, new Binding("IsBusy", mode: BindingMode.TwoWay));
                // Only on the non-Android path does the refresh layout's own visibility follow the
                // list-mode flag.
                pullToRefreshContent.SetBinding(Refractored.XamForms.PullToRefresh.PullToRefreshLayout.IsVisibleProperty, new Binding("IsVisibleListModeView", mode: BindingMode.TwoWay));
            }

            StackLayout stacklayout = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    pullToRefreshContent,
                }
            };

            /**
             * Binding declarations
             */
            _hierarchy.SetBinding(View.IsVisibleProperty, "IsVisibleListModeView");
            // IsEnabled follows the same flag, so the list's container is also disabled while list
            // mode is hidden.
            contentView.SetBinding(View.IsEnabledProperty, "IsVisibleListModeView");
            stacklayout.SetBinding(View.IsVisibleProperty, "IsVisibleListModeView");

            return stacklayout;
        }

        /// <summary>
        /// Runs the view model's RefreshCommand with a null parameter when the Android pull gesture
        /// fires; with no HierarchyVM context nothing runs.
        /// </summary>
        void HierarchyView_Refreshing(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as HierarchyVM;
            if (ViewModel != null)
            {
                ViewModel.RefreshCommand.Execute(null);
            }
        }

        StackLayout ThumbnailModeView()
        {
            /**
             * Thumbnail mode data
             */
            ExtendedGrid _thumbnailGrid = new ExtendedGrid
            {
                MaxNumberItemsPerRow = Device.Idiom == TargetIdiom.Phone ? 2 : 4,
                RowSpacing = 1,
                ColumnSpacing = 1,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true
            };

            _thumbnailGrid.ItemTemplate = new DataTemplate(typeof(ThumbnailCellView));

            /**
             * Binding declarations
             */
            _thumbnailGrid.SetBinding(ExtendedGrid.ItemsSourceProperty, "Hierarchies", BindingMode.TwoWay);

            // The grid sits inside a scroll view, so rows beyond the screen can be scrolled to.
            var _thumbnailGridSV = new MR.Gestures.ScrollView
            {
                IsClippedToBounds = true,
                Padding = new Thickness(10, 0, 10, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = _thumbnailGrid,
            };

            // Thumbnail mode uses the Refractored refresh layout on every platform, bound to
            // RefreshCommand and IsBusy like the list mode.
            var pullToRefreshThumbnailMode = new Refractored.XamForms.PullToRefresh.PullToRefreshLayout
            {
                Content = _thumbnailGridSV,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            pullToRefreshThumbnailMode.SetBinding(Refractored.XamForms.PullToRefresh.PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");
            pullToRefreshThumbnailMode.SetBinding(Refractored.XamForms.PullToRefresh.PullToRefreshLayout.IsRefreshingProperty, new Binding("IsBusy", mode: BindingMode.TwoWay));

            StackLayout stacklayout = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    pullToRefreshThumbnailMode,
                }
            };

            // The refresh layout and its outer stack both follow IsVisibleThumbnailModeView.
            pullToRefreshThumbnailMode.SetBinding(View.IsVisibleProperty, new Binding("IsVisibleThumbnailModeView", mode: BindingMode.TwoWay));

            stacklayout.SetBinding(View.IsVisibleProperty, "IsVisibleThumbnailModeView", BindingMode.TwoWay);

            return stacklayout;
        }

        #region Events

        void _hierarchy_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var ViewModel = BindingContext as HierarchyVM;

            if (ViewModel != null)
            {
                // An item that is not a Hierarchy becomes null here, and null is then assigned to
                // SelectedHierarchy.
                var selectedHierarchy = e.ItemData as Hierarchy;

                ViewModel.SelectedHierarchy = selectedHierarchy;
            }
        }

        // Occurs when swiping is started. 
        void _hierarchy_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // For getting the item of Container while SwipeStarted, use ItemIndex
            var ViewModel = BindingContext as HierarchyVM;
            if (ViewModel != null)
            {
                // ItemIndex is used directly as an index into Hierarchies, so row positions must
                // match the collection's order.
                var item = ViewModel.Hierarchies[e.ItemIndex];
                // A swipe is cancelled unless the item is of type Leaf_type_Asset and
                // isRealHierarchyLeafAsset is true. For example, a leaf asset whose flag is false
                // cannot be swiped.
                if (item.IdTipoAgrupacionEnum != NodeType.Leaf_type_Asset || !item.isRealHierarchyLeafAsset)
                {
                    e.Cancel = true;
                }
            }

            // The shared index is cleared at the start of every swipe, whether or not the swipe
            // was cancelled.
            itemIndex = -1;
        }

        /// <summary>
        /// Occurs when item is swiping.
        /// </summary>
        void _hierarchy_Swiping(object sender, SwipingEventArgs e)
        {
            var ViewModel = BindingContext as HierarchyVM;
            if (ViewModel != null)
            {
                // Records the swiped row so SwipeEnded and DetailsAsync work on the same item.
                itemIndex = e.ItemIndex;
                var item = ViewModel.Hierarchies[itemIndex];

                // Offsets of 70 or more show the details on a lightened grey. Below that, for
                // example at an offset of 50, the details are hidden and the grey is lightened
                // twice.
                if (e.SwipeOffSet >= 70)
                {
                    item.SwipeDetailsVisibility = true;
                    item.SwipeViewBackgroundColor = ColorExtensions.Lighter(Color.Gray);
                }
                else
                {
                    //For setting the swipe details visible to false while swiping
                    item.SwipeDetailsVisibility = false;
                    item.SwipeViewBackgroundColor = ColorExtensions.Lighter(ColorExtensions.Lighter(Color.Gray));
                }
            }
        }

        /// <summary>
        /// Occurs when swiping is ended.
        /// </summary>
        async void _hierarchy_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            // Details load only when the swipe is released at an offset of 70 or more. A shorter
            // swipe just has its offset set to zero.
            if (e.SwipeOffset >= 70)
            {
                itemIndex = e.ItemIndex;
                await DetailsAsync();
            }

            // This runs only after DetailsAsync has finished, because the handler awaits it first.
            e.SwipeOffset = 0;
        }

        /// <summary>
        /// Reads itemIndex, which SwipeEnded sets just before the call. It passes the item, the
        /// view model's Navigator and its offline flag to the static HierarchyVM.LoadDetails, then
        /// resets the open swipe once loading is done.
        /// </summary>
        async Task DetailsAsync()
        {
            var ViewModel = BindingContext as HierarchyVM;
            if (ViewModel != null)
            {
                await HierarchyVM.LoadDetails(ViewModel.Hierarchies[itemIndex], ViewModel.Navigator, ViewModel.NetworkStatusOffline);
                _hierarchy.ResetSwipe(false);
            }
        }
        #endregion

        /// <summary>
        /// Always returns true, so the platform's own back handling never runs. A null
        /// actualHierarchyElement sends the app to the main page; otherwise one page is popped off
        /// the navigation stack.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (BindingContext != null)
                {

                    // The direct cast throws for a context that is not a HierarchyVM, and the
                    // catch below handles that.
                    if (((HierarchyVM)BindingContext).actualHierarchyElement == null)
                    {
                        BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
                    }
                    else
                    {
                        Navigation.PopAsync();
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure is logged as an error, and on Android the app is then minimized.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);

                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IPlatformFeatures>().MinimizeApp();
                }
            }

            return true;
        }
    }
}
