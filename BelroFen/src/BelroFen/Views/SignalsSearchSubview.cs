/*
 * Builds the signal search screen. A search bar sits above a vertical stack that holds the
 * empty-result and initial-message panels, the paged signal results list, the recents list and an
 * activity indicator, all bound to the view model. Scrolling to the bottom of a full page asks the
 * view model for more results through a timer, and a right swipe past offset 70 on a result opens
 * its details page. Every handler uses the view model passed to setViewModel, so it must be set
 * before the lists raise tap, swipe or scroll events.
 */
#region Imports

using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using Syncfusion.ListView.XForms;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;
using Syncfusion.GridCommon.ScrollAxis;
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

#endregion Imports

namespace BelroFen.Views
{
	public class SignalsSearchSubview
	{
		private SearchVM vm;
		private ScrollAxisBase scrollRows;
		private VisualContainer visualContainer;
		private SfListView _searchListViewSignals;
		/// <summary>
		/// Static, so all instances share one pending load-more timer; any earlier timer is
		/// disposed before a new one is created.
		/// </summary>
		private static Timer timer;
		/// <summary>
		/// Set once the bottom of a full page has triggered a load, so later scroll changes at that
		/// same position don't schedule another. Cleared as soon as the bottom is left or the list
		/// is empty.
		/// </summary>
		public bool isFooterLoaded = false;
		private Frame frame;

		private ActionOnSwipeEndingEnum _actionOnSwipeEnding;
		/// <summary>
		/// Index into vm.SearchResultsSignals of the item being swiped, or -1 between swipes.
		/// Details reads it, so it must be set before that call.
		/// </summary>
		private int itemIndex = -1;

		#region toolbar

		public void setViewModel(SearchVM _viewModel)
		{
			vm = _viewModel;
		}

		#endregion

		public StackLayout GetSignalsSearchLayout(StackLayout networkStatusWrapper)
		{
			var settings = new AppSettings();
			SearchBar searchBar = createSearchBar();

			DataTemplate itemTemplate = new DataTemplate(typeof(SignalsCellView));

			var activity = new ActivityIndicator
			{
				Color = SMFramework.Styles.Colors.MainColor
			};
			activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningActivitySignals");
			activity.SetBinding(ActivityIndicator.IsVisibleProperty, "IsRunningActivitySignals");

			var emptyStackLayout = HelperControls.GetNoDataStackLayout(settings, "lupaG",
															AppResources.NoDataFoundSearch, 0);
			emptyStackLayout.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleLabelListViewEmptySignals");

			var initMessageStackLayout = HelperControls.GetNoDataStackLayout(settings, "lupaG",
															AppResources.NoSearch, 0);
			initMessageStackLayout.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleInitMessage");

			_searchListViewSignals = new SfListView
			{
				ItemTemplate = itemTemplate
			};
			_searchListViewSignals.SetBinding(SfListView.ItemsSourceProperty, "Signals");
			_searchListViewSignals.AutoFitMode = AutoFitMode.Height;
			_searchListViewSignals.ItemTapped += _searchListViewSignals_ItemTapped;
			_searchListViewSignals.SelectionBackgroundColor = Color.Transparent;

			_searchListViewSignals.RightSwipeTemplate = new DataTemplate(() => new DetailsCellSwipeView());
			_searchListViewSignals.AllowSwiping = true;
			_searchListViewSignals.SwipeOffset = 360;
			_searchListViewSignals.SwipeThreshold = 70;
			_searchListViewSignals.SwipeStarted += _searchListViewSignals_SwipeStarted;
			_searchListViewSignals.SwipeEnded += _searchListViewSignals_SwipeEnded;
			_searchListViewSignals.Swiping += _searchListViewSignals_Swiping;

			// Reads the list's VisualContainer and then its ScrollRows by property name through
			// reflection; GetRuntimeProperties includes non-public properties, and First throws if
			// a property is absent. The Changed subscription is what drives ScrollRows_Changed.
			var typeInfoVisualContainer = _searchListViewSignals.GetType().GetRuntimeProperties().Where(p => p.Name == "VisualContainer").First();
			visualContainer = typeInfoVisualContainer.GetValue(_searchListViewSignals) as VisualContainer;

			var typeInfoScrollRows = visualContainer.GetType().GetRuntimeProperties().Where(p => p.Name == "ScrollRows").First();
			scrollRows = typeInfoScrollRows.GetValue(visualContainer) as ScrollAxisBase;
			scrollRows.Changed += ScrollRows_Changed;

			_searchListViewSignals.SetBinding(SfListView.ItemsSourceProperty, "SearchResultsSignals");
			_searchListViewSignals.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleListViewSignals");
			_searchListViewSignals.VerticalOptions = LayoutOptions.FillAndExpand;
			_searchListViewSignals.AutomationId = "list";

			var recentListView = new SfListView
			{
				ItemTemplate = new RecentsDataTemplateSelector()
			};
			recentListView.SetBinding(SfListView.ItemsSourceProperty, "SearchResultsSignalsRecents");
			recentListView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleListViewSignalsRecents");
			recentListView.ItemTapped += _searchListViewSignalsRecents_ItemTapped;
			recentListView.SelectionBackgroundColor = Color.White;
			recentListView.Margin = 0;
			recentListView.AutomationId = "list_recents";

			var groupStackLayout = new MR.Gestures.StackLayout
			{
				Padding = 0,
				Spacing = 0,
				AutomationId = "signal_list",
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
				emptyStackLayout,
				initMessageStackLayout,
				_searchListViewSignals,
				recentListView,
				activity
				},

			};

			var frame = new Gradient_Stack();

			var stackLayout = new StackLayout
			{
				Padding = new Thickness(3, 0, 3, 0),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			stackLayout.Children.Add(searchBar);

			stackLayout.Children.Add(groupStackLayout);
			var finalLayout = new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.Fill,
			};
			finalLayout.Children.Add(networkStatusWrapper);

			finalLayout.Children.Add(frame);
			finalLayout.Children.Add(stackLayout);

			return finalLayout;
		}

		public static SearchBar createSearchBar()
		{
			var search = new SearchBar();
			search.SetBinding(SearchBar.PlaceholderProperty, "SearchPlaceHolder");
			search.SetBinding(SearchBar.TextProperty, "SearchText", BindingMode.TwoWay);
			search.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
			search.PlaceholderColor = Color.Gray.Lighter();
			search.Placeholder = AppResources.SearchPlaceholder;
			search.HeightRequest = 40;
			search.AutomationId = "search_text";
			return search;
		}


		#region Handle Repeater

		private void ScrollRows_Changed(object sender, ScrollChangedEventArgs e)
		{

			// A header or footer that isn't sticky takes its own line on the scroll axis, so each
			// adds one to the count compared with LastBodyVisibleLineIndex.
			int HeaderCount = _searchListViewSignals.HeaderTemplate != null
							  && !_searchListViewSignals.IsStickyHeader
												? 1 : 0;

			int FooterCount = _searchListViewSignals.FooterTemplate != null
							  && !_searchListViewSignals.IsStickyFooter
												? 1 : 0;

			int lastBodyVisibleLineIndex = scrollRows.LastBodyVisibleLineIndex;

			var recordsCount = _searchListViewSignals.DataSource.DisplayItems.Count + HeaderCount + FooterCount;
			if (recordsCount > 0)
			{
				if (lastBodyVisibleLineIndex == recordsCount - 1
				    && recordsCount % SignalsVM._numReg == 0
					)
				{
					if (!isFooterLoaded)
					{
						isFooterLoaded = true;

						TimerCallback tcb = Timer_Elapsed;

						if (timer != null)
							timer.Dispose();

						// The load runs from the timer callback, not from the scroll handler; the
						// arguments are a state string, 200 and 0.
						timer = new Timer(tcb, "", 200, 0);
					}
				}
				else
				{
					isFooterLoaded = false;
				}
			}
			else
			{
				isFooterLoaded = false;
			}
		}

		private void Timer_Elapsed(object state)
		{
			vm.GetSignalsLoadMore();
		}

		#endregion


		#region SwipeView
		private void _searchListViewSignals_SwipeStarted(object sender, SwipeStartedEventArgs e)
		{
			this.itemIndex = -1;
		}

		private void _searchListViewSignals_Swiping(object sender, SwipingEventArgs e)
		{
			itemIndex = e.ItemIndex;
			// Indexes the results collection directly, so the event's ItemIndex must follow that
			// collection's order.
			var info = vm.SearchResultsSignals[itemIndex];

			// Uses the same 70 as SwipeThreshold. Past it, details are shown on a light gray
			// background; below it, details are hidden and the background is lighter still.
			if (e.SwipeOffSet >= 70)
			{
				_actionOnSwipeEnding = ActionOnSwipeEndingEnum.OpenDetails;

				info.SwipeDetailsVisibility = true;
				info.SwipeViewBackgroundColor = Color.Gray.Lighter();
			}
			else
			{
				info.SwipeDetailsVisibility = false;
				_actionOnSwipeEnding = ActionOnSwipeEndingEnum.DoNothing;
				info.SwipeViewBackgroundColor = Color.Gray.Lighter().Lighter();
			}
		}

		private void _searchListViewSignals_SwipeEnded(object sender, SwipeEndedEventArgs e)
		{
			// Opens details only when the swipe ends past 70; the event's offset is then set to 0.
			if (e.SwipeOffset >= 70)
			{
				itemIndex = e.ItemIndex;
				Details();
			}

			e.SwipeOffset = 0;

		}

		#endregion

		private void _searchListViewSignals_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			Select((SignalWithRealTime)e.ItemData);
		}

		private async void Details()
		{
			var realtimeSignal = vm.SearchResultsSignals[itemIndex];

			// Saves the search text as a recent only while the static flag is set, then clears the
			// flag, so later detail opens from the same search don't save it again.
			if (!String.IsNullOrEmpty(vm.SearchText)
				&& SearchVM.shouldCountAsRecent)
			{
				SearchVM.SaveSearchRecentsAndDonate(vm.SearchText);
				SearchVM.shouldCountAsRecent = false;
			}

			// Navigation errors are logged instead of thrown, because an async void method has no
			// caller to catch them. The swipe is reset afterwards in either case.
			try
			{
				await vm.Navigator.PushAsyncWithParameter<SignalDetailsVM>(realtimeSignal.signal);
			}
			catch (Exception e)
			{
				DependencyService.Get<IPlatformFeatures>()
					.WriteLogException(e, CustomLogPriority.Error);
			}
			_searchListViewSignals.ResetSwipe(false);
		}


		private void Select(SignalWithRealTime s)
		{
			// Updates the signal's selection colour, then sends it on the search-screen message
			// with its signal as the argument.
			SignalsView.SelectSignalColor(s, false);
			MessagingCenter.Send(s, AppResources.SignalsMessageSearchScreen, s.signal);
		}


		private async void _searchListViewSignalsRecents_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			// The item flagged isRemoveRecentsItem, shown as RecentsViewLastItemCell, clears the
			// recents instead of starting a search.
			if (((Recent)e.ItemData).isRemoveRecentsItem)
			{
				vm.RemoveRecentsAction();
				return;
			} 

			string tappedSearchItem = ((Recent)e.ItemData).searchText;
			if (String.IsNullOrEmpty(tappedSearchItem))
				return;
			else
			{
				// withTimer is off only for this assignment and is restored before the search runs
				// directly through PerformSearch. previousSearchText changes only after that
				// search completes.
				vm.withTimer = false;
				vm.SearchText = tappedSearchItem;
				vm.withTimer = true;

				await vm.PerformSearch("", tappedSearchItem);
				vm.previousSearchText = tappedSearchItem;
			}	
		}
	}
}
